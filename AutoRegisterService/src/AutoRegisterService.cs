/*
 * Runs as a Windows service. Start sets up logging and config, starts one DirectoryWatcher per
 * parsable schedule, starts AutoRegisterMultiplexer and then listens for schedule events; stop
 * shuts these down in reverse. Watchers are kept in one dictionary keyed by schedule id, and every
 * change to it is made under its lock because DispatchEvent can change it while the service runs.
 */
using Elysium.K2.AutoRegister.Remoting;
using Elysium.K2.Util;
using NLog;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// 自動登録サービス。Home/schedule のスケジュールごとに監視を始め、見つけたファイルを
    /// AutoRegisterMultiplexer で登録する。スケジュールの変更は IPC のイベントで受け取る。
    /// </summary>
    public class AutoRegisterService : ServiceBase
    {
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(AutoRegisterService));

        private readonly Dictionary<int, DirectoryWatcher> watchers = new Dictionary<int, DirectoryWatcher>();

        private bool started;

        static void Main(string[] args)
        {
            ServiceBase.Run(new AutoRegisterService());
        }

        public AutoRegisterService()
        {
            ServiceName = "AutoRegisterService";
        }

        protected override void OnStart(string[] args)
        {
            // A failed start sets exit code 1 and stops the service; InternalStop then returns at
            // once because started is still false.
            if (!InternalStart(args))
            {
                ExitCode = 1;
                Stop();
            }
        }

        protected override void OnStop()
        {
            InternalStop();
        }

        public bool InternalStart(string[] args)
        {
            // Logging is configured first so that later failures, including a bad ServiceConfig,
            // reach the log.
            var config = new XmlLoggingConfiguration(Path.Combine(Directories.Conf, "NLog.config"));
            config.Variables["home"] = Directories.Home;
            LogManager.Configuration = config;
            ARLogger.ResourceManager = CommonResource.ResourceManager;
            Util.Logger.Output = new NLogDebugWriter(LogManager.GetLogger("Elysium.K2"));
            Directories.Prepare();
            if (!ServiceConfig.Initialize())
            {
                LogManager.GetLogger(typeof(AutoRegisterService).FullName).Fatal("AutoRegisterService does not start: {0}", ServiceConfig.Location);
                return false;
            }
            LOG.Log("AutoRegisterService starts in {0}", Directories.Home);
            lock (watchers)
            {
                foreach (Schedule schedule in ScheduleFileManager.Instance.Index(ScheduleListingCondition.OnlyParsable))
                {
                    AddWatcher(schedule);
                }
            }
            AutoRegisterMultiplexer.Instance.Start();
            try
            {
                // A failure to listen is only logged; the service then runs on the schedules read
                // at start and does not react to changes.
                AutoRegisterApi.Instance.StartListening(DispatchEvent);
            }
            catch (Exception e)
            {
                LOG.Log("cannot listen to schedule events", e);
            }
            started = true;
            return true;
        }

        public void InternalStop()
        {
            // Guards against stopping twice and against stopping after a failed start.
            if (!started)
            {
                return;
            }
            started = false;
            LOG.Log("AutoRegisterService stops");
            ((IDisposable)AutoRegisterApi.Instance).Dispose();
            lock (watchers)
            {
                foreach (DirectoryWatcher watcher in watchers.Values)
                {
                    watcher.Stop();
                }
                watchers.Clear();
            }
            AutoRegisterMultiplexer.Instance.Stop();
            LOG.Log("AutoRegisterService stopped");
            LogManager.Flush();
        }

        private void AddWatcher(Schedule schedule)
        {
            var watcher = new DirectoryWatcher(schedule);
            watchers[schedule.Id] = watcher;
            watcher.Start();
        }

        /// <summary>
        /// 作成: 監視を始める。更新・有効化・無効化: スケジュールを読み直す。削除: 監視をやめる。
        /// 手動実行: すぐに監視する (優先度高)。
        /// </summary>
        public void DispatchEvent(ManagerEvent.ManagerEventArg e)
        {
            LOG.Log("schedule event {0} for schedule {1}", e.Type, e.ScheduleId);
            lock (watchers)
            {
                DirectoryWatcher watcher;
                // watcher stays null for a schedule that has no watcher; removing a missing key is
                // a no-op.
                watchers.TryGetValue(e.ScheduleId, out watcher);
                if (e.Type == ManagerEvent.ManagerEventType.Deleted)
                {
                    watcher?.Stop();
                    watchers.Remove(e.ScheduleId);
                    return;
                }
                // A schedule that can no longer be found is logged, and its existing watcher, if
                // any, is left as it is.
                Schedule schedule = ScheduleFileManager.Instance.Find(e.ScheduleId);
                if (schedule == null)
                {
                    LOG.Log("schedule {0} is not found", e.ScheduleId);
                    return;
                }
                // Any event other than Deleted for a schedule without a watcher creates one. For
                // example, a manual request for unwatched schedule 5 starts a watcher and then
                // calls WatchNow on it. A manual request for a schedule that is already watched
                // does not reload the schedule.
                if (watcher == null)
                {
                    AddWatcher(schedule);
                    watcher = watchers[schedule.Id];
                }
                else if (e.Type != ManagerEvent.ManagerEventType.ManualExecutionRequested)
                {
                    watcher.UpdateSchedule(schedule);
                }
                if (e.Type == ManagerEvent.ManagerEventType.ManualExecutionRequested)
                {
                    watcher.WatchNow();
                }
            }
        }
    }
}
