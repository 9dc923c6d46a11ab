// Stand-in for the Windows service manager's ServiceController (System.ServiceProcess), which Mono
// does not implement. Compiled into AutoRegisterServiceControllerCommand off Windows: it starts
// <bin>/<name>.exe under mono-service with the lock file <bin>/<name>.lock, stops it with SIGTERM
// to the pid in that file, and reads Running or Stopped from it.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused,
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        private readonly string name;
        private readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private string stoppingPid;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string LockFile => Path.Combine(bin, name + ".lock");

        public ServiceControllerStatus Status
        {
            get
            {
                if (stoppingPid != null && Directory.Exists("/proc/" + stoppingPid))
                {
                    return ServiceControllerStatus.StopPending;
                }
                int pid;
                return File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid)
                    ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            // a lock left by a service that is gone would make mono-service refuse to start
            File.Delete(LockFile);
            Run("mono-service", string.Format("-l:{0} {1}", LockFile, Path.Combine(bin, name + ".exe")));
        }

        public void Stop()
        {
            stoppingPid = File.ReadAllText(LockFile).Trim();
            Run("kill", stoppingPid);
        }

        private void Run(string command, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, WorkingDirectory = bin }))
            {
                process.WaitForExit();
            }
        }

        public void WaitForStatus(ServiceControllerStatus status, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (Status != status)
            {
                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException(string.Format("{0} did not become {1} in {2}", name, status, timeout));
                }
                Thread.Sleep(250);
            }
        }
    }
}
