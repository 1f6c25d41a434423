// ReSharper disable once CheckNamespace

namespace taldario.PDFCreator.Server.Wrapper
{
    public class GhostScriptWrapper
    {
        /// <summary>
        /// Reports whether discovery finds a Ghostscript instance; each call runs a new discovery.
        /// </summary>
        public virtual bool HasGhostscriptInstance()
        {
            return new Core.Ghostscript.GhostscriptDiscovery().GetBestGhostscriptInstance() != null;
        }
    }
}
