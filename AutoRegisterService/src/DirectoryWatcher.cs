/*
 * Scans one schedule's watch directory on a timer and hands matching files to the shared
 * AutoRegisterQueue. Start arms a ScheduledTimer, and the callback runs Watch, which validates the
 * schedule, lists files, and enqueues those whose name matches any pattern. Watch then stamps the
 * last execution time, and the callback re-arms the timer. Arming, scanning and schedule swaps run
 * under _scheduleMutex, so a timed scan, a WatchNow scan and UpdateSchedule take turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using Elysium.K2.Util;

namespace Elysium.K2.AutoRegister
{
    class DirectoryWatcher
    {
        /// <summary>
        /// Monitor locks are reentrant, so UpdateSchedule calling ResetTimer and SetTimer, and
        /// TimerCallback calling Watch and SetTimer, re-enter it without deadlock.
        /// </summary>
        private readonly object _scheduleMutex = new object();

        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(DirectoryWatcher));

        private readonly AutoRegisterQueue queue = AutoRegisterQueue.Instance;

        public Schedule Schedule { get; set; }

        public string Name
        {
            // Throws when built with the parameterless constructor until Schedule is assigned.
            get { return this.Schedule.Name; }
        }

        private ScheduledTimer timer;

        public DirectoryWatcher()
        {
        }

        public DirectoryWatcher(Schedule schedule)
        {
            this.Schedule = schedule;
        }

        /// <summary>
        /// Does nothing while a timer field is set; schedule changes go through UpdateSchedule.
        /// </summary>
        public void Start()
        {
            if (timer != null)
            {
                return;
            }
            SetTimer();
        }

        /// <summary>
        /// Cancellation is logged only when Deactivate reports true, but the field is cleared
        /// either way so a later Start can arm again.
        /// </summary>
        public void Stop()
        {
            if (timer != null)
            {
                if (timer.Deactivate())
                {
                    LOG.Log(Message.WatchScheduleCancelled, Schedule.Id, Schedule.Name, timer.ETA);
                }
                timer = null;
            }
        }

        private void ResetTimer()
        {
            Stop();
            SetTimer();
        }

        /// <summary>
        /// A disabled schedule leaves timer null. When SetTimer returns null, the new
        /// ScheduledTimer stays in the field, so Start returns early until Stop or UpdateSchedule
        /// clears it.
        /// </summary>
        private void SetTimer()
        {
            lock (_scheduleMutex)
            {
                if (Schedule.IsEnabled())
                {
                    timer = new ScheduledTimer();
                    // Passing the timer as its own state lets TimerCallback tell whether it has
                    // since been replaced.
                    if (timer.SetTimer(Schedule.WatchSettings.WatchSchedule, TimerCallback, timer) != null)
                    {
                        LOG.Log(Message.WatchScheduled, Schedule.Id, Schedule.Name, timer.ETA);
                    }
                    else
                    {
                        LOG.Log(Message.WatchSchedulePassed, Schedule.Id, Schedule.Name, timer.ETA);
                    }
                }
                else
                {
                    timer = null;
                    LOG.Log(Message.WatchScheduleDisabled, Schedule.Id, Schedule.Name);
                }
            }
        }

        /// <summary>
        /// Clears the timer before watching so Start can arm a new one. A schedule that fails
        /// validation is not rescheduled, nor is a timer that UpdateSchedule or Stop has replaced
        /// since it was armed (stateInfo is that timer).
        /// </summary>
        private void TimerCallback(object stateInfo)
        {
            lock (_scheduleMutex)
            {
                if (timer != stateInfo)
                {
                    return;
                }
                timer = null;
                if (Watch())
                {
                    SetTimer();
                }
            }
        }

        /// <summary>
        /// Returns false only when validation fails. With NewProcessEnabled off, it returns true
        /// without scanning or stamping, so the timer keeps re-arming.
        /// </summary>
        public bool Watch(bool isHighPriority = false)
        {
            lock (_scheduleMutex)
            {
                IEnumerable<ValidationResult> validationResults = Schedule.Validate();
                if (validationResults.Any(r => !r.Succeeded))
                {
                    LOG.Log(Message.WatchScheduleError, Schedule.Id, Schedule.Name);
                    return false;
                }
                if (!AutoRegisterMultiplexer.NewProcessEnabled)
                {
                    return true;
                }
                String dir = Schedule.WatchSettings.WatchDirectory;
                LOG.Log(Message.WatchStarted, Schedule.Id, dir);

                Regex[] fileNamePatterns = Schedule.WatchFilePatternsAsRegex();
                FileInfo[] files = null;
                try
                {
                    DirectoryInfo info = new DirectoryInfo(dir);
                    // Patterns are tested against the bare file name, and GetFiles lists only the
                    // top directory. A listing error is logged, and the run still finishes, stamps
                    // and returns true.
                    files = info.GetFiles().Where(file => this.MatchWithAny(file.Name, fileNamePatterns)).ToArray();
                }
                catch (Exception e)
                {
                    LOG.Log(Message.WatchFailedListFile, new string[] { Schedule.Id.ToString(), dir, e.Message }, e);
                }

                if (files != null)
                {
                    foreach (FileInfo file in files)
                    {
                        Accept(file, isHighPriority);
                    }
                }
                LOG.Log(Message.WatchFinished, Schedule.Id, dir);
                try
                {
                    // Scheduleの最終実行日時を記録する
                    ScheduleFileManager.Instance.StampLastExecution(Schedule.Id, DateTime.Now);
                }
                catch (Exception e)
                {
                    // A stamping failure is only logged and does not change the result, so the
                    // timer is still re-armed.
                    LOG.Log(Message.WatchScheduleTimestampUpdateError, new string[] { Schedule.Id.ToString(), Schedule.Name, e.Message }, e);
                }
                return true;
            }
        }

        /// <summary>
        /// Runs on its own thread with high priority and leaves the timer alone. It waits on the
        /// mutex while another scan or update holds it.
        /// </summary>
        public void WatchNow()
        {
            new Thread(() =>
            {
                Watch(true);
            }).Start();
        }

        /// <summary>
        /// Swapping the schedule and re-arming inside one lock means a callback from the old timer
        /// finds a different timer and returns.
        /// </summary>
        public void UpdateSchedule(Schedule newSchedule)
        {
            lock (_scheduleMutex)
            {
                this.Schedule = newSchedule;
                ResetTimer();
            }
        }

        private void Accept(FileInfo file, bool isHighPriority)
        {
            queue.Enqueue(file, Schedule, isHighPriority);
        }

        /// <summary>
        /// An empty pattern array matches nothing, so no file is enqueued.
        /// </summary>
        private bool MatchWithAny(String str, Regex[] regex)
        {
            foreach (Regex r in regex)
            {
                if (r.IsMatch(str))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
