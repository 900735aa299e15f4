/*
 * Queries the farm's timer jobs by title, compared ordinally and ignoring case across every farm
 * service. It can report whether a job definition or a running job with that title exists, and can
 * wait by polling until a named job definition is gone. The authorized-type commands use the first
 * two checks to avoid changing web.config while an update job is pending.
 */
namespace ElriFen.SolutionInstaller
{
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Threading;

    public static class SharePointTimerJobHelper
    {
        /// <summary>
        /// Scans each service's job definitions and returns on the first title match; returns false
        /// when no service has one.
        /// </summary>
        public static bool IsJobDefined(SPFarm farm, string jobTitle)
        {
            SPServiceCollection services = farm.Services;
            foreach (SPService service in services)
            {
                foreach (SPJobDefinition jobDefinition in service.JobDefinitions)
                {
                    if (string.Compare(jobDefinition.Title, jobTitle, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan over each service's RunningJobs, matching on JobDefinitionTitle.
        /// </summary>
        public static bool IsJobRunning(SPFarm farm, string jobTitle)
        {
            SPServiceCollection services = farm.Services;
            foreach (SPService service in services)
            {
                foreach (SPRunningJob runningJob in service.RunningJobs)
                {
                    if (string.Compare(runningJob.JobDefinitionTitle, jobTitle, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Polls IsJobDefined every half second until the definition disappears or the accumulated
        /// wait reaches maximumWaitTime seconds. It returns the same way in both cases, so the
        /// caller cannot tell a finished job from a timeout. With 3, it sleeps at most 6 times (3
        /// s); with 0, the do-while still checks once and may sleep once.
        /// </summary>
        public static void WaitForOnetimeJobToFinish(SPFarm farm, string jobTitle, byte maximumWaitTime)
        {
            const float sleepTime = 0.5f;
            if (farm == null)
            {
                throw new ArgumentNullException("farm");
            }
            if (jobTitle == null)
            {
                throw new ArgumentNullException("jobTitle");
            }
            // The null check runs first so that null raises ArgumentNullException; this check then
            // only rejects the empty string.
            if (string.IsNullOrEmpty(jobTitle))
            {
                throw new ArgumentException("The job title must be specified.", "jobTitle");
            }

            float totalWaitTime = 0;
            do
            {
                bool isStillDefined = SharePointTimerJobHelper.IsJobDefined(farm, jobTitle);
                if (!isStillDefined)
                {
                    break;
                }

                // 0.5 s times 1000 gives a sleep of 500 ms.
                Thread.Sleep((int)(sleepTime * 1000));
                totalWaitTime = totalWaitTime + sleepTime;
            }
            while (totalWaitTime < maximumWaitTime);
        }
    }
}
