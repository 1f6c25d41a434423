/*
 * TryParseActivation reports success as a bool, and the parsed result is read afterwards from
 * ParsedActivation, so the two are used in that order.
 */
namespace taldario.LicenseValidator
{
    internal interface IActivationParser
    {
        Activation ParsedActivation { get; }
        bool TryParseActivation(string responseString);
    }
}
