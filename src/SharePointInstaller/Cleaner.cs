namespace ElriFen.SharePointInstaller
{
    /// <summary>
    ///     clean up funtion
    /// </summary>
    public class Cleaner
    {
        /// <summary>
        /// Holds no state, so construction needs no setup.
        /// </summary>
        public Cleaner()
        {
        }

        public void Cleanup()
        {

        }


    }

}
