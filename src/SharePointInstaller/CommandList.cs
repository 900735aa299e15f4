namespace ElriFen.SharePointInstaller
{
    using System.Collections.Generic;

    /// <summary>
    ///     the basic-install list
    /// </summary>
    public class CommandList : List<Command>
    {
        /// <summary>
        /// Holds install steps in the order they were added.
        /// </summary>
        public CommandList()
        {
        }
    }
}
