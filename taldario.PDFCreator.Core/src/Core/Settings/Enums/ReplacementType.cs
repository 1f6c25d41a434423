namespace taldario.PDFCreator.Core.Settings.Enums
{
    public enum ReplacementType
    {
        /// <summary>
        /// Every occurrence of the search text is replaced.
        /// </summary>
        Simple
    }
}
