/*
 * Checks one conversion profile and returns its problems as readable texts, leaving out the two
 * codes that RemoveSaveLocationErrors strips.
 */
using System.Collections.Generic;
using System.Linq;
using taldario.PDFCreator.Core;
using taldario.PDFCreator.Core.Actions;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Shared.Helper;

namespace taldario.PDFCreator.Server
{
    public class QueueProfileChecker
    {
        public bool ProfileContainsErrors(ConversionProfile profile)
        {
            return GetProfileErrors(profile).Any();
        }

        public IList<string> GetProfileErrors(ConversionProfile profile)
        {
            var dict = ProfileChecker.ProfileCheckDict(profile);
            // Only the first entry's result is used, and an empty dictionary makes First throw.
            var actionResult = dict.First().Value;

            RemoveSaveLocationErrors(actionResult);

            var errorStrings = new List<string>();

            foreach (var error in actionResult)
            {
                var errorString = ErrorCodeInterpreter.GetErrorText(error, false);
                errorStrings.Add(errorString);
            }

            return errorStrings;
        }

        private void RemoveSaveLocationErrors(ActionResult actionResult)
        {
            // These codes are removed before the texts are built, so neither of them can make
            // ProfileContainsErrors return true.
            actionResult.Remove(21100);
            actionResult.Remove(21101);
        }
    }
}
