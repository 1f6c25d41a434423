/*
 * Lists licensed products, each tagged with a StringValue attribute that holds its text form.
 */
using taldario.LicenseValidator.Attributes;

namespace taldario.LicenseValidator
{
    public enum Product
    {
        [StringValue("pdfcreator_plus")]
        PdfCreator = 1,
        [StringValue("pdfcreator_server")]
        PdfCreatorServer = 2,
        [StringValue("pdfcreator_terminal_server")]
        PdfCreatorTerminalServer = 4,
        /// <summary>
        /// 6 is the bitwise OR of 2 and 4, the two values above it.
        /// </summary>
        [StringValue("pdfcreator_business")]
        PdfCreatorBusiness = 6
    }
}
