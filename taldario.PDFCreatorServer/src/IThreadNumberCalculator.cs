/*
 * Contract that computes the optimal number of threads to run.
 */
using taldario.PDFCreator.Server.Threading;

namespace taldario.PDFCreator.Server
{
    public interface IThreadNumberCalculator
    {
        int CalculateOptimalNumberOfThreads();
    }
}
