/*
 * Turns command-line arguments into a service name, a command (start, stop or restart) and
 * millisecond timeouts, then drives that Windows service through ServiceController. The
 * constructor checks the argument count and fixes the command and timeouts; Execute then
 * dispatches to Start, Stop or Restart. Each action first refreshes the cached status, acts only
 * when the current state allows it, and blocks until the target status is reached or the timeout
 * expires. Restart is Stop followed by Start.
 */
namespace Elysium.K2.AutoRegister
{
    using System;
    using System.Linq;
    using System.ServiceProcess;

    class AutoRegisterElevatedServiceController
    {
        /// <summary>
        /// Arguments left after the timeouts: args from index 3 on for start and stop, from index 4
        /// on for restart.
        /// </summary>
        readonly string[] optArgument;

        readonly ServiceController sc;
        readonly CommandType type;
        TimeSpan startTimeout;
        TimeSpan stopTimeout;

        public AutoRegisterElevatedServiceController(string[] args)
        {
            if (args.Length < 2)
            {
                throw new Exception(string.Format("Wrong Number of Argument: {0}", args.Length));
            }

            var name = args[0];
            sc = new ServiceController(name);

            switch (args[1].ToLower())
            {
                case "start":
                    type = CommandType.Start;
                    if (args.Length < 3)
                    {
                        throw new Exception(string.Format("Wrong Number of Argument: {0}", args.Length));
                    }

                    // The timeout is in milliseconds, so "5000" gives five seconds; a non-numeric
                    // value makes int.Parse throw, which Main reports.
                    startTimeout = new TimeSpan(0, 0, 0, 0, int.Parse(args[2]));
                    optArgument = args.Skip(3).ToArray();
                    break;

                case "stop":
                    type = CommandType.Stop;
                    if (args.Length < 3)
                    {
                        throw new Exception(string.Format("Wrong Number of Argument: {0}", args.Length));
                    }

                    stopTimeout = new TimeSpan(0, 0, 0, 0, int.Parse(args[2]));
                    optArgument = args.Skip(3).ToArray();
                    break;

                case "restart":
                    type = CommandType.Restart;
                    // Restart needs the name, the command, a stop timeout and then a start
                    // timeout, as in "svc restart 5000 10000".
                    if (args.Length < 4)
                    {
                        throw new Exception(string.Format("Wrong Number of Argument: {0}", args.Length));
                    }

                    stopTimeout = new TimeSpan(0, 0, 0, 0, int.Parse(args[2]));
                    startTimeout = new TimeSpan(0, 0, 0, 0, int.Parse(args[3]));
                    optArgument = args.Skip(4).ToArray();
                    break;

                default:
                    throw new Exception(string.Format("Unknown Command: {0}", args[1]));
            }
        }

        public void Execute()
        {
            switch (type)
            {
                case CommandType.Start:
                    Start();
                    break;

                case CommandType.Stop:
                    Stop();
                    break;

                case CommandType.Restart:
                    Restart();
                    break;
            }
        }

        void Start()
        {
            // Refresh drops the cached status so CanStart sees the current state rather than a
            // stale one.
            sc.Refresh();
            if (CanStart)
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, startTimeout);
            }
        }

        void Stop()
        {
            sc.Refresh();
            if (CanStop)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, stopTimeout);
            }
        }

        void Restart()
        {
            // If the stop wait times out, its exception prevents the start; if the service was
            // already stopped, Stop does nothing and Start proceeds.
            Stop();
            Start();
        }

        public ServiceControllerStatus Status => sc.Status;

        public bool CanStart => Status == ServiceControllerStatus.Stopped;

        /// <summary>
        /// Pending states count as neither startable nor stoppable, so the actions skip them
        /// silently.
        /// </summary>
        public bool CanStop => Status == ServiceControllerStatus.Running || Status == ServiceControllerStatus.Paused;

        enum CommandType
        {
            Start = 0,
            Stop,
            Restart
        }
    }
}
