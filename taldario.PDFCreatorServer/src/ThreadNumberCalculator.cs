/*
 * Estimates a worker thread count from WMI. It multiplies the processor count reported for the
 * computer by the cores summed over all processor entries. If a query or a parse throws, the
 * default of 4 is returned.
 */
using System;
using System.Management;
using NLog;

namespace taldario.PDFCreator.Server
{
    public class ThreadNumberCalculator : IThreadNumberCalculator
    {
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public int CalculateOptimalNumberOfThreads()
        {
            var numberOfThreads = 4;

            try
            {
                // With 2 processors reported and two processor entries of 4 cores each, the result
                // is 2 × 8 = 16.
                numberOfThreads = GetAmountOfPhysicalProcessors()*GetAmountOfCores();
            }
            catch (Exception ex)
            {
                _logger.Warn("An error occured while calculating the optimal number of threads! \n" + ex);
                _logger.Warn("Optimal number of threads was set to default value of 4.");
            }

            return numberOfThreads;
        }

        private int GetAmountOfPhysicalProcessors()
        {
            // If the query returns no entries, this stays 0, and so does the product.
            int cpuCount = 0;

            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            using (var results = searcher.Get())
            {
                foreach (var item in results)
                {
                    // The value is assigned, not added, so the last returned entry decides the
                    // count.
                    cpuCount = int.Parse(item["NumberOfProcessors"].ToString());
                }
            }

            return cpuCount;
        }

        private int GetAmountOfCores()
        {
            int coreCount = 0;

            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
            using (var results = searcher.Get())
            {
                foreach (var item in results)
                {
                    coreCount += int.Parse(item["NumberOfCores"].ToString());
                }
            }

            return coreCount;
        }
    }
}
