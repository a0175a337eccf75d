// A stand-in for the Windows service control manager: service NAME is the file NAME.service in the
// working directory, whose last line is its status, read anew each time; Stop and Start append theirs.
using System.IO;
using System.Linq;
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

    public class ServiceController
    {
        public string ServiceName { get; set; }

        string FileName { get { return ServiceName + ".service"; } }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllLines(FileName).Last()); }
        }

        public void Refresh() { }
        public void Stop() { File.AppendAllText(FileName, "Stopped\n"); }
        public void Start() { File.AppendAllText(FileName, "Running\n"); }
        public void WaitForStatus(ServiceControllerStatus status, TimeSpan timeout) { if (!Threading.SpinWait.SpinUntil(() => Status == status, timeout)) throw new TimeoutException(); }
    }
}
