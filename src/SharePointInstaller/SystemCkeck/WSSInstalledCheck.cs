/*
 * Passes when IsWSSInstalled holds and returns Error otherwise; it has no CanRun override, so it
 * always runs.
 */
namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public class WSSInstalledCheck : CheckBase
    {
        internal WSSInstalledCheck()
            : base("WSSInstalledCheck")
        {
        }

        protected override SystemCheckResult DoExecute()
        {
            if (IsWSSInstalled)
                return SystemCheckResult.Success;
            
            return SystemCheckResult.Error;
        }
    }
}
