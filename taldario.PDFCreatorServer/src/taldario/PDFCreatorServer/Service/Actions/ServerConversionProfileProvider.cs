/*
 * Looks up a conversion profile by its GUID among the queues of the server settings, which it
 * reads through the injected settings provider.
 */
using taldario.PDFCreator.Conversion.Actions.Actions.Helper;
using taldario.PDFCreator.Conversion.Settings;
using taldario.PDFCreatorServer.Service.ServiceCore.SettingsHandling;

namespace taldario.PDFCreatorServer.Service.Actions
{
    public class ServerConversionProfileProvider : IConversionProfileProvider
    {
        private readonly IServerSettingsProvider _settingsProvider;

        public ServerConversionProfileProvider(IServerSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public ConversionProfile GetProfileByGuid(string guid)
        {
            // Settings are fetched on each call rather than kept from construction, and the search
            // itself is left to SettingsHelper.
            return SettingsHelper.GetProfileByGuid(_settingsProvider.Settings.Queues, guid);
        }
    }
}
