using System;

namespace taldario.LicenseValidator.Attributes
{
    /// <summary>
    /// Attaches a string to an enum member, e.g. the product name sent to the license server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
