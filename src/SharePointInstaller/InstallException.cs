using System;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// An error of the setup that is shown to the user with its message.
    /// </summary>
    public class InstallException : Exception
    {
        public InstallException(string message) : base(message)
        {
        }

        public InstallException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
