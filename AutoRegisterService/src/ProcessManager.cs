/*
 * Runs external commands with a cap on how many run at once. Enqueue prepares a process without
 * starting it, queues it and returns a ProcessManagerTask that the caller can block on. After
 * Start, a background thread wakes once per MoniterInterval, collects exited processes and reports
 * their results through each task's callback, then starts queued commands until MaxMultiplicity
 * are running. WaitForStop wakes and joins that thread, cancels every queued task, and then polls
 * until the running processes have exited on their own. Stop does the same on a new thread and
 * then runs a completion action.
 */
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Elysium.K2.AutoRegister
{
    public class ProcessManager
    {
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(ProcessManager));

        /// <summary>
        /// Carries one command through its life: a prepared process plus the completion and cancel
        /// callbacks of the task that Enqueue handed out. It sits in the waiting queue until a
        /// monitor pass starts it, and then in the working list until it exits.
        /// </summary>
        private class Pack
        {
            public AsyncProcess Process
            {
                get;
                set;
            }

            public String Command
            {
                // Reads the process's program and start arguments, so it is used only as a log label
                // and never as a key.
                get { return Process.Process.StartInfo.FileName + " " + Process.Process.StartInfo.Arguments; }
            }

            public Action<CommandResult, CommandException> Callback
            {
                get;
                set;
            }

            public Action CancelCallback
            {
                get;
                set;
            }

            public Pack(AsyncProcess process, Action<CommandResult, CommandException> callback, Action cancelCallback)
            {
                Process = process;
                Callback = callback;
                CancelCallback = cancelCallback;
            }
        }

        /// <summary>
        /// Guarded by locking the queue itself, because Enqueue can run on any caller thread while
        /// DoMonitor and WaitForStop drain it.
        /// </summary>
        private readonly Queue<Pack> waiting = new Queue<Pack>();
        /// <summary>
        /// Has no lock of its own. It is changed by DoMonitor on the monitor thread and by the
        /// polling loop in WaitForStop, which starts only after that thread has been joined.
        /// </summary>
        private readonly List<Pack> working = new List<Pack>();
        private Thread monitorThread;
        /// <summary>
        /// Used only to wait and pulse, so that a stop request can end the interval sleep of the
        /// monitor thread early.
        /// </summary>
        private readonly object mutex = new object();
        /// <summary>
        /// Volatile because KeepMonitor reads it outside any lock. It stays true after a stop until
        /// Start resets it.
        /// </summary>
        private volatile bool _cancelled = false;

        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// With a value of zero or less, the check in DoMonitor never passes, so queued commands
        /// are never started and are only cancelled by a stop.
        /// </summary>
        public int MaxMultiplicity
        {
            get;
            set;
        }

        public TimeSpan MoniterInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Only the interval is checked. A zero interval would make both polling loops spin without
        /// sleeping.
        /// </summary>
        public ProcessManager(string name, int maxMultiplicity, int monitorIntervalSeconds)
        {
            if (monitorIntervalSeconds <= 0)
            {
                throw new ArgumentException("must be positive int", "monitorIntervalSeconds");
            }
            Name = name;
            MaxMultiplicity = maxMultiplicity;
            MoniterInterval = TimeSpan.FromSeconds(monitorIntervalSeconds);
        }

        /// <summary>
        /// Nothing starts here. The command starts on a later monitor pass, up to one interval
        /// after it is queued, and it can be queued before Start is called.
        /// </summary>
        public ProcessManagerTask Enqueue(string[] args)
        {
            AsyncProcess process = CommandRunner.PrepareProcess(args);
            ProcessManagerTask task = new ProcessManagerTask();
            Pack pack = new Pack(process, task.Callback, task.Cancel);
            lock (waiting)
            {
                waiting.Enqueue(pack);
            }
            LOG.Log(Message.CommandQueued, pack.Command);
            return task;
        }

        /// <summary>
        /// WaitForStop sets monitorThread back to null, so the manager can be started again after a
        /// full stop.
        /// </summary>
        public void Start()
        {
            if (monitorThread != null)
            {
                throw new InvalidOperationException();
            }
            // This reset is needed because a previous stop left the flag set, and KeepMonitor
            // would otherwise exit at once.
            _cancelled = false;
            monitorThread = new Thread(KeepMonitor);
            monitorThread.Start();
        }

        /// <summary>
        /// The flag is checked before each pass. A Pulse from WaitForStop ends the timed wait
        /// early. A pulse sent while DoMonitor is still running is not remembered, so in that case
        /// the flag is seen only after the wait times out.
        /// </summary>
        private void KeepMonitor()
        {
            while (true)
            {
                if (_cancelled)
                {
                    break;
                }
                DoMonitor();
                lock (mutex)
                {
                    Monitor.Wait(mutex, MoniterInterval);
                }
            }
        }

        /// <summary>
        /// Returns at once. onStop runs on the new thread only after every queued task has been
        /// cancelled and every running process has exited.
        /// </summary>
        public void Stop(Action onStop)
        {
            new Thread(new ThreadStart(delegate
            {
                WaitForStop();
                if (onStop != null)
                {
                    onStop();
                }
            })).Start();
        }

        /// <summary>
        /// This is true only after a WaitForStop has completed. Before the first Start the flag is
        /// false, so it returns false.
        /// </summary>
        public bool HasStopped()
        {
            return _cancelled &&
                waiting.Count == 0 && working.Count == 0 &&
                monitorThread == null;
        }

        public void WaitForStop()
        {
            if (monitorThread != null)
            {
                lock (mutex)
                {
                    // The flag is set under the same lock that the monitor waits on, so the Pulse
                    // reaches a thread that is already waiting at the end of its pass.
                    _cancelled = true;
                    Monitor.Pulse(mutex);
                }
                try
                {
                    // Joining guarantees that no DoMonitor pass is still touching working when the
                    // polling loop below starts using it.
                    monitorThread.Join();
                }
                catch (Exception)
                {
                    // invalid thread state is acceptable.
                }
                monitorThread = null;
            }
            lock (waiting)
            {
                // Queued processes were never started. CancelCallback marks each task as
                // cancelled, so its Synchronize returns null.
                while (waiting.Count > 0)
                {
                    Pack pack = waiting.Dequeue();
                    if (pack.CancelCallback != null)
                    {
                        // tell the waiting task that is awaiting execution has cancelled;
                        pack.CancelCallback();
                    }
                }
            }
            // Running processes are not killed. The loop waits for them, and RemoveExited delivers
            // each result as it arrives. Nothing pulses the mutex at this point, so each wait acts
            // as a sleep of one interval.
            while (true)
            {
                RemoveExited();
                if (working.Count == 0)
                {
                    break;
                }
                lock (mutex)
                {
                    Monitor.Wait(mutex, MoniterInterval);
                }
            }
        }

        /// <summary>
        /// Example: 3 running, 2 have exited, so befCount is 3, aftCount is 1 and releaseCount is
        /// 2. With MaxMultiplicity 4 and 5 queued, fillSlotCount is min(3,5)=3. If one of those
        /// starts fails, workingCount is 3 and addedCount is 2.
        /// </summary>
        private void DoMonitor()
        {
            int befCount = working.Count;
            RemoveExited();
            int aftCount = working.Count;
            int releaseCount = befCount - aftCount;
            lock (waiting)
            {
                if (waiting.Count > 0)
                {
                    if (working.Count < MaxMultiplicity)
                    {
                        int fillSlotCount = Math.Min(MaxMultiplicity - working.Count, waiting.Count);
                        for (int i = 0; i < fillSlotCount; i++)
                        {
                            Pack pack = waiting.Dequeue();
                            try
                            {
                                LOG.Log(Message.CommandBegin, pack.Command);
                                // Only a CommandException is caught below. Any other exception
                                // leaves DoMonitor and the monitor loop.
                                pack.Process.Start();
                            }
                            catch (CommandException cex)
                            {
                                LOG.Log(Message.CommandAbneded, new string[] { pack.Command, cex.Message }, cex);
                                // A failed start still uses up one of the fillSlotCount
                                // iterations, so its slot stays free until the next pass.
                                pack.Callback(null, cex);
                                continue;
                            }
                            working.Add(pack);
                        }
                    }
                }
            }
            int workingCount = working.Count; // check again, but it may be unconsistent value
            int addedCount = workingCount - aftCount;
            // waiting.Count is read here outside its lock, so the logged figure can already be out
            // of date.
            LOG.Log(Message.CommandStat, Name, befCount, workingCount, releaseCount, addedCount, waiting.Count);
        }

        /// <summary>
        /// Exited packs are collected first and removed afterwards, because removing from a List
        /// while enumerating it with foreach throws InvalidOperationException.
        /// </summary>
        private void RemoveExited()
        {
            List<Pack> releaseTargets = new List<Pack>();
            foreach (Pack pack in working)
            {
                // remove a exited or erred process
                AsyncProcess process = pack.Process;
                if (process.HasExited)
                {
                    releaseTargets.Add(pack);
                    CommandResult res = null;
                    CommandException cex = null;
                    try
                    {
                        // The callback gets either a result or an exception, never both. The other
                        // argument stays null.
                        res = process.WaitForExit();
                        LOG.Log(Message.CommandExit, pack.Command, res.ExitCode);
                    }
                    catch (CommandException ex)
                    {
                        LOG.Log(Message.CommandAbneded, new string[] { pack.Command, ex.Message }, ex);
                        cex = ex;
                    }
                    // The callback runs on the monitor thread, or on the stopping thread during
                    // WaitForStop, so a slow callback delays the whole pass.
                    pack.Callback(res, cex);
                }
            }
            foreach (Pack pack in releaseTargets)
            {
                working.Remove(pack);
            }
        }
    }

    /// <summary>
    /// Returned by Enqueue. The manager writes into it through Callback or Cancel, and the consumer
    /// reads it through Synchronize.
    /// </summary>
    public class ProcessManagerTask
    {
        public CommandResult Result
        {
            get;
            set;
        }

        public CommandException Exception
        {
            get;
            set;
        }

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }
        }

        private readonly object mutex = new object();
        private volatile bool _cancelled = false;

        public ProcessManagerTask()
        {
        }

        /// <summary>
        /// The assignments and the Pulse happen under the same lock that Synchronize waits on, so a
        /// waiting thread sees both values when it wakes.
        /// </summary>
        public void Callback(CommandResult r, CommandException e)
        {
            lock (mutex)
            {
                this.Result = r;
                this.Exception = e;
                Monitor.Pulse(mutex);
            }
        }

        public void Cancel()
        {
            lock (mutex)
            {
                _cancelled = true;
                Monitor.Pulse(mutex);
            }
        }

        /// <summary>
        /// Waits until Callback or Cancel has run, and does not wait when one of them already ran
        /// before this call. After a cancel this returns null.
        /// </summary>
        public CommandResult Synchronize()
        {
            lock (mutex)
            {
                // Exception is checked before Result, so a failed command rethrows its
                // CommandException on the caller's thread instead of returning null.
                while (Result == null && Exception == null && !_cancelled)
                {
                    Monitor.Wait(mutex);
                }
                if (Exception != null)
                {
                    throw Exception;
                }
                return Result;
            }
        }
    }
}
