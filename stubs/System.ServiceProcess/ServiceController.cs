// Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController (Mono's
// throws NotImplementedException), with only the members the project calls. A service is a file
// <SERVICE_STORE>/<name> holding its state, Running or Stopped; starting and stopping rewrite it.
using System.IO;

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

    public class ServiceController : IDisposable
    {
        private readonly string file;

        public ServiceController(string name)
        {
            ServiceName = name;
            file = Path.Combine(Environment.GetEnvironmentVariable("SERVICE_STORE") ?? "", name);
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(file))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(file).Trim());
            }
        }

        public void Start() { set(ServiceControllerStatus.Running); }

        public void Stop() { set(ServiceControllerStatus.Stopped); }

        private void set(ServiceControllerStatus status)
        {
            if (Status != status)
                File.WriteAllText(file, status.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
                throw new TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus);
        }

        public void Dispose() { }
    }
}
