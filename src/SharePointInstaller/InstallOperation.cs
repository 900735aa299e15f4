/*
 * Names the four operations the installer can perform on a solution.
 */
using System.Windows.Forms;

namespace ElriFen.SharePointInstaller
{
    public enum InstallOperation
    {
        Install,
        Upgrade,
        Repair,
        Uninstall,
    }
}
