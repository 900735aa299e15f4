/*
 * Base class for environment checks. Each check has an id and display texts, and Execute runs the
 * subclass's test only when CanRun allows it, otherwise reporting Inconclusive.
 */
namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public enum SystemCheckResult
    {
        Inconclusive,
        Success,
        Warning,
        Error,
    }

    public abstract class CheckBase
    {
        /// <summary>
        /// One logger, shared by every check subclass.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger();
        private readonly string id;

        private string questionText;
        private string okText;
        private string errorText;

        protected CheckBase(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public string QuestionText
        {
            get { return questionText; }
            set { questionText = value; }
        }

        public string OkText
        {
            get { return okText; }
            set { okText = value; }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }

        /// <summary>
        /// Set by subclasses that end in a warning, next to OkText.
        /// </summary>
        public string WarningText
        {
            get;
            set;
        }

        /// <summary>
        /// Subclasses override DoExecute for the test and CanRun to skip it. An exception thrown by
        /// DoExecute reaches the caller unchanged.
        /// </summary>
        internal SystemCheckResult Execute()
        {
            if (CanRun)
            {
                return DoExecute();
            }
            return SystemCheckResult.Inconclusive;
        }

        protected abstract SystemCheckResult DoExecute();

        protected virtual bool CanRun
        {
            get { return true; }
        }

        /// <summary>
        /// True for any of the WSS3, WSS4 and WSS5 flags, and also for the MOSS2016 and MOSS2019
        /// flags, so checks that depend on it run on those editions too.
        /// </summary>
        protected static bool IsWSSInstalled
        {
            get { return (SharePointEnvironment.IsWSS3Installed || SharePointEnvironment.IsWSS4Installed || SharePointEnvironment.IsWSS5Installed || SharePointEnvironment.IsMOSS2016Installed || SharePointEnvironment.IsMOSS2019Installed); }
        }

        protected static bool IsMOSSInstalled
        {
            get { return (SharePointEnvironment.IsMOSS2019Installed || SharePointEnvironment.IsMOSS2016Installed || SharePointEnvironment.IsMOSS2007Installed || SharePointEnvironment.IsMOSS2010Installed || SharePointEnvironment.IsMOSS2013Installed); }
        }
    }
}
