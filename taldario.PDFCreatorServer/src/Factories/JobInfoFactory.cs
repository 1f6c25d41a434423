/*
 * Creates job information from an inf file path, optionally with title replacements. The
 * one-argument overload passes an empty list. Both methods are virtual, so subclasses can override
 * them.
 */
using System.Collections.Generic;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Server.Factories
{
    public class JobInfoFactory
    {
        public virtual IJobInfo BuildJobInfo(string infFilePath, IList<TitleReplacement> titleReplacement)
        {
            return new JobInfo(infFilePath, titleReplacement);
        }

        public virtual IJobInfo BuildJobInfo(string infFilePath)
        {
            return BuildJobInfo(infFilePath, new List<TitleReplacement>());
        }
    }
}
