using taldario.PDFCreatorServer.Service;

namespace taldario.PDFCreator.Shared.Helper
{
    /// <summary>
    /// The server works offline when its registry value Offline is "true": the license is then
    /// checked against the saved activation only.
    /// </summary>
    public static class OfflineCheck
    {
        public static bool IsOffline
        {
            get { return string.Equals(RegAccess.ReadRegSetting("", "Offline", "false"), "true", System.StringComparison.OrdinalIgnoreCase); }
        }
    }
}
