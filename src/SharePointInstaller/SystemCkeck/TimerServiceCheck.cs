/*
 * Reports whether the SharePoint timer service is running; the check runs only when IsWSSInstalled
 * holds.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public class TimerServiceCheck : CheckBase
    {
        internal TimerServiceCheck()
            : base("TimerServiceCheck")
        {
        }

        protected override SystemCheckResult DoExecute()
        {
            try
            {
                using (ServiceController timerService = new ServiceController(SharePointEnvironment.TimerServiceName))
                {
                    // Any status other than Running, including a pending start, counts as Error.
                    if (timerService.Status != ServiceControllerStatus.Running)
                        return SystemCheckResult.Error;

                    return SystemCheckResult.Success;
                }
            }
            catch (System.ServiceProcess.TimeoutException ex)
            {
                // Timeout, Win32 and invalid-operation failures, such as a service that does not
                // exist, are logged and give Inconclusive rather than Error.
                log.Error(ex.Message, ex);
            }
            catch (Win32Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                log.Error(ex.Message, ex);
            }

            return SystemCheckResult.Inconclusive;
        }

        protected override bool CanRun
        {
            get { return IsWSSInstalled; }
        }

    }
}
