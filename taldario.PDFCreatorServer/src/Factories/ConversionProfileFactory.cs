/*
 * Builds conversion profiles for unattended server use, with auto-save on, unique filenames
 * enforced and no viewer opened. The second method reuses those settings and sets the target
 * directory to a fixed relative name.
 */
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Server.Factories
{
    public static class ConversionProfileFactory
    {
        public static ConversionProfile BuildConversionProfile()
        {
            var profile = new ConversionProfile();

            profile.AutoSave.Enabled = true;
            profile.AutoSave.EnsureUniqueFilenames = true;

            profile.OpenViewer = false;

            return profile;
        }

        public static ConversionProfile BuildConversionProfileWithDummyTargetLocation()
        {
            var profile = BuildConversionProfile();

            profile.AutoSave.TargetDirectory = "someDir";

            return profile;
        }
    }
}
