/*
 * Keeps the progress of one register through three steps (job entry, then per-job state, then
 * per-job download) in status.xml under Directories.Work/<RegisterId>. Load reads the file back,
 * and each Update* method records a task result and rewrites the file, so progress survives a
 * restart. The Has* predicates tell which step a job has reached, and the Restore* methods rebuild
 * task results from the saved record. Jobs are looked up by Id through FindJobById. The Output*
 * methods write a register summary file and one status file per job into configured directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using Elysium.K2.Util;

namespace Elysium.K2.AutoRegister
{
    /// <remarks/>
    public partial class AutoRegisterStatus
    {
        #region Serialization
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(AutoRegisterStatus));

        private static readonly string Filename = "status.xml";

        /// <summary>
        /// Used for both reading and writing; e.g. registerId 42 gives
        /// Path.Combine(Directories.Work, "42", "status.xml").
        /// </summary>
        private static string ToDeserializationFilePath(int registerId)
        {
            String dir = Path.Combine(Directories.Work, registerId.ToString());
            return Path.Combine(dir, Filename);
        }

        /// <summary>
        /// Any read or parse error is logged and turned into null, so Load can fall back to a fresh
        /// status instead of throwing.
        /// </summary>
        private static AutoRegisterStatus Deserialize(int registerId, string path)
        {
            LOG.Log(Message.ARStatDeserialize, registerId, path);
            try
            {
                return new XmlFile(path).Deserialize<AutoRegisterStatus>();
            }
            catch (Exception e)
            {
                LOG.Log(Message.ARStatDeserializeFailed, new string[] { registerId.ToString(), path, e.Message }, e);
                return null;
            }
        }

        /// <summary>
        /// Never returns null. A missing or unreadable file yields a new status with only
        /// RegisterId set, for which HasTriedJobEntry is false.
        /// </summary>
        public static AutoRegisterStatus Load(int registerId)
        {
            string path = ToDeserializationFilePath(registerId);
            AutoRegisterStatus status = null;
            if (File.Exists(path))
            {
                status = Deserialize(registerId, path);
            }
            if (status != null)
            {
                return status;
            }
            return new AutoRegisterStatus()
            {
                RegisterId = registerId
            };
        }

        public void Serialize()
        {
            Serialize(ToDeserializationFilePath(this.RegisterId));
        }

        /// <summary>
        /// Locking the instance serializes concurrent Serialize calls on the same object.
        /// XmlFile.Serialize runs outside the try, so its exceptions propagate, while write errors
        /// are only logged.
        /// </summary>
        public void Serialize(string path)
        {
            lock (this)
            {
                LOG.Log(Message.ARStatSerialize, RegisterId, path);
                XmlFile file = XmlFile.Serialize(this);
                byte[] bytes = file.GetBytes();
                try
                {
                    // FileMode.Create truncates an existing file, so the whole record is replaced.
                    // The directory is not created here, so a missing directory ends in the logged
                    // failure path.
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception e)
                {
                    // The failure is swallowed, so the Update* callers keep going with the
                    // in-memory state unsaved.
                    LOG.Log(Message.ARStatSerializeFailed, new string[] { RegisterId.ToString(), path }, e);
                }
            }
        }
        #endregion

        /// <summary>
        /// First throws InvalidOperationException when no job has this id. If ids repeat, the
        /// earliest one in the array wins.
        /// </summary>
        public AutoRegisterStatusJob FindJobById(int jobId)
        {
            return Jobs.Where(j => j.Id == jobId).First();
        }

        /// <summary>
        /// Replaces Jobs wholesale. On an unsuccessful entry, Jobs becomes an empty array, so any
        /// earlier job progress is dropped. Each new job starts as Backlog with no state or
        /// download codes.
        /// </summary>
        private void SetJobEntryResult(JobEntryTaskResult r)
        {
            this.ShouldRetry = r.ShouldRetry;
            JobEntryResultCode = r.ResultCode;
            List<AutoRegisterStatusJob> jobs = new List<AutoRegisterStatusJob>();
            if (r.Success)
            {
                foreach (JobEntryTaskResult.Job j in r.Jobs)
                {
                    jobs.Add(new AutoRegisterStatusJob()
                    {
                        Id = j.Id,
                        UniqueAlias = j.UniqueAlias,
                        Status = JobStatusCode.Backlog.Value
                    });
                }
            }
            this.Jobs = jobs.ToArray();
        }

        public void UpdateJobEntryResult(JobEntryTaskResult r)
        {
            SetJobEntryResult(r);
            this.Serialize();
        }

        /// <summary>
        /// When the state query fails, only the code is stored and the status resets to Undefined,
        /// keeping Filename and CreatedAt. On success, the matching entry in r.Jobs is copied, and
        /// First throws if r lacks this id.
        /// </summary>
        private void SetJobStateResult(int jobId, JobStateTaskResult r)
        {
            this.ShouldRetry = r.ShouldRetry;
            AutoRegisterStatusJob j = FindJobById(jobId);
            j.JobStateResultCode = r.ResultCode;
            if (!r.Success)
            {
                j.Status = JobStatusCode.Undefined.Value;
                return;
            }
            JobStateTaskResult.Job job = r.Jobs.Where(_j => _j.Id == jobId).First();
            j.Status = job.Status.Value;
            j.CreatedAt = job.CreatedAt;
            // CreatedAt is a non-nullable DateTime, and XmlSerializer writes it only while this
            // XmlIgnore'd flag is true.
            j.CreatedAtSpecified = true;
            j.Filename = job.Filename;
        }

        public void UpdateJobStateResult(int jobId, JobStateTaskResult r)
        {
            SetJobStateResult(jobId, r);
            Serialize();
        }

        /// <summary>
        /// Only the result code is stored. The directory comes from UpdatePlannedDownloadDirectory,
        /// which RestoreJobDownloadTaskResult and the job status files read back.
        /// </summary>
        private void SetJobDownloadResult(int jobId, JobDownloadTaskResult r)
        {
            this.ShouldRetry = r.ShouldRetry;
            FindJobById(jobId).JobDownloadResultCode = r.ResultCode;
        }

        public void UpdateJobDownloadResult(int jobId, JobDownloadTaskResult r)
        {
            SetJobDownloadResult(jobId, r);
            Serialize();
        }

        public void UpdatePlannedDownloadDirectory(int jobId, string downloadDirectory)
        {
            FindJobById(jobId).DownloadedDirectory = downloadDirectory;
            Serialize();
        }

        /// <summary>
        /// Builds the status in memory only; CreateFromJobEntryResult is the variant that also
        /// writes it to disk.
        /// </summary>
        public static AutoRegisterStatus NewFromJobEntryResult(int registerId, JobEntryTaskResult r)
        {
            AutoRegisterStatus status = new AutoRegisterStatus()
            {
                RegisterId = registerId,
            };
            status.SetJobEntryResult(r);
            return status;
        }

        public static AutoRegisterStatus CreateFromJobEntryResult(int registerId, JobEntryTaskResult r)
        {
            AutoRegisterStatus status = NewFromJobEntryResult(registerId, r);
            status.Serialize();
            return status;
        }

        /// <summary>
        /// E.g. scheduleId 3 and RegisterId 42 give "3_42.txt" in the RegisterFileOutputDirectory
        /// setting.
        /// </summary>
        public FileInfo OutputRegisterFile(int scheduleId)
        {
            String filename = string.Format("{0}_{1}.txt", scheduleId, RegisterId);
            String path = Path.Combine(ServiceConfig.Get("RegisterFileOutputDirectory"), filename);
            return _OutputRegisterFile(this.RegisterId, path);
        }

        /// <summary>
        /// Uses the stem of InfoFileName instead of a schedule id, e.g. "order.csv" with RegisterId
        /// 42 gives "order_42.txt".
        /// </summary>
        public FileInfo OutputRegisterFile(string userAttributes = null)
        {
            String filename = string.Format("{0}_{1}.txt", Path.GetFileNameWithoutExtension(InfoFileName), RegisterId);
            String path = Path.Combine(ServiceConfig.Get("RegisterFileOutputDirectory"), filename);
            return _OutputRegisterFile(this.RegisterId, path, userAttributes);
        }

        /// <summary>
        /// Creates the directory if needed and computes the status before opening the file. The
        /// file holds "RegisterStatus:&lt;code&gt;", then one "id,status" line per job, then
        /// userAttributes. Returns null when writing fails.
        /// </summary>
        private FileInfo _OutputRegisterFile(int registerId, String path, string userAttributes = null)
        {
            LOG.Log(Message.RegisterFileBegin, RegisterId, path);
            String dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            String resultCode = DetermineRegisterStatus();
            try
            {
                // Encoding.UTF8 makes StreamWriter emit a byte-order mark at the start of the new
                // file.
                using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), Encoding.UTF8))
                {
                    sw.WriteLine("RegisterStatus:{0}", resultCode);
                    if (CollectionUtil.IsPresent(this.Jobs))
                    {
                        foreach (AutoRegisterStatusJob job in this.Jobs)
                        {
                            sw.WriteLine("{0},{1}", job.Id, job.Status);
                        }
                    }
                    if (!string.IsNullOrEmpty(userAttributes))
                    {
                        // Write, not WriteLine, so userAttributes is appended exactly as given,
                        // with no trailing newline added.
                        sw.Write(userAttributes);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Log(Message.RegisterFileFailed, new string[] { RegisterId.ToString(), path, resultCode, e.Message }, e);
                return null;
            }
            LOG.Log(Message.RegisterFileSucceeded, RegisterId, path, resultCode);
            return new FileInfo(path);
        }

        /// <summary>
        /// An unsuccessful job entry gives "Failure". Otherwise, with no succeeded job it gives
        /// "Failure", with some it gives "Part Failure", and with all it gives "Success". E.g.
        /// three jobs where two succeeded and one failed its download give "Part Failure". When
        /// CollectionUtil.IsPresent rejects Jobs, the result is "Success".
        /// </summary>
        private String DetermineRegisterStatus()
        {
            if (this.JobEntryResultCode != Common.ResultCode.SUCCEEDED)
            {
                return "Failure";
            }
            if (CollectionUtil.IsPresent(this.Jobs))
            {
                bool hasJobFailed = false;
                // Starts true and flips on the first job that counts as succeeded, so one good job
                // is enough to avoid "Failure".
                bool reqFailed = true;
                foreach (AutoRegisterStatusJob job in this.Jobs)
                {
                    // ジョブステータス取得時に失敗していなくても、ダウンロード失敗していたら失敗としてみなしたい
                    // ジョブ状態（取得失敗）と記録されているのが不自然なので
                    bool downloadFailed = this.HasTriedJobDownload(job.Id) && (job.JobDownloadResultCode != Common.ResultCode.SUCCEEDED);
                    // A job never downloaded still passes once its state query succeeded with
                    // status Succeeded, because downloadFailed needs a recorded download attempt.
                    if (job.JobStateResultCode == Common.ResultCode.SUCCEEDED && job.Status == JobStatusCode.Succeeded.Value && !downloadFailed)
                    {
                        reqFailed = false;
                    }
                    else
                    {
                        hasJobFailed = true;
                    }
                }
                if (reqFailed)
                {
                    return "Failure";
                }
                if (hasJobFailed)
                {
                    return "Part Failure";
                }
                return "Success";
            }
            return "Success";
        }

        /// <summary>
        /// Creates the configured directory first, since OutputJobStatusFile does not.
        /// </summary>
        public FileInfo[] OutputJobStatusFiles()
        {
            String dir = ServiceConfig.Get("JobStatusFileOutputDirectory");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return OutputJobStatusFiles(dir);
        }

        public FileInfo[] OutputJobStatusFiles(string dir)
        {
            if (CollectionUtil.IsBlank(this.Jobs))
            {
                return new FileInfo[0];
            }
            // An entry is null for each job whose file could not be written, so the array length
            // always equals the job count.
            return this.Jobs.Select<AutoRegisterStatusJob, FileInfo>(job => OutputJobStatusFile(job.Id, dir)).ToArray();
        }

        /// <summary>
        /// Writes "&lt;jobId&gt;.txt" holding the status on the first line and, when set, the
        /// download directory on the second. FindJobById sits outside the try, so an unknown id
        /// throws instead of returning null.
        /// </summary>
        public FileInfo OutputJobStatusFile(int jobId, String dir)
        {
            AutoRegisterStatusJob job = FindJobById(jobId);
            String path = Path.Combine(dir, string.Format("{0}.txt", jobId));
            LOG.Log(Message.JobStatusFileBegin, RegisterId, jobId, path);
            try
            {
                using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), Encoding.UTF8))
                {
                    sw.WriteLine(job.Status);
                    string downloadedDirectory = job.DownloadedDirectory;
                    if (downloadedDirectory != null)
                    {
                        sw.WriteLine(downloadedDirectory);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Log(Message.JobStatusFileFailed, new string[] { RegisterId.ToString(), jobId.ToString(), path, job.Status, e.Message }, e);
                return null;
            }
            LOG.Log(Message.JobStatusFileSucceeded, RegisterId, jobId, path, job.Status);
            return new FileInfo(path);
        }

        /// <summary>
        /// A non-empty code means the entry step ran, whether it succeeded or not.
        /// </summary>
        public bool HasTriedJobEntry()
        {
            return !string.IsNullOrEmpty(JobEntryResultCode);
        }

        /// <summary>
        /// Rebuilt jobs carry only Id and UniqueAlias, which is what SetJobEntryResult stored.
        /// ShouldRetry is not restored.
        /// </summary>
        public JobEntryTaskResult RestoreJobEntryTaskResult()
        {
            JobEntryTaskResult.Job[] jobs = null;
            if (CollectionUtil.IsBlank(Jobs))
            {
                jobs = new JobEntryTaskResult.Job[0];
            }
            else
            {
                jobs = Jobs.Select<AutoRegisterStatusJob, JobEntryTaskResult.Job>(j => new JobEntryTaskResult.Job()
                    {
                        Id = j.Id,
                        UniqueAlias = j.UniqueAlias
                    })
                    .ToArray();
            }
            return new JobEntryTaskResult()
            {
                ResultCode = JobEntryResultCode,
                Jobs = jobs
            };
        }

        public JobStatusCode GetJobStatus(int jobId)
        {
            return JobStatusCode.Get(FindJobById(jobId).Status);
        }

        /// <summary>
        /// True when no state query was recorded, and false after a failed one. After a successful
        /// query, the answer depends on whether the parsed status is NotFinishedYet.
        /// </summary>
        public bool HasNotJobStatedYet(int jobId)
        {
            AutoRegisterStatusJob j = FindJobById(jobId);
            if (string.IsNullOrEmpty(j.JobStateResultCode))
            {
                return true;
            }
            if (j.JobStateResultCode != Common.ResultCode.SUCCEEDED)
            {
                return false;
            }
            return GetJobStatus(jobId).NotFinishedYet;
        }

        public bool HasTriedJobState(int jobId)
        {
            return !string.IsNullOrEmpty(FindJobById(jobId).JobStateResultCode);
        }

        /// <summary>
        /// A job never queried also counts as failed here, because its empty code differs from
        /// SUCCEEDED.
        /// </summary>
        public bool HasFailedToStateJob(int jobId)
        {
            return FindJobById(jobId).JobStateResultCode != Common.ResultCode.SUCCEEDED;
        }

        /// <summary>
        /// Both checks are needed: a successful query can still report a job status other than
        /// Succeeded.
        /// </summary>
        public bool HasJobSucceeded(int jobId)
        {
            AutoRegisterStatusJob j = FindJobById(jobId);
            return (j.JobStateResultCode == Common.ResultCode.SUCCEEDED) && (j.Status == JobStatusCode.Succeeded.Value);
        }

        /// <summary>
        /// The status string is parsed back into a JobStatusCode through JobStatusCode.Get.
        /// </summary>
        public JobStateTaskResult.Job RestoreJobStateTaskResult(int jobId)
        {
            AutoRegisterStatusJob j = FindJobById(jobId);
            return new JobStateTaskResult.Job()
            {
                Id = j.Id,
                Status = JobStatusCode.Get(j.Status),
                Filename = j.Filename,
                CreatedAt = j.CreatedAt
            };
        }

        public bool HasTriedJobDownload(int jobId)
        {
            return !string.IsNullOrEmpty(FindJobById(jobId).JobDownloadResultCode);
        }

        public JobDownloadTaskResult RestoreJobDownloadTaskResult(int jobId)
        {
            AutoRegisterStatusJob j = FindJobById(jobId);
            return new JobDownloadTaskResult()
            {
                ResultCode = j.JobDownloadResultCode,
                DownloadedJob = new JobDownloadTaskResult.Job()
                {
                    Id = j.Id,
                    DownloadDir = j.DownloadedDirectory
                }
            };
        }

        /// <summary>
        /// Watching the model file selects ModelFileName; every other schedule selects
        /// InfoFileName.
        /// </summary>
        public String GetInputFileName(Schedule schedule)
        {
            if (schedule.IsWatchingModelFile())
            {
                return this.ModelFileName;
            }
            return this.InfoFileName;
        }

        public String GetDownloadDirectory(int jobId)
        {
            return FindJobById(jobId).DownloadedDirectory;
        }
    }
}
