using System.Collections.Generic;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// A print job as its .inf file describes it.
    /// </summary>
    public interface IJobInfo
    {
        string InfFile { get; }
        IList<SourceFileInfo> SourceFiles { get; }
        IList<TitleReplacement> TitleReplacements { get; }
        void SaveInf(string infFile);
    }
}
