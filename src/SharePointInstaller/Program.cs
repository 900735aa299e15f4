using System;
using System.Windows.Forms;

namespace ElriFen.SharePointInstaller
{
    internal static class Program
    {
        /// <summary>
        /// The product's configuration files and packages sit beside the executable.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            ConfigManager.Load(AppDomain.CurrentDomain.BaseDirectory);
            Application.EnableVisualStyles();
            Application.Run(new SetupForm());
        }
    }
}
