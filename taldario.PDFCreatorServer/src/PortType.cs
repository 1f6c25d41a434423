/*
 * Distinguishes the two port kinds, PostScript and XPS.
 */
namespace taldario.PDFCreator.Server
{
    public enum PortType { PostScript, Xps }
}
