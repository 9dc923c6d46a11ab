/*
 * Command-line batch that asks a transfer server for a job's files and delivers them to a local
 * save directory. Execute logs in and builds the request through CreateRequest. With -G set to 1,
 * the client writes the files straight into the save directory. Otherwise the server fills a
 * prepared download directory, and DownloadToLocal copies, zips or extracts its contents into the
 * save directory. The response kept in Result is shared state: CopyChildren may rewrite its result
 * code, and OutputResult, UpdateToLastStatus and ReplaceOneImpl read it after Execute has set it.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;
using Elysium.K2.Util;
using System.IO;
using System.IO.Compression;

namespace Elysium.K2.Batch
{
    internal class JobDownloadBatch : AbstractBatch
    {
        /// <summary>
        /// -J is built with true, and -D and -F get no default. Every other option defaults to "1"
        /// or "0" and is read as a flag through GetFlg.
        /// </summary>
        static readonly BatchOptionDefinition[] OPT_DEF = new BatchOptionDefinition[]
        {
            new BatchOptionDefinition("-J", true),
            new BatchOptionDefinition("-D"),
            new BatchOptionDefinition("-B", "1"),
            new BatchOptionDefinition("-L", "0"),
            new BatchOptionDefinition("-C", "0"),
            new BatchOptionDefinition("-Z", "0"),
            new BatchOptionDefinition("-E", "0"),
            new BatchOptionDefinition("-G", "0"),
            new BatchOptionDefinition("-F"),
        };

        static void Main(string[] args)
        {
            new JobDownloadBatch(args).Run();
        }

        JobDownloadResponse Result { get; set; }
        DirectoryInfo DownloadDir { get; set; }
        FileInfo ZipFile { get; set; }

        public JobDownloadBatch(string[] args) : base(args)
        {
        }

        protected override BatchOptionDefinition[] BatchOptionDefinitions()
        {
            return OPT_DEF;
        }

        protected override string DefaultOutFileName()
        {
            return "DownloadLog.out";
        }

        public override string WorkDirName()
        {
            return "JobDownload";
        }

        public override void Execute()
        {
            using (BatchEnv.Instance)
            {
                var req = CreateRequest();
                using (var client = new TransServer.TransClient(JobIni.ServerUrl, JobIni.Timeout))
                {
                    client.Login(this.Option["-U"], this.Option["-W"]);

                    // Direct mode returns here, so DownloadToLocal never runs. DownloadDir and
                    // ZipFile then stay null, and ReplaceOneImpl returns null for those keys.
                    if (this.Option.GetFlg("-G", "1", "0"))
                    {
                        // direct download into the save directory
                        var saveDir = this.Option["-D"];
                        if (string.IsNullOrEmpty(saveDir))
                        {
                            saveDir = JobIni.GetRequired("SAVEDIR");
                        }
                        var fileName = this.Option["-F"];
                        this.Result = client.JobDownloadDirect(req, saveDir, fileName);
                        return;
                    }

                    // default version
                    this.Result = client.JobDownload(req);
                    // FILE_IS_DELETED still delivers whatever reached the download directory. Any
                    // other non-success code leaves the local files untouched.
                    if (this.Result.result_code == ResultCode.SUCCEEDED
                        || this.Result.result_code == ResultCode.FILE_IS_DELETED)
                    {
                        DownloadToLocal(this.Result);
                    }
                }
            }
        }

        public override void OutputResult()
        {
            this.Writer.Write(new JobDownloadResultFormat().Format(Result));
        }

        public override void UpdateToLastStatus()
        {
            // Only SUCCEEDED counts as success. FILE_IS_DELETED, and FILE_NOT_FOUND_ON_DOWNDIR set
            // later by CopyChildren, both end as ERROR.
            if (Result.result_code == ResultCode.SUCCEEDED)
            {
                this.Status = BatchStatus.SUCCESS;
            }
            else
            {
                this.Status = BatchStatus.ERROR;
            }
        }

        /// <summary>
        /// Returns null for unknown keys, and for DownloadDir or ZipFileName while the matching
        /// property is unset.
        /// </summary>
        protected override string ReplaceOneImpl(string keyName)
        {
            if (keyName == "ResultCode")
            {
                return this.Result.result_code;
            }
            else if (keyName == "DownloadDir" && this.DownloadDir != null)
            {
                return this.DownloadDir.FullName;
            }
            else if (keyName == "ZipFileName" && this.ZipFile != null)
            {
                return this.ZipFile.Name;
            }
            else
            {
                return null;
            }
        }

        JobDownloadRequest CreateRequest()
        {
            int jobId = this.Option.GetInt("-J");

            bool jobOutputFlg = Option.GetFlg("-B", "1", "0");
            bool logFlg = Option.GetFlg("-L", "1", "0");
            bool compOutputFlg = Option.GetFlg("-C", "1", "0");

            // -B defaults to "1", so this check only fails when -B is given as 0 and -L and -C are
            // left at 0.
            if (!(jobOutputFlg || logFlg || compOutputFlg))
            {
                throw new BatchException("must select as least one file type to download")
                {
                    resultCode = ResultCode.ARGUMENT_ERROR
                };
            }

            var req = new JobDownloadRequest
            {
                job_id = jobId,
                job_output_flg = jobOutputFlg,
                log_flg = logFlg,
                component_output_flg = compOutputFlg
            };

            // download_dir is sent only in default mode. FileUtil.AsRelativePath derives it from
            // the DOWNDIR setting and the locally prepared download directory.
            if (!this.Option.GetFlg("-G", "1", "0"))
            {
                // default mode: set download dir from inifile
                DirectoryInfo localDownloadDir = BatchEnv.Instance.PrepareDownloadDir();
                req.download_dir = FileUtil.AsRelativePath(JobIni.GetRequired("DOWNDIR"), localDownloadDir.FullName);
            }

            return req;
        }

        void DownloadToLocal(JobDownloadResponse res)
        {
            DirectoryInfo srcDir = BatchEnv.Instance.PrepareDownloadDir();

            var dstDirPath = Option["-D"];
            if (string.IsNullOrEmpty(dstDirPath))
            {
                dstDirPath = JobIni.GetRequired("SAVEDIR");
            }

            DirectoryInfo dstDir = null;
            // An existing save directory is reused under IOType.BackupOriginal, and a missing one
            // is created under IOType.NewBuild. Either way dstDir is set before zipping or
            // copying.
            if (Directory.Exists(dstDirPath))
            {
                IO.Do(IOType.BackupOriginal, () =>
                {
                    dstDir = new DirectoryInfo(dstDirPath);
                });
            }
            else
            {
                IO.Do(IOType.NewBuild, () =>
                {
                    dstDir = Directory.CreateDirectory(dstDirPath);
                });
            }
            this.DownloadDir = dstDir;

            bool zipFlg = res.zip_flg.GetValueOrDefault();
            bool zipRequested = Option.GetFlg("-Z", "1", "0");
            bool extractZip = Option.GetFlg("-E", "1", "0");

            // A null zip_flg counts as false. If the server zipped and -E is 0, the download
            // directory is packed under the server's zip_file_name. If the server did not zip and
            // -Z is 1, it is packed under a "yyyyMMdd_HHmmss.zip" timestamp name. Every other case
            // copies, and zip-like files are extracted when -E is 1.
            if (zipFlg && !extractZip)
            {
                ZipDownloadedFiles(srcDir, dstDir, res.zip_file_name);
            }
            else if (zipRequested && !zipFlg)
            {
                ZipDownloadedFiles(srcDir, dstDir,
                    BatchDateUtil.BatchTimeNow.ToString("yyyyMMdd_HHmmss") + ".zip");
            }
            else
            {
                this.CopyChildren(srcDir, dstDir);
            }
        }

        public void CopyChildren(DirectoryInfo srcParentDir, DirectoryInfo dstParentDir, bool isDownloadDir = true)
        {
            if (!dstParentDir.Exists)
            {
                IO.Do(IOType.NewBuild, () => dstParentDir.Create());
            }

            bool extractZip = Option.GetFlg("-E", "1", "0");

            FileInfo[] files = null;
            DirectoryInfo[] dirs = null;
            IO.Do(IOType.Read, () =>
            {
                files = srcParentDir.GetFiles();
                dirs = srcParentDir.GetDirectories();
            });
            // An empty download folder is reported as FILE_NOT_FOUND_ON_DOWNDIR, but a
            // FILE_IS_DELETED code from the server is kept. An empty subfolder is only copied.
            if (isDownloadDir && files.Length == 0 && dirs.Length == 0
                && this.Result.result_code != Common.ResultCode.FILE_IS_DELETED)
            {
                this.Result.result_code = Common.ResultCode.FILE_NOT_FOUND_ON_DOWNDIR;
            }

            foreach (FileInfo file in files)
            {
                // ExtractToDirectory throws if an extracted file already exists in the
                // destination. A plain copy, by contrast, overwrites because CopyTo is passed
                // true.
                if (extractZip && FileUtil.LooksLikeZip(file))
                {
                    IO.Do(IOType.Compress, () => Unzip(file, dstParentDir));
                }
                else
                {
                    IO.Do(IOType.Copy, () => file.CopyTo(Path.Combine(dstParentDir.FullName, file.Name), true));
                }
            }

            foreach (DirectoryInfo dir in dirs)
            {
                // The recursive call passes false, so empty subfolders never change the result
                // code. It also creates the matching destination subfolder first when that folder
                // is absent.
                this.CopyChildren(dir, new DirectoryInfo(Path.Combine(dstParentDir.FullName, dir.Name)), false);
            }
        }

        void Unzip(FileInfo file, DirectoryInfo dstDir)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(file.FullName, dstDir.FullName);
        }

        void ZipDownloadedFiles(DirectoryInfo srcParentDir, DirectoryInfo dstParentDir, string zipFileName)
        {
            // The root is normalized to end in exactly one separator, so the prefix check below
            // cannot accept a sibling folder. For example, with root "C:\save\", the name
            // "..\save2\x.zip" resolves to "C:\save2\x.zip", which fails the check.
            string dstRoot = Path.GetFullPath(dstParentDir.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string zipAbsPath = Path.GetFullPath(Path.Combine(dstRoot, zipFileName));
            if (!zipAbsPath.StartsWith(dstRoot, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new BatchException("zip file name is outside the save directory: " + zipFileName);
            }
            // CreateFromDirectory throws an IOException if the archive path already exists, so an
            // earlier zip with the same name is not replaced.
            IO.Do(IOType.Compress, () => System.IO.Compression.ZipFile.CreateFromDirectory(srcParentDir.FullName, zipAbsPath));
            IO.Do(IOType.BackupOriginal, () => this.ZipFile = new FileInfo(zipAbsPath));
        }
    }

    /// <summary>
    /// Formats the result line written by OutputResult.
    /// </summary>
    class JobDownloadResultFormat : AbstractBatchResultFormat<JobDownloadResponse>
    {
        protected override void FormatImpl(JobDownloadResponse r)
        {
            // A successful result prints the code alone. Any other code is printed followed by a
            // comma.
            if (r.result_code == ResultCode.SUCCEEDED)
            {
                line(r.result_code);
            }
            else
            {
                line("{0},", r.result_code);
            }
        }
    }
}
