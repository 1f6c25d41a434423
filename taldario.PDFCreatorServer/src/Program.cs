#region

using System.ServiceProcess;

#endregion

namespace taldario.PDFCreator.Server
{
    /// <summary>
    /// Process entry point; runs the single service instance under the service control manager.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        ///     Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new PDFCreatorService());
        }
    }
}
