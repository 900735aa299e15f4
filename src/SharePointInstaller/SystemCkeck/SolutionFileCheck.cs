/*
 * Verifies that the configured solution file path is set and that the file exists on disk. Either
 * failure throws an InstallException rather than returning Error, so Success is the only result
 * this check returns.
 */
using System.IO;

namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public class SolutionFileCheck : CheckBase
    {
        internal SolutionFileCheck()
            : base("SolutionFileCheck")
        {
        }

        protected override SystemCheckResult DoExecute()
        {
            string solutionFilePath = InstallConfiguration.SolutionFile;
            // A null or empty path is reported as missing configuration, not as a missing file.
            if (!string.IsNullOrEmpty(solutionFilePath))
            {
                FileInfo fileInfo = new FileInfo(solutionFilePath);
                if (!fileInfo.Exists)
                {
                    throw new InstallException(
                        string.Format(Resources.CommonUIStrings.installExceptionFileNotFound, solutionFilePath));
                }
            }
            else
            {
                throw new InstallException(Resources.CommonUIStrings.installExceptionConfigurationNoWsp);
            }
            return SystemCheckResult.Success;
        }
    }
}
