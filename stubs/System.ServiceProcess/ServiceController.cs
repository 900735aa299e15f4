// Stand-in for the Windows service controller: no Windows services exist here. A service counts
// as running when its name is listed in the environment variable RUNNING_SERVICES (names
// separated by ;), else as stopped.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
    }

    public class ServiceController : ComponentModel.Component
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string running = Environment.GetEnvironmentVariable("RUNNING_SERVICES") ?? string.Empty;
                return Array.IndexOf(running.Split(';'), serviceName) >= 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }
    }
}
