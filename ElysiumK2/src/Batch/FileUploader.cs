/*
 * Copies local files into numbered subdirectories of the batch upload directory, wrapping each
 * step in IO.Do. The single shared instance keeps a counter, seq. Each fresh upload creates the
 * next folder (0, 1, 2, …), while usePreviousDirectory puts the file into the last folder created
 * and fails if none exists yet. GetUploadedRelPath returns the copy's path relative to the UPDIR
 * job setting.
 */
using Elysium.K2.Util;
using System;
using System.IO;

namespace Elysium.K2.Batch
{
    public class FileUploader
    {
        private static readonly FileUploader INSTANCE = new FileUploader();

        public static FileUploader Instance => INSTANCE;

        private static readonly Logger LOG = Logger.CreateLogger(typeof(FileUploader));

        private int seq;

        /// <summary>
        /// Evaluated on every access, so PrepareUploadDir runs each time the upload directory is
        /// needed.
        /// </summary>
        private DirectoryInfo updir => BatchEnv.Instance.PrepareUploadDir();

        private FileUploader()
        {
        }

        public FileInfo Upload(string localPath, bool usePreviousDirectory)
        {
            // A missing source fails at once with FILE_ERROR, before any IO.Do call.
            if (!File.Exists(localPath))
            {
                LOG.Log("file not found: {0}", localPath);
                throw new BatchException
                {
                    resultCode = Common.ResultCode.FILE_ERROR
                };
            }

            FileInfo file = IO.Do(IOType.InfoLocal, () => new FileInfo(localPath));

            DirectoryInfo dir = usePreviousDirectory ? GetPreviousDir() : Mkdir();

            // Keeps the source file name. CopyTo without overwrite throws if a file of that name
            // is already in the target folder.
            FileInfo copied = IO.Do(IOType.CopyLocalToRemote, () => file.CopyTo(Path.Combine(dir.FullName, file.Name)));

            // A failure to clear the read-only flag is swallowed, and the copy is returned anyway.
            try
            {
                FileUtil.RemoveReadOnlyAttribute(copied);
            } catch(Exception ignore)
            {

            }

            return copied;
        }

        public string GetUploadedRelPath(string localPath, bool usePreviousDirectory = false)
        {
            return FileUtil.AsRelativePath(JobIni.GetRequired("UPDIR"), Upload(localPath, usePreviousDirectory).FullName);
        }

        private DirectoryInfo Mkdir()
        {
            DirectoryInfo dir = null;
            IO.Do(IOType.MkdirRemote, () =>
            {
                dir = updir.CreateSubdirectory(NextDirName());
            });
            return dir;
        }

        private string NextDirName()
        {
            // Post-increment returns the current value: the first call yields "0" and leaves seq
            // at 1.
            return seq++.ToString();
        }

        private DirectoryInfo GetPreviousDir()
        {
            if (seq == 0)
                throw new BatchException
                {
                    resultCode = Common.ResultCode.UNCATEGORIZED_BATCH_ERROR
                };

            // seq - 1 is the folder most recently made by Mkdir. For example, after two uploads
            // seq is 2, so folder "1" is reused.
            return new DirectoryInfo(updir.FullName + "\\" + (seq - 1)); // "previous" means until now uploaded
        }
    }
}
