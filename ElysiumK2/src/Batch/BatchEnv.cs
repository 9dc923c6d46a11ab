using Elysium.K2.Util;
using System;
using System.Diagnostics;
using System.IO;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// Per-run environment of a batch: its time zone and its own folders under UPDIR and DOWNDIR,
    /// made on first use and removed by Dispose at the end of the run.
    /// </summary>
    public class BatchEnv : IDisposable
    {
        private static readonly BatchEnv INSTANCE = new BatchEnv();

        public static BatchEnv Instance => INSTANCE;

        private static readonly Logger LOG = Logger.CreateLogger(typeof(BatchEnv));

        /// <summary>
        /// Names the run folders; AbstractBatch sets it to the batch's WorkDirName.
        /// </summary>
        public string Name { get; set; } = "Batch";

        private readonly string runName = string.Format("{0:yyyyMMddHHmmssfff}_{1}", DateTime.Now, Process.GetCurrentProcess().Id);

        private DirectoryInfo uploadDir;
        private DirectoryInfo downloadDir;

        private BatchEnv()
        {
        }

        public TimeZoneInfo BatchTimeZoneInfo => BatchDateUtil.JudgeTimeZoneInfo(JobIni.Get("TIMEZONE"));

        public DirectoryInfo PrepareUploadDir()
        {
            return uploadDir ?? (uploadDir = PrepareRunDir("UPDIR"));
        }

        public DirectoryInfo PrepareDownloadDir()
        {
            return downloadDir ?? (downloadDir = PrepareRunDir("DOWNDIR"));
        }

        private DirectoryInfo PrepareRunDir(string key)
        {
            string parent = JobIni.GetRequired(key);
            return IO.Do(IOType.MkdirRemote, () => Directory.CreateDirectory(Path.Combine(parent, Name + "_" + runName)));
        }

        public void Dispose()
        {
            foreach (var dir in new[] { uploadDir, downloadDir })
            {
                try
                {
                    if (dir != null && dir.Exists) FileUtil.SecureDelete(dir);
                }
                catch (Exception e)
                {
                    LOG.Log("cannot remove {0}", dir.FullName, e);
                }
            }
            uploadDir = null;
            downloadDir = null;
        }
    }
}
