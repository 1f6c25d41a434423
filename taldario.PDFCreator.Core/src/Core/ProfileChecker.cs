using System.Collections.Generic;
using taldario.PDFCreator.Core.Actions;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Core
{
    /// <summary>
    /// Finds the errors of a conversion profile. Error codes: 21100 auto-save without target
    /// directory, 21101 no file name template, 21200 a user password without owner password.
    /// </summary>
    public static class ProfileChecker
    {
        public static Dictionary<ConversionProfile, ActionResult> ProfileCheckDict(ConversionProfile profile)
        {
            var actionResult = new ActionResult();

            if (profile.AutoSave.Enabled && string.IsNullOrWhiteSpace(profile.AutoSave.TargetDirectory))
                actionResult.Add(21100);
            if (string.IsNullOrWhiteSpace(profile.FileNameTemplate))
                actionResult.Add(21101);
            if (!string.IsNullOrEmpty(profile.PdfSettings.Security.UserPassword) && string.IsNullOrEmpty(profile.PdfSettings.Security.OwnerPassword))
                actionResult.Add(21200);

            return new Dictionary<ConversionProfile, ActionResult> { { profile, actionResult } };
        }
    }
}
