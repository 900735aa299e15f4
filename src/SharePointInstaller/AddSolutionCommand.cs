/*
 * Adds the solution package named in the install configuration to the local farm's solution store,
 * and removes it on rollback through SolutionCommand. Known failure types are translated into
 * InstallException with a message for the user.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using System.Security;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    ///     add solution operation
    /// </summary>
    public class AddSolutionCommand : SolutionCommand
    {
        internal AddSolutionCommand(InstallProcessControl parent, Model.InstallConfig installConfig) : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return ElriFen.SharePointInstaller.Resources.CommonUIStrings.addSolutionCommand; }
        }

        /// <summary>
        /// Fails before touching the farm when no package path is configured. Returns true only
        /// when Solutions.Add completes. Security, I/O, argument and SQL errors are rethrown as
        /// InstallException with the original as the inner exception; any other exception type
        /// escapes unchanged.
        /// </summary>
        protected internal override bool Execute()
        {
            string wsp = installConfig.SolutionFilePath;
            if (string.IsNullOrEmpty(wsp))
            {
                throw new ElriFen.SharePointInstaller.InstallException(ElriFen.SharePointInstaller.Resources.CommonUIStrings.installExceptionConfigurationNoWsp);
            }
            try
            {
                SPFarm farm = SPFarm.Local;
                farm.Solutions.Add(wsp);
                return true;
            }
            catch (SecurityException error)
            {
                string message = ElriFen.SharePointInstaller.Resources.CommonUIStrings.addSolutionAccessError;
                // Picks the advice text by OS version, appended after a space: 6.1 is at least 6.0
                // and gets the WinServer2008 text, while 5.2 gets the WinServer2003 text.
                if (Environment.OSVersion.Version >= new Version(6, 0))
                {
                    message += " " + ElriFen.SharePointInstaller.Resources.CommonUIStrings.addSolutionAccessErrorWinServer2008Solution;
                }
                else
                {
                    message += " " + ElriFen.SharePointInstaller.Resources.CommonUIStrings.addSolutionAccessErrorWinServer2003Solution;
                }
                throw new ElriFen.SharePointInstaller.InstallException(message, error);
            }
            catch (System.IO.IOException error)
            {

                throw new ElriFen.SharePointInstaller.InstallException(error.Message, error);
            }
            catch (ArgumentException error)
            {
                throw new ElriFen.SharePointInstaller.InstallException(error.Message, error);
            }
            catch (System.Data.SqlClient.SqlException error)
            {
                throw new ElriFen.SharePointInstaller.InstallException(error.Message, error);
            }
        }

        protected internal override bool Rollback()
        {
            // Returns true whenever RemoveSolution returns normally; how removal failures surface
            // is decided in SolutionCommand.
            RemoveSolution();
            return true;
        }
    }
}
