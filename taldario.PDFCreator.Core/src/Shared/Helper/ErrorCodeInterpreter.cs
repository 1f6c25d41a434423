/*
 * Turns an error code, such as those ProfileChecker adds, into a message and passes the built-in
 * English text to TranslationHelper as the fallback.
 */
using System.Collections.Generic;

namespace taldario.PDFCreator.Shared.Helper
{
    /// <summary>
    /// The text of an error code, translated when the language file has it (section ErrorCodes).
    /// </summary>
    public static class ErrorCodeInterpreter
    {
        private static readonly Dictionary<int, string> ErrorTexts = new Dictionary<int, string>
        {
            { 21100, "Automatic saving without target directory." },
            { 21101, "The file name template is empty." },
            { 21200, "A user password needs an owner password." }
        };

        public static string GetErrorText(int errorCode, bool withNumber)
        {
            string text;
            if (!ErrorTexts.TryGetValue(errorCode, out text))
                text = "Undefined error.";
            text = TranslationHelper.Instance.GetTranslation("ErrorCodes", errorCode.ToString(), text);

            // Example: code 21101 with withNumber gives "Error [21101]: " followed by the text.
            return withNumber ? "Error [" + errorCode + "]: " + text : text;
        }
    }
}
