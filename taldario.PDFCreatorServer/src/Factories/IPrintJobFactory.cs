/*
 * Contract for building a job from job information and a conversion profile.
 */
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Server.Factories
{
    public interface IPrintJobFactory
    {
        IJob BuildPrintJob(IJobInfo jobInfo, ConversionProfile profile);
    }
}
