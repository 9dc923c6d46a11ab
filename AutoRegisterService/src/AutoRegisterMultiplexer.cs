/*
 * Moves each queued register through to a final folder. A loop thread moves queued registers into
 * work/ and starts one thread per register. Each register thread runs JobEntry, then JobState for
 * every job and, when the schedule asks for it, JobDownload, each through its own ProcessManager
 * queue. Every batch result is written into AutoRegisterStatus before the next step, so a register
 * left in work/ by a stop resumes from its recorded results on the next Start. Stop clears running
 * under mutex and wakes every wait, after which no batch is enqueued and each register thread
 * either finishes or returns Cancelled.
 */
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// 待ち行列の登録を work/ に移して処理する。登録ごとに JobEntry、ジョブごとに終わるまで JobState、
    /// 必要なら JobDownload をそれぞれの ProcessManager で実行し、結果を status.xml に記録する。
    /// 終わった登録はジョブ状態ファイルと登録ファイルを出力し、result/ か result/bad/ に移す。
    /// </summary>
    internal class AutoRegisterMultiplexer
    {
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(AutoRegisterMultiplexer));

        private static readonly AutoRegisterMultiplexer instance = new AutoRegisterMultiplexer();

        public static AutoRegisterMultiplexer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 停止中、または空きディスク容量が RequiredFreeDiskSpace (MB) 未満なら false
        /// </summary>
        public static bool NewProcessEnabled
        {
            // Both flags are volatile and read without the lock, and diskSpaceEnough is refreshed
            // once per Loop pass, so a drop in free space only blocks new dequeues from the next
            // pass on.
            get { return instance.running && instance.diskSpaceEnough; }
        }

        /// <summary>
        /// Guards the running transitions: Stop flips running under it and pulses, Sleep waits on
        /// it, and Run checks running and enqueues under it, so no batch is enqueued once Stop has
        /// taken the lock.
        /// </summary>
        private readonly object mutex = new object();
        private volatile bool running;
        private volatile bool diskSpaceEnough = true;
        /// <summary>
        /// Counts register threads that have started and not yet finished, and is changed only with
        /// Interlocked; it also caps how many registers Loop pulls from the queue.
        /// </summary>
        private int inProgress;
        private Thread thread;
        private Timer cleanUpTimer;
        private ProcessManager entryManager;
        private ProcessManager stateManager;
        private ProcessManager downloadManager;

        private AutoRegisterMultiplexer()
        {
        }

        public void Start()
        {
            // Each batch kind gets its own ProcessManager, so the concurrency limit and monitor
            // interval from the config apply to each kind separately.
            entryManager = new ProcessManager("JobEntry", ServiceConfig.GetInt("SimultaneousEntryFileLimit"), ServiceConfig.GetInt("EntryFileMonitorInterval"));
            stateManager = new ProcessManager("JobState", ServiceConfig.GetInt("SimultaneousJobStatusLimit"), ServiceConfig.GetInt("JobStatusMonitorInterval"));
            downloadManager = new ProcessManager("JobDownload", ServiceConfig.GetInt("SimultaneousJobDownloadLimit"), ServiceConfig.GetInt("DownloadMonitorInterval"));
            foreach (var manager in new[] { entryManager, stateManager, downloadManager })
            {
                manager.Start();
            }
            // Set after the managers are started and before the cleanup timer and Loop thread
            // exist, so Loop and Run see running as true from their first step.
            running = true;
            int cleanUpMinutes = ServiceConfig.GetInt("FolderCleanUpInterval");
            if (cleanUpMinutes > 0)
            {
                // A due time of zero runs CleanUp at once and then every cleanUpMinutes on a
                // thread-pool thread; a value of zero or less leaves the timer null, and no
                // cleanup runs.
                cleanUpTimer = new Timer(state => CleanUp(), null, TimeSpan.Zero, TimeSpan.FromMinutes(cleanUpMinutes));
            }
            thread = new Thread(Loop);
            thread.Start();
        }

        public void Stop()
        {
            lock (mutex)
            {
                running = false;
                // Wakes any Sleep that is waiting, so Loop and the retry waits in Entry, WatchJob
                // and Download return at once instead of sitting out their interval.
                Monitor.PulseAll(mutex);
            }
            cleanUpTimer?.Dispose();
            // Join waits for Loop to leave its while, so no register is started after this point;
            // each manager is then drained.
            thread?.Join();
            foreach (var manager in new[] { entryManager, stateManager, downloadManager })
            {
                manager?.WaitForStop();
            }
            // CompareExchange with equal values is an atomic read; the wait ends when every
            // register thread has passed its finally, whether it finished or returned Cancelled.
            while (Interlocked.CompareExchange(ref inProgress, 0, 0) > 0)
            {
                Thread.Sleep(100);
            }
        }

        private void Loop()
        {
            // 前回の停止で work/ に残った登録は status.xml から続ける
            foreach (var dir in Directories.WorkDir.GetDirectories())
            {
                int id;
                // Only folders whose names parse as integers are taken. These resumed registers
                // count in inProgress, so they reduce how many new registers the first pass
                // dequeues.
                if (int.TryParse(dir.Name, out id))
                {
                    StartRegister(id);
                }
            }
            while (running)
            {
                diskSpaceEnough = HasEnoughDiskSpace();
                // The limit is read on every check. Dequeuing stops when the queue is empty, the
                // limit is reached, the service stops or disk space is short. Example: with a
                // limit of 4 and 3 registers running, Loop pulls one more and then waits.
                while (NewProcessEnabled && inProgress < ServiceConfig.GetInt("AutomaticFileInjectionLimit"))
                {
                    int? id = AutoRegisterQueue.Instance.DequeueToWork();
                    if (!id.HasValue)
                    {
                        break;
                    }
                    StartRegister(id.Value);
                }
                // The return value is not needed because the while condition rereads running after
                // waking.
                Sleep(ServiceConfig.GetInt("EntryProcessWaitFileMonitorInterval"));
            }
        }

        private bool HasEnoughDiskSpace()
        {
            // Integer division floors the free bytes of the drive holding work/ to whole MB. For
            // example, 1,572,864,000 bytes give 1500, which passes only if RequiredFreeDiskSpace
            // is 1500 or less.
            long freeMegaBytes = new DriveInfo(Path.GetPathRoot(Directories.Work)).AvailableFreeSpace / (1024 * 1024);
            return freeMegaBytes >= ServiceConfig.GetInt("RequiredFreeDiskSpace");
        }

        /// <summary>
        /// 停止されたら false を返す
        /// </summary>
        private bool Sleep(int seconds)
        {
            lock (mutex)
            {
                if (running)
                {
                    // Math.Max turns a zero or negative interval into one second, so the retry
                    // loops still pause between attempts.
                    Monitor.Wait(mutex, TimeSpan.FromSeconds(Math.Max(seconds, 1)));
                }
                // Read again after waking, so a Stop during the wait makes this return false.
                return running;
            }
        }

        private void StartRegister(int registerId)
        {
            // Counted before the thread starts, so Stop's wait already sees this register even if
            // its thread has not run yet.
            Interlocked.Increment(ref inProgress);
            new Thread(() =>
            {
                try
                {
                    Register(registerId);
                }
                catch (Exception e)
                {
                    // An exception leaves the register folder in work/, where Loop picks it up
                    // again at the next start.
                    LOG.Log("register {0}: failed", new object[] { registerId }, e);
                }
                finally
                {
                    Interlocked.Decrement(ref inProgress);
                }
            }).Start();
        }

        private void Register(int registerId)
        {
            DirectoryInfo dir = Directories.GetRegisterDirOnWork(registerId);
            // Enqueue moves one file into input/, so First takes that file; schedule.xml is the
            // copy written at queue time.
            Schedule schedule = new XmlFile(Path.Combine(dir.FullName, AutoRegisterQueue.ScheduleFileName)).Deserialize<Schedule>();
            FileInfo input = new DirectoryInfo(Path.Combine(dir.FullName, AutoRegisterQueue.InputDirName)).GetFiles().First();
            // The status holds every result recorded so far, so a resumed register skips the steps
            // that already ended.
            AutoRegisterStatus status = AutoRegisterStatus.Load(registerId);
            // A model-file schedule passes the input file itself to JobEntry. Any other schedule
            // reads the input as an instruction XML carrying the user, the entry request and the
            // download settings.
            auto_register_instruction instruction = schedule.IsWatchingModelFile()
                ? null : new XmlFile(input.FullName).Deserialize<auto_register_instruction>();

            AutoRegisterTaskResultStatus result = Entry(schedule, status, input, instruction);
            if (result == AutoRegisterTaskResultStatus.Success)
            {
                // Jobs are watched one after another on this thread, and ToArray forces every job
                // to be watched before the results are combined.
                var results = status.Jobs.Select(job => WatchJob(schedule, status, job.Id, instruction)).ToArray();
                // Any Cancelled result wins; if all jobs succeeded the result is Success, if some
                // did it is PartFailure, and if none did it is Failure. Example:
                // SuccessfullyDownloaded, JobHasNotSucceeded and SuccessWithoutDownload give
                // PartFailure. With no jobs, All is true on the empty array, so the result is
                // Success.
                if (results.Any(r => r == AutoRegisterJobTaskResultStatus.Cancelled))
                {
                    result = AutoRegisterTaskResultStatus.Cancelled;
                }
                else if (results.All(r => r == AutoRegisterJobTaskResultStatus.SuccessWithoutDownload || r == AutoRegisterJobTaskResultStatus.SuccessfullyDownloaded))
                {
                    result = AutoRegisterTaskResultStatus.Success;
                }
                else
                {
                    result = results.Any(r => r == AutoRegisterJobTaskResultStatus.SuccessWithoutDownload || r == AutoRegisterJobTaskResultStatus.SuccessfullyDownloaded)
                        ? AutoRegisterTaskResultStatus.PartFailure : AutoRegisterTaskResultStatus.Failure;
                }
            }
            // Cancelled keeps the folder and status.xml in work/ with nothing output, so the next
            // Start resumes the register; this also covers an Entry cancelled before it got a
            // result.
            if (result == AutoRegisterTaskResultStatus.Cancelled)
            {
                LOG.Log("register {0}: stopped, goes on at the next start", registerId);
                return;
            }
            // Status files are written for Failure and PartFailure too; only the destination
            // differs.
            status.OutputJobStatusFiles();
            if (schedule.IsWatchingModelFile())
            {
                status.OutputRegisterFile(schedule.Id);
            }
            else
            {
                status.OutputRegisterFile();
            }
            // Only Success goes to result/; PartFailure and Failure both go to result/bad/.
            string destination = result == AutoRegisterTaskResultStatus.Success
                ? Directories.CreateResultPath(registerId) : Directories.CreateBadResultPath(registerId);
            dir.MoveTo(destination);
            LOG.Log("register {0}: {1}, moved to {2}", registerId, result, destination);
        }

        private AutoRegisterTaskResultStatus Entry(Schedule schedule, AutoRegisterStatus status, FileInfo input, auto_register_instruction instruction)
        {
            // Runs when JobEntry was never tried or its recorded result asks for a retry. A
            // resumed register whose entry already ended goes straight to the return.
            while (!status.HasTriedJobEntry() || status.RestoreJobEntryTaskResult().ShouldRetry)
            {
                // There is no wait before the first attempt; each retry waits
                // ManagerAccessInterval and gives Cancelled if the service stops meanwhile.
                if (status.HasTriedJobEntry() && !Sleep(ServiceConfig.GetInt("ManagerAccessInterval")))
                {
                    return AutoRegisterTaskResultStatus.Cancelled;
                }
                var args = new List<string> { Path.Combine(Directories.Batch, "JobEntry.exe") };
                if (instruction == null)
                {
                    status.ModelFileName = input.Name;
                    args.AddRange(CommandArgTokenizer.Tokenize(schedule.GetCommandOption("JobEntry")));
                    args.AddRange(new[] { "-F", input.FullName });
                }
                else
                {
                    status.InfoFileName = input.Name;
                    // The request file is written in the register folder beside input/ and passed
                    // with -X.
                    FileInfo request = instruction.CreateJobEntryRequestFile(Path.Combine(input.Directory.Parent.FullName, "job_entry_request.xml"));
                    args.AddRange(new[] { "-U", instruction.user.login_name, "-W", instruction.user.password, "-X", request.FullName });
                }
                string[] lines = Run(entryManager, args);
                if (lines == null)
                {
                    return AutoRegisterTaskResultStatus.Cancelled;
                }
                // The first line gives the result code. Each later line with exactly two
                // tab-separated fields becomes a job made of an id and a unique alias, and other
                // lines are dropped. Example: lines "X,msg", "12 TAB abc" and "13 TAB def" give
                // code X and jobs 12 and 13. A non-numeric id makes int.Parse throw out of
                // Register.
                status.UpdateJobEntryResult(new JobEntryTaskResult
                {
                    ResultCode = ResultCodeOf(lines),
                    Jobs = lines.Skip(1).Select(l => l.Split('\t')).Where(t => t.Length == 2)
                        .Select(t => new JobEntryTaskResult.Job { Id = int.Parse(t[0]), UniqueAlias = t[1] }).ToArray()
                });
            }
            // Any recorded result other than Success after the last attempt is Failure.
            return status.RestoreJobEntryTaskResult().Success ? AutoRegisterTaskResultStatus.Success : AutoRegisterTaskResultStatus.Failure;
        }

        private AutoRegisterJobTaskResultStatus WatchJob(Schedule schedule, AutoRegisterStatus status, int jobId, auto_register_instruction instruction)
        {
            LOG.SetEventContext("RegisterId", status.RegisterId);
            LOG.SetEventContext("JobId", jobId);
            // The job log target is disposed when this method returns, whichever path it takes.
            using (LOG.CreateJobLogTarget(status.RegisterId, jobId))
            {
                LOG.Log("register {0}: watching job {1}", status.RegisterId, jobId);
                // Polls until JobState has a recorded code that is neither a connect failure nor a
                // communication error, reusing ShouldRetry on the stored code.
                while (status.HasNotJobStatedYet(jobId) || new JobStateTaskResult { ResultCode = status.FindJobById(jobId).JobStateResultCode }.ShouldRetry)
                {
                    // The wait uses JobStatusMonitorInterval and is skipped before the first
                    // JobState attempt.
                    if (status.HasTriedJobState(jobId) && !Sleep(ServiceConfig.GetInt("JobStatusMonitorInterval")))
                    {
                        return AutoRegisterJobTaskResultStatus.Cancelled;
                    }
                    var args = new List<string> { Path.Combine(Directories.Batch, "JobState.exe") };
                    args.AddRange(CommandArgTokenizer.Tokenize(schedule.GetCommandOption("JobState")));
                    args.AddRange(new[] { "-J", jobId.ToString() });
                    string[] lines = Run(stateManager, args);
                    if (lines == null)
                    {
                        return AutoRegisterJobTaskResultStatus.Cancelled;
                    }
                    // Only lines with exactly four tab-separated fields become jobs: id, creation
                    // time as yyyy-MM-dd HH:mm:ss, file name and status code. An unknown status
                    // code maps to Undefined, and a time in any other format makes ParseExact
                    // throw.
                    status.UpdateJobStateResult(jobId, new JobStateTaskResult
                    {
                        ResultCode = ResultCodeOf(lines),
                        Jobs = lines.Skip(1).Select(l => l.Split('\t')).Where(t => t.Length == 4).Select(t => new JobStateTaskResult.Job
                        {
                            Id = int.Parse(t[0]),
                            CreatedAt = DateTime.ParseExact(t[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            Filename = t[2],
                            Status = JobStatusCode.Get(t[3])
                        }).ToArray()
                    });
                    LOG.Log("register {0}: job {1} is {2}", status.RegisterId, jobId, status.GetJobStatus(jobId));
                }
                // Checked in this order: JobState failed, job did not succeed, no download needed,
                // then the download itself.
                if (status.HasFailedToStateJob(jobId))
                {
                    return AutoRegisterJobTaskResultStatus.FailedToStateJob;
                }
                if (!status.HasJobSucceeded(jobId))
                {
                    return AutoRegisterJobTaskResultStatus.JobHasNotSucceeded;
                }
                if (!schedule.NeedToDownload())
                {
                    return AutoRegisterJobTaskResultStatus.SuccessWithoutDownload;
                }
                return Download(schedule, status, jobId, instruction);
            }
        }

        private AutoRegisterJobTaskResultStatus Download(Schedule schedule, AutoRegisterStatus status, int jobId, auto_register_instruction instruction)
        {
            while (!status.HasTriedJobDownload(jobId) || status.RestoreJobDownloadTaskResult(jobId).ShouldRetry)
            {
                if (status.HasTriedJobDownload(jobId) && !Sleep(ServiceConfig.GetInt("ManagerAccessInterval")))
                {
                    return AutoRegisterJobTaskResultStatus.Cancelled;
                }
                var args = new List<string> { Path.Combine(Directories.Batch, "JobDownload.exe") };
                string downloadDir;
                if (instruction == null)
                {
                    var options = schedule.CreateCommandArgManager("JobDownload", DOWNLOAD_OPTIONS);
                    // The -D value in the schedule's JobDownload options is the base folder,
                    // defaulting to the register folder in work/, and each job gets a subfolder
                    // named by its id. Example: -D C:\out for job 42 gives C:\out\42.
                    downloadDir = Path.Combine(options["-D"] ?? Directories.GetRegisterDirOnWork(status.RegisterId).FullName, jobId.ToString());
                    string[] tokens = CommandArgTokenizer.Tokenize(schedule.GetCommandOption("JobDownload"));
                    // Drops -D and the token after it, because -D is added below with the per-job
                    // folder. Example: -B 1 -D C:\out -L 0 becomes -B 1 -L 0.
                    args.AddRange(tokens.Where((t, i) => t != "-D" && (i == 0 || tokens[i - 1] != "-D")));
                }
                else
                {
                    var req = instruction.job_download_request;
                    downloadDir = Path.Combine(req.download_path, jobId.ToString());
                    args.AddRange(new[] { "-U", instruction.user.login_name, "-W", instruction.user.password });
                    // Flags the request leaves unspecified fall back to 1 for -B and to 0 for -L,
                    // -C, -Z and -E.
                    args.AddRange(new[] { "-B", Flag(req.job_output_flgSpecified, req.job_output_flg, "1"), "-L", Flag(req.log_flgSpecified, req.log_flg, "0"),
                        "-C", Flag(req.component_output_flgSpecified, req.component_output_flg, "0"), "-Z", Flag(req.zip_flgSpecified, req.zip_flg, "0"),
                        "-E", Flag(req.unzip_flgSpecified, req.unzip_flg, "0") });
                }
                args.AddRange(new[] { "-J", jobId.ToString(), "-D", downloadDir });
                // Recorded before the run, so the planned folder is in the status even if the run
                // is cancelled.
                status.UpdatePlannedDownloadDirectory(jobId, downloadDir);
                string[] lines = Run(downloadManager, args);
                if (lines == null)
                {
                    return AutoRegisterJobTaskResultStatus.Cancelled;
                }
                // Only the result code is taken from the output; the job id and folder come from
                // this call.
                status.UpdateJobDownloadResult(jobId, new JobDownloadTaskResult
                {
                    ResultCode = ResultCodeOf(lines),
                    DownloadedJob = new JobDownloadTaskResult.Job { Id = jobId, DownloadDir = downloadDir }
                });
            }
            return status.RestoreJobDownloadTaskResult(jobId).Success
                ? AutoRegisterJobTaskResultStatus.SuccessfullyDownloaded : AutoRegisterJobTaskResultStatus.FailedToDownloadJob;
        }

        /// <summary>
        /// Used only to parse the schedule's JobDownload option string far enough to read -D.
        /// </summary>
        private static readonly CommandArgDefinition[] DOWNLOAD_OPTIONS = new[] { "-U", "-W", "-D", "-B", "-L", "-C", "-Z", "-E", "-G", "-F", "-O", "-P" }
            .Select(key => new CommandArgDefinition(key)).ToArray();

        private static string Flag(bool specified, int value, string defaultValue)
        {
            // Flag(false, 0, "1") gives "1", while Flag(true, 0, "1") gives "0".
            return specified ? value.ToString() : defaultValue;
        }

        /// <summary>
        /// バッチを実行して出力行を返す。停止が始まっていれば実行せず、停止で取り消されたら null。
        /// 起動できなければ "3501," を返す。
        /// </summary>
        private string[] Run(ProcessManager manager, List<string> args)
        {
            ProcessManagerTask task;
            // Because running is checked and the task enqueued under the same lock Stop uses, a
            // task is either enqueued before Stop takes the lock or not at all.
            lock (mutex)
            {
                if (!running)
                {
                    return null;
                }
                task = manager.Enqueue(args.ToArray());
            }
            CommandResult result;
            try
            {
                // Blocks this register thread until the batch ends or the manager cancels it.
                result = task.Synchronize();
            }
            catch (CommandException e)
            {
                LOG.Log("cannot run {0}", new object[] { args[0] }, e);
                // The single line carries only the code, so ResultCodeOf reads it and the caller
                // records it like any batch result.
                return new[] { Common.ResultCode.FAILED_TO_START_COMMAND + "," };
            }
            if (task.Cancelled || result == null)
            {
                return null;
            }
            // Splitting on both CR and LF and removing empty entries means CRLF output and blank
            // lines leave no empty strings.
            return result.StandardOutput.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string ResultCodeOf(string[] lines)
        {
            // Empty output counts as an uncategorized batch error. Otherwise the code is the text
            // before the first comma of the first line, or the whole line if it has no comma.
            // Example: "X,detail" gives X.
            return lines.Length == 0 ? Common.ResultCode.UNCATEGORIZED_BATCH_ERROR : lines[0].Split(',')[0];
        }

        /// <summary>
        /// SucceededResultFolderLifetime / FailedResultFolderLifetime (日) を過ぎた result/ と result/bad/ の登録を消す
        /// </summary>
        private void CleanUp()
        {
            var targets = new[] {
                new { Dir = Directories.ResultDir, Days = ServiceConfig.GetInt("SucceededResultFolderLifetime") },
                new { Dir = Directories.BadDir, Days = ServiceConfig.GetInt("FailedResultFolderLifetime") } };
            foreach (var target in targets)
            {
                // bad/ sits inside result/, so it is skipped when result/ is listed and is aged by
                // its own lifetime instead.
                foreach (var dir in target.Dir.GetDirectories().Where(d => d.FullName != Directories.BadDir.FullName))
                {
                    // Age is counted from the folder's last write time. Example: a lifetime of 7
                    // days deletes a folder last written 8 days ago, and 0 deletes every folder
                    // written before now.
                    if (dir.LastWriteTime.AddDays(target.Days) < DateTime.Now)
                    {
                        try
                        {
                            FileUtil.SecureDelete(dir);
                            LOG.Log("removed {0}", dir.FullName);
                        }
                        catch (Exception e)
                        {
                            // A failed delete is logged and retried on the next timer tick, while
                            // the remaining folders are still processed.
                            LOG.Log("cannot remove {0}", new object[] { dir.FullName }, e);
                        }
                    }
                }
            }
        }
    }
}
