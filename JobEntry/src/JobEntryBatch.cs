/*
 * Submits one job-entry request to a remote transaction server as a command-line batch and reports
 * what the server returns. Execute opens the environment and a TransClient. CreateRequest then
 * starts from an XML file given by -X or from a blank request, overlays the command-line options
 * in FillRequestWithOption, and validates the finished request again before it is sent. Component
 * parameters pass through ParameterMerger and its wrapper classes, while input files take one of
 * three routes: a file server with -V, server-registered file sets with -f, or upload-relative
 * paths checked against the scenario's accepted extensions. The response is kept in Result, which
 * OutputResult, UpdateToLastStatus and ReplaceOneImpl read, so those calls depend on Execute
 * having finished.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using static Elysium.K2.Util.FileUtil;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// Job-entry batch driver. Its per-instance state is the client connection and the server
    /// response, and the overrides below give the inherited batch machinery this job's option
    /// table, file names and schemas.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
    internal class JobEntryBatch : AbstractBatch
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(JobEntryBatch));

        /// <summary>
        /// Option table handed to the base class. Later code reads -p as triples of key, value and
        /// type, and -f as pairs of key and path. -F is read as a list of paths, and the other
        /// entries as single values.
        /// </summary>
        private static readonly BatchOptionDefinition[] OPT_DEF = {
            new BatchOptionDefinition("-X"),
            new BatchOptionDefinition("-L"),
            new BatchOptionDefinition("-J"),
            new BatchOptionDefinition("-S"),
            new BatchOptionDefinition("-p", false, 3, null, true),
            new BatchOptionDefinition("-D"),
            new BatchOptionDefinition("-M"),
            new BatchOptionDefinition("-Y"),
            new BatchOptionDefinition("-V"),
            new BatchOptionDefinition("-R"),
            new BatchOptionDefinition("-F", false, 1, null, true),
            new BatchOptionDefinition("-f", false, 2, null, true),
            new BatchOptionDefinition("-T"),
            new BatchOptionDefinition("-I"),
        };

        /// <summary>
        /// Placeholder keys such as "Jobs[0][unique_alias]" give n = "0" and attr = "unique_alias".
        /// The lazy attr group still runs up to the final "]" because of the $ anchor.
        /// </summary>
        private static readonly Regex JOB_ENTRY_RESULT_PLACEHOLDER_REGEX = new Regex(@"^Jobs\[(?<n>\d+)\]\[(?<attr>.+?)\]$");

        /// <summary>
        /// Remote directory values look like "3:/out/dir": the digits before the first colon give
        /// file_server = "3", and everything after it, including any further colons, gives path =
        /// "/out/dir".
        /// </summary>
        private static readonly Regex REMOTE_DIR_REGEX = new Regex(@"^(?<file_server>\d+)\:(?<path>.+)$");

        /// <summary>
        /// Accepts an optional "top:" marker and an optional drive letter, then a path with no
        /// further colon or any of * | " &lt; &gt; ?. For example, "top:C:\m\a.asm" gives top =
        /// "top:" and path = "C:\m\a.asm". "C:\m\b.prt" has an empty top group.
        /// </summary>
        private static readonly Regex INPUT_FILE_PATH_REGEX = new Regex(@"^(?<top>top\:)?(?<path>(?:[a-zA-Z]\:)?[^\:\*\|\""\<\>\?]+)$");

        /// <summary>
        /// Matches base names to reject: names holding a separator or a character from : * | " &lt;
        /// &gt; ?, device names CON, PRN, AUX, CLOCK$, NUL, or COM/LPT followed by any digits (with
        /// or without an extension), and names starting with a dot. No IgnoreCase option is given,
        /// so the device names match only in upper case.
        /// </summary>
        private static readonly Regex FILE_NAME_INVALID_REGEX = new Regex(@"^((.*[\\\/\:\*\|\""\<\>\?].*)|((CON|PRN|AUX|CLOCK\$|NUL|((COM|LPT)\d*))(\..*)?)|(\..*))$");

        /// <summary>
        /// Backing field for Client. Execute assigns it directly inside its using block, and
        /// everything else reaches it through the property.
        /// </summary>
        private TransClient client;

        /// <summary>
        /// Server response, set only by Execute. It stays null until the JobEntry call returns.
        /// </summary>
        private JobEntryResponse Result;

        /// <summary>
        /// Entry point. It builds the batch from the raw arguments and hands control to the
        /// inherited Run.
        /// </summary>
        private static void Main(string[] args)
        {
            new JobEntryBatch(args).Run();
        }

        /// <summary>
        /// Returns the connection, logging in with the -U and -W option values the first time a
        /// call finds it not logged in. Every server call in this class, except the final JobEntry
        /// call in Execute, goes through here. That call also goes through the property, so login
        /// happens before whichever request comes first.
        /// </summary>
        private TransClient Client
        {
            get
            {
                if (client != null && !client.LoggedIn)
                {
                    client.Login(Option["-U"], Option["-W"]);
                }
                return client;
            }

            set
            {
                client = value;
            }
        }

        public JobEntryBatch(string[] args) : base(args)
        {
        }

        protected override BatchOptionDefinition[] BatchOptionDefinitions()
        {
            return OPT_DEF;
        }

        protected override string DefaultOutFileName()
        {
            return "EntryLog.out";
        }

        public override string WorkDirName()
        {
            return "JobEntry";
        }

        /// <summary>
        /// Schema file names; CreateRequest validates twice, once on the raw -X file and once on
        /// the completed request.
        /// </summary>
        protected override string[] LenientXmlSchemas()
        {
            return new string[] { "JobEntryRequest.xsd" };
        }

        public override string[] StrictXmlSchemas()
        {
            return new string[] { "JobEntryRequest-strict.xsd" };
        }

        /// <summary>
        /// Nesting matters: the client is created and stored before CreateRequest runs, because
        /// building the request may already call MimeTypeInfo and FileSetRegister. Both the client
        /// and BatchEnv.Instance are disposed when the blocks end, even if building or sending the
        /// request throws.
        /// </summary>
        public override void Execute()
        {
            using (BatchEnv.Instance)
            {
                using (client = new TransClient(JobIni.ServerUrl, JobIni.Timeout))
                {
                    job_entry_request request = CreateRequest();
                    // The response is only stored here. Formatting, status and placeholder lookups
                    // happen later in the methods that read Result.
                    Result = Client.JobEntry(request);
                }
            }
        }

        public override void OutputResult()
        {
            // Needs Result from Execute. Formatting is left entirely to JobEntryResultFormat.
            Writer.Write(new JobEntryResultFormat().Format(Result));
        }

        /// <summary>
        /// Only the SUCCEEDED code maps to Completed. Any other code the server returns, including
        /// unknown ones, maps to Error.
        /// </summary>
        public override void UpdateToLastStatus()
        {
            if (Result.result_code == Common.ResultCode.SUCCEEDED)
            {
                Status = BatchStatus.Completed;
            }
            else
            {
                Status = BatchStatus.Error;
            }
        }

        /// <summary>
        /// Resolves one placeholder name against the stored response and returns null for anything
        /// it cannot answer. For example, "ResultCode" returns the code, "Jobs[size]" returns the
        /// job count, and "Jobs[1][id]" returns the second job's id as a string.
        /// </summary>
        protected override string ReplaceOneImpl(string keyName)
        {
            if (keyName == "ResultCode")
            {
                return Result.result_code;
            }

            // When the response has no job array, every key except "ResultCode" resolves to null,
            // including "Jobs[size]".
            JobEntryResponse.Job[] jobs = Result.jobs;
            if (jobs == null)
            {
                return null;
            }

            if (keyName == "Jobs[size]")
            {
                return jobs.Length.ToString();
            }

            Match match = JOB_ENTRY_RESULT_PLACEHOLDER_REGEX.Match(keyName);
            if (!match.Success)
            {
                return null;
            }

            // The n group holds only digits, so it always parses unless it is too long for an int.
            // In that case int.Parse throws OverflowException, which this method does not catch.
            int i = int.Parse(match.Groups["n"].Value);
            string attr = match.Groups["attr"].Value;

            // An index past the end, such as "Jobs[5][id]" with three jobs, yields null instead of
            // throwing.
            if (jobs.Length <= i)
            {
                return null;
            }

            JobEntryResponse.Job job = jobs[i];

            // Only id and unique_alias can be read per job. Any other attribute name yields null.
            switch (attr)
            {
                case "id":
                    return job.id.ToString();
                case "unique_alias":
                    return job.unique_alias;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the request in two passes. The first loads and checks the -X file, or starts from
        /// a blank request. The second checks the result after the options are merged. A missing
        /// file gives FILE_ERROR, a failure in the first check gives INVALID_XML, and a failure in
        /// the second gives INCOMPLETE_REQUEST.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private job_entry_request CreateRequest()
        {
            job_entry_request req = null;


            if (Option.Given("-X"))
            {
                string xmlFilePath = Option["-X"];

                // Checked before parsing so that an absent file reports FILE_ERROR with its path
                // logged, rather than failing inside XmlFile.
                if (!File.Exists(xmlFilePath))
                {
                    LOG.Log("xml not found: {0}", xmlFilePath);
                    throw new BatchException { resultCode = ResultCode.FILE_ERROR };
                }

                XmlFile xmlFile = null;
                IO.Do(IOType.PROC, () => xmlFile = new XmlFile(xmlFilePath));
                try
                {
                    // The flag is false here and true in the second validation below. The -X file
                    // is therefore checked as read, and checked again once the options have filled
                    // it in.
                    xmlFile.ValidateByNamespace(false, "Elysium.K2");
                }
                catch (XmlException e)
                {
                    LOG.Log("validation failed: {0}", new[] { e.Message }, e);
                    throw new BatchException { resultCode = ResultCode.INVALID_XML };
                }

                req = xmlFile.Deserialize<job_entry_request>();
            }
            else
            {
                req = CreateBlankRequest();
            }

            FillRequestWithOption(req);

            // The filled request goes through XML so the options-derived values face the same
            // schema check as file input. The object returned is a fresh deserialization of that
            // XML, not req itself.
            XmlFile xmlForValidation = XmlFile.Serialize(req);
            try
            {
                xmlForValidation.ValidateByNamespace(true, "Elysium.K2");
            }
            catch (XmlException)
            {
                // Unlike the INVALID_XML path above, the validation message is not logged here.
                throw new BatchException { resultCode = ResultCode.INCOMPLETE_REQUEST };
            }

            return xmlForValidation.Deserialize<job_entry_request>();
        }

        /// <summary>
        /// Blank starting point when -X is absent. Empty arrays rather than nulls keep the required
        /// elements present, and the job_option instance gives -D, -M and -Y an object to write
        /// into. file_type is left unspecified, so FillRequestWithOption later chooses its default.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private job_entry_request CreateBlankRequest()
        {
            return new job_entry_request
            { // structureが担保されていないと、simpletype-validationが正しくやれない
                //XML必須要素のみ初期化しておく
                input_files = new job_entry_requestInput_file[] { }
                    ,
                input_file_sets_list = new job_entry_requestInput_file_setsInput_file_set[][] { }
                    ,
                components = new job_entry_requestComponent[] { }
                    ,
                job_option = new job_entry_requestJob_option()
            };
        }

        /// <summary>
        /// Overlays the options onto req in a fixed order. The scenario or job id must be set first
        /// because the file-source helpers send them to MimeTypeInfo. The file type must be settled
        /// before IsAssyRequest is evaluated for the file source. A FormatException from any of
        /// these parses becomes ARGUMENT_ERROR.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private void FillRequestWithOption(job_entry_request req)
        {
            try
            {
                if (Option.Given("-L"))
                {
                    req.job_lot_id = Option.GetInt("-L");
                    req.job_lot_idSpecified = true;
                }

                // input source
                if (Option.Given("-S"))
                {
                    // -S takes precedence: when both -S and -J are given, -J is ignored. When
                    // neither is given, any ids from the XML stay as they were.
                    req.scenario_id = Option.GetInt("-S");
                    req.scenario_idSpecified = true;
                }
                else if (Option.Given("-J"))
                {
                    req.src_job_id = Option.GetInt("-J");
                    req.src_job_idSpecified = true;
                }

                // Seeded with the components from the XML, if any, so -p values can overwrite or
                // extend them by name.
                ParameterMerger pm = new ParameterMerger(req.components);

                foreach (String[] param in Option.GetMultivalueOptions("-p"))
                {
                    string parameterKeyName = param[0];
                    string value = param[1];
                    string valueType = param[2];

                    // The key names a component and a parameter, optionally with a sub-component
                    // between them. For example, "mesh.size" targets parameter size of component
                    // mesh, and "mesh.opt.size" targets it inside sub-component opt. One part, or
                    // four or more, is an ARGUMENT_ERROR.
                    string[] arr = parameterKeyName.Split('.');
                    if (arr.Length == 2)
                    {
                        string ciName = arr[0];
                        string paramName = arr[1];

                        pm.GetComponentInstance(ciName).GetComponentParameter(paramName).SetValue(valueType, value);
                    }
                    else if (arr.Length == 3)
                    {
                        string ciName = arr[0];
                        string sciName = arr[1];
                        string paramName = arr[2];

                        pm.GetComponentInstance(ciName).GetSubComponentInstance(sciName).GetComponentParameter(paramName).SetValue(valueType, value);
                    }
                    else
                    {
                        LOG.Log("parameter should be identifiable: {0}", parameterKeyName);
                        throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                    }
                }

                // Replaces the components wholesale with the merged set. It becomes null when
                // neither the XML nor -p named any component.
                req.components = pm.Merge();

                // Covers an XML request that had no job_option element, so the options below
                // always have an object to write into.
                job_entry_requestJob_option jobOption = req.job_option ?? new job_entry_requestJob_option();

                if (Option.Given("-D"))
                {
                    jobOption.is_nightly = Option.GetFlgValue("-D", "1", "0");
                    jobOption.is_nightlySpecified = true;
                }

                if (Option.Given("-M"))
                {
                    jobOption.description = Option["-M"];
                }

                if (Option.Given("-Y"))
                {
                    // A non-numeric -Y raises FormatException, which the catch at the end of this
                    // method turns into ARGUMENT_ERROR.
                    jobOption.priority = int.Parse(Option["-Y"]);
                    jobOption.prioritySpecified = true;
                }

                req.job_option = jobOption;

                // -T overrides a file type from the XML. The default below applies only when
                // neither source gave one.
                if (Option.Given("-T"))
                {
                    req.file_type = Option.GetFlgValue("-T", "1", "0");
                    req.file_typeSpecified = true;
                }
                else if (!req.file_typeSpecified)
                {
                    // -Tでもxml指定でもなかったらデフォルトのNormalにする
                    req.file_type = 0;
                    req.file_typeSpecified = true;
                }

                // Computed only after file_type is final, because every file-source branch below
                // depends on whether the request is an assembly (file_type 1).
                bool assyRequest = IsAssyRequest(req);

                // file source
                if (Option.Given("-V"))
                {
                    // File source 1: -V names a file server. Its directory comes from -R or
                    // defaults to ".", and the paths come from -F. "top:" markers are honoured
                    // only for assembly requests.
                    req.file_server_id = Option.GetInt("-V");
                    req.file_server_idSpecified = true;
                    req.file_server_dir = Option["-R"] ?? ".";
                    // This replaces any input_files from the XML, even when -F is absent and the
                    // list comes out empty.
                    req.input_files = AsInputFile(Option.GetOptions("-F"), assyRequest).ToArray();
                }
                else if (Option.Given("-f"))
                {
                    // File source 2: -f. Any file server id from the XML is dropped, and the
                    // inputs become server-registered file sets.
                    req.file_server_idSpecified = false;
                    SetFileSetRegisterResult(req, assyRequest);
                }
                else
                {
                    // File source 3, the default. If the XML named neither a file server nor
                    // via_updir, upload mode is forced on. If the XML named a file server and no
                    // via_updir, the request keeps that server and its paths stay as given.
                    if (!req.file_server_idSpecified && !req.via_updirSpecified)
                    {
                        req.file_server_idSpecified = false;
                        req.via_updir = 1;
                        req.via_updirSpecified = true;
                    }

                    // Only whether via_updir is specified is tested, not its value. An XML
                    // via_updir of 0 still leads to the upload path rewrite.
                    if (req.via_updirSpecified)
                    {
                        ReplaceWithUploadedFileInformations(req);
                    }
                }
            }
            catch (FormatException e)
            {
                LOG.Log("fail to parse string", e);
                throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
            }
        }

        /// <summary>
        /// Turns -f pairs into registered file sets. The inputs are first grouped into slots, one
        /// per component instance and input key reported by MimeTypeInfo. Each slot is then
        /// registered with one file set per path, and job j takes the j-th set of every slot.
        /// topAware is the assembly flag: each listed path is then marked top, and sibling files
        /// may join its set.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private void SetFileSetRegisterResult(job_entry_request req, bool topAware)
        {
            // Each id is sent only when it was specified. When neither -S nor -J nor the XML
            // supplied one, both go out as null.
            MimeTypeInfoResponse mimeTypeInfo = Client.MimeTypeInfo(new MimeTypeInfoRequest
            {
                scenario_id = req.scenario_idSpecified ? (int?)req.scenario_id : null,
                job_id = req.src_job_idSpecified ? (int?)req.src_job_id : null,
            });

            // A failed lookup ends the batch with the server's own result code instead of a local
            // one.
            if (mimeTypeInfo.result_code != ResultCode.SUCCEEDED)
            {
                throw new BatchException { resultCode = mimeTypeInfo.result_code };
            }

            var accumulator = new InputFileAccumulator(mimeTypeInfo);

            foreach (String[] param in Option.GetMultivalueOptions("-f"))
            {
                // Each -f must carry exactly a key and a path. Any other count is rejected before
                // parsing.
                if (param.Length != 2)
                {
                    LOG.Log("-f input format must be parameter key and path");
                    throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                }

                string parameterKeyName = param[0];
                string inputFilePath = param[1];

                // Unlike -p, -f keys have exactly two parts, component instance and input key,
                // because inputs have no sub-component level.
                string[] arr = parameterKeyName.Split('.');
                if (arr.Length != 2)
                {
                    LOG.Log("parameter should be identifiable: {0}", parameterKeyName);
                    throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                }

                string ciName = arr[0];
                string key = arr[1];


                Match match = INPUT_FILE_PATH_REGEX.Match(inputFilePath);
                if (!match.Success)
                {
                    LOG.Log("invalid filename: didn't match with filename pattern: {0}", inputFilePath);
                    throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                }

                // A "top:" prefix is accepted by the pattern but discarded here. With -f, whether
                // a file is top depends only on topAware.
                string path = match.Groups["path"].Value;

                // Throws when no slot matches the component and key, or when the path's extension
                // does not fit that slot.
                accumulator.Add(ciName, key, path);
            }

            IList<FileSetRegisterResponse> fileSetRegisterList = new List<FileSetRegisterResponse>();

            // Slot i indexes the parallel server lists: component_instance_name_list,
            // input_key_list, mime_type_list, objective_flg_list and extensions_list.
            for (int i = 0; i < mimeTypeInfo.component_instance_name_list.Length; i++)
            {
                var builder = new FileSetRegisterRequestInputFileListBuilder();

                // Every slot index has a list, possibly empty, because the accumulator creates one
                // per slot up front.
                IList<string> pathlist = accumulator.Data[i];

                for (int j = 0; j < pathlist.Count; j++)
                {
                    string path = pathlist[j];

                    builder.AddFile(FileUploader.Instance.GetUploadedRelPath(path, false), topAware);

                    if (topAware)
                    {
                        string inputFileExt = Path.GetExtension(path);

                        // Siblings are gathered only when the slot is objective and the listed
                        // file is not a zip. The gathered files from the same folder join this
                        // path's file set as non-top entries.
                        if (mimeTypeInfo.objective_flg_list[i] && !FileUtil.LooksLikeZip(inputFileExt))
                        {
                            foreach (var addition in CollectSameMimeTypeFiles(path, mimeTypeInfo.extensions_list[i]))
                            {
                                builder.AddFile(FileUploader.Instance.GetUploadedRelPath(addition, usePreviousDirectory: true), false);
                            }
                        }
                    }

                    // Closes the set for this path. The temporary id is the path's position j
                    // within its slot, and that id lets the job loop below find the set again.
                    builder.Flush(j);
                }

                // One registration request is sent per slot, even when the slot received no paths
                // and its set list is empty.
                file_set_register_request fsrReq = new file_set_register_request
                {
                    mime_type = mimeTypeInfo.mime_type_list[i],
                    input_file_sets = builder.Build()
                };

                FileSetRegisterResponse res = Client.FileSetRegister(fsrReq);

                if (res.result_code != ResultCode.SUCCEEDED)
                {
                    throw new BatchException { resultCode = res.result_code };
                }

                fileSetRegisterList.Add(res);
            }

            var jobFileSetsBuilder = new JobEntryRequestInputFileSetsBuilder();

            // The job count is the smallest slot size. For example, with three paths in slot 0 and
            // two in slot 1, two jobs are built, and slot 0's third registered set is not
            // referenced by any job.
            int jobSize = accumulator.JobSize();
            for (int jobIndex = 0; jobIndex < jobSize; jobIndex++)
            {
                for (int i = 0; i < mimeTypeInfo.component_instance_name_list.Length; i++)
                {
                    // Finds the set registered under temporary id jobIndex. First throws
                    // InvalidOperationException if the response has no such set.
                    FileSetRegisterResponse.FileSet fileSet = fileSetRegisterList[i].file_sets.First(e => e.temporary_file_set_id == jobIndex);

                    jobFileSetsBuilder.Add(
                        mimeTypeInfo.component_instance_name_list[i],
                        mimeTypeInfo.input_key_list[i],
                        fileSet.id,
                        fileSet.embedded_code
                        );
                }

                // Ends one job. Its array holds one entry per slot, in slot order.
                jobFileSetsBuilder.Flush();
            }

            // Replaces any input_file_sets_list from the XML with the one built from -f.
            req.input_file_sets_list = jobFileSetsBuilder.Build();
        }

        /// <summary>
        /// Lists files next to topFilePath, in the same folder only, whose extension matches one of
        /// the given patterns. The top file itself is skipped by a case-sensitive name comparison.
        /// The returned paths are full paths, in the order GetFiles returns them, which is not
        /// guaranteed.
        /// </summary>
        private List<string> CollectSameMimeTypeFiles(string topFilePath, string[] regexList)
        {
            FileInfo topFileInfo = null;
            IO.Do(IOType.INPUT, () => topFileInfo = new FileInfo(topFilePath));
            DirectoryInfo folder = topFileInfo.Directory;

            var patterns = new List<Regex>();
            foreach (var regex in regexList)
            {
                // Each entry is inserted as regex text. The leading "." matches the dot that
                // FileInfo.Extension includes. For example, "prt" becomes "^.prt$", which matches
                // ".prt" and ".PRT". A file with no extension has Extension "" and never matches.
                patterns.Add(new Regex("^." + regex + "$", RegexOptions.IgnoreCase));
            }

            var siblingFiles = new List<string>();

            foreach (var file in folder.GetFiles())
            {
                if (file.Name == topFileInfo.Name)
                {
                    continue;
                }
                var ext = file.Extension;  // include "."
                foreach (var extensionRegex in patterns)
                {
                    if (extensionRegex.IsMatch(ext))
                    {
                        siblingFiles.Add(file.FullName);
                        break;
                    }
                }
            }
            return siblingFiles;
        }

        /// <summary>
        /// Upload-directory route. It asks the server which inputs the scenario or source job
        /// accepts, then enforces that input files are present or absent to match. Given files are
        /// checked against the accepted extensions, expanded for assemblies, and rewritten to
        /// upload-relative paths. When no input is accepted and none is given, req is left
        /// unchanged.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private void ReplaceWithUploadedFileInformations(job_entry_request req)
        {
            MimeTypeInfoResponse mimeTypeInfo = Client.MimeTypeInfo(new MimeTypeInfoRequest
            {
                scenario_id = req.scenario_idSpecified ? (int?)req.scenario_id : null,
                job_id = req.src_job_idSpecified ? (int?)req.src_job_id : null,
            });

            if (mimeTypeInfo.result_code != ResultCode.SUCCEEDED)
            {
                throw new BatchException { resultCode = mimeTypeInfo.result_code };
            }

            if (!mimeTypeInfo.accept_input)
            {
                // Files from -F or from the XML both count as given input.
                if (Option.Given("-F") || CollectionUtil.IsPresent(req.input_files))
                {
                    LOG.Log("scenario doesn't accept input file, but some given");
                    throw new BatchException { resultCode = ResultCode.SCENARIO_AND_MODEL_MISMATCH };
                }
            }
            else
            {
                // 以下acceptInput=trueなケース
                if (!Option.Given("-F") && CollectionUtil.IsBlank(req.input_files))
                {
                    LOG.Log("scenario requried input file, but nothing given");
                    throw new BatchException { resultCode = ResultCode.SCENARIO_AND_MODEL_MISMATCH };
                }

                // Re-evaluated from req, which already holds its final file_type.
                bool assyRequest = IsAssyRequest(req);

                // -F wins over the XML list. The -I option also decides here whether paths must be
                // relative or absolute.
                job_entry_requestInput_file[] inputFiles = GetInputFilesFromOptionOrXml(req);
                // Only the given files are checked here. The siblings added below are picked by
                // the same extension list.
                ValidateExtensions(inputFiles, mimeTypeInfo.extensions);

                if (assyRequest)
                {
                    // An assembly request needs a scenario that marks its input as objective.
                    // Otherwise the combination is rejected as an argument error.
                    if (!mimeTypeInfo.objective_flg)
                    {
                        LOG.Log("scenario requires non-objective file, and given file is actually non-objective, but fileType:Assy is given");
                        throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                    }

                    inputFiles = GatherFilesWithSameMimeType(req, inputFiles, mimeTypeInfo.extensions);
                }

                // Entries are updated in place. When they came from the XML, the same objects that
                // req.input_files already held are modified.
                foreach (job_entry_requestInput_file inputFile in inputFiles)
                {
                    string path = inputFile.input_file_path;
                    inputFile.input_file_path = FileUploader.Instance.GetUploadedRelPath(path, false);
                }

                req.input_files = inputFiles;
            }
        }

        /// <summary>
        /// Checks each input path's extension against the accepted list. An empty or missing list
        /// accepts everything. Zip files are judged by the names of their entries, not by the zip's
        /// own extension. The first mismatch throws FILE_ERROR.
        /// </summary>
        private void ValidateExtensions(job_entry_requestInput_file[] inputFiles, string[] extensions)
        {
            if (CollectionUtil.IsBlank(extensions))
            {
                // accept anything
                return;
            }

            var patterns = new List<Regex>();
            foreach (var ext in extensions)
            {
                // The pattern is case-insensitive and tested against the whole path string. For
                // example, "stp" accepts a path ending in ".stp" or ".STP".
                patterns.Add(new Regex("." + ext + "$", RegexOptions.IgnoreCase));
            }

            foreach (job_entry_requestInput_file inputFile in inputFiles)
            {
                // validate extension
                if (FileUtil.LooksLikeZip(Path.GetExtension(inputFile.input_file_path)))
                {
                    // validate extensions in zip
                    ValidateExtensionsForZipEntries(inputFile.input_file_path, extensions, patterns);
                }
                else
                {
                    bool match = false;
                    foreach (var extensionRegex in patterns)
                    {
                        if (extensionRegex.IsMatch(inputFile.input_file_path))
                        {
                            match = true;
                            break;
                        }
                    }

                    if (!match)
                    {
                        LOG.Log("scenario accepts {0}, but you gave {1}", string.Join("|", extensions), inputFile.input_file_path);
                        throw new BatchException { resultCode = ResultCode.FILE_ERROR };
                    }
                }
            }
        }

        /// <summary>
        /// Opens the archive read-only and checks every file entry's name against the patterns.
        /// Entries whose full name ends in "/" are directory entries and are skipped. An archive
        /// with no file entries passes. Only entry.Name, the part after the last "/", is tested.
        /// </summary>
        private void ValidateExtensionsForZipEntries(string zipFilePath, string[] extensions, List<Regex> extensionPatterns)
        {
            IO.Do(IOType.PROC, () =>
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (!entry.FullName.EndsWith("/"))
                        {
                            var filename = entry.Name;
                            bool match = false;
                            foreach (var extensionRegex in extensionPatterns)
                            {
                                if (extensionRegex.IsMatch(filename))
                                {
                                    match = true;
                                    break;
                                }
                            }
                            if (!match)
                            {
                                LOG.Log("scenario accepts {0}, but you gave {1} in zip file {2}", string.Join("|", extensions), entry.ToString(), zipFilePath);
                                throw new BatchException { resultCode = ResultCode.FILE_ERROR };
                            }
                        }
                    }
                }
            });

        }

        /// <summary>
        /// Returns the -F files when -F is given, otherwise the XML list, otherwise an empty array.
        /// Paths are then normalised. With -I, each path must be relative and is joined under
        /// KEEPDIR and the -I subfolder. Without -I, each path must already be rooted.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private job_entry_requestInput_file[] GetInputFilesFromOptionOrXml(job_entry_request req)
        {
            var inputFiles = Option.Given("-F")
                ? AsInputFile(Option.GetOptions("-F"), IsAssyRequest(req)).ToArray()
                : req.input_files ?? new job_entry_requestInput_file[] { };

            if (Option.Given("-I"))
            {
                //-Iだったら相対パスを強制する（パスは複数あるが、共通上位フォルダを使用）
                foreach (job_entry_requestInput_file input in inputFiles)
                {
                    if (Path.IsPathRooted(input.input_file_path))
                    {
                        LOG.Log("when -I is given, -F and files in xml shouldn't contain path informations");
                        throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                    }
                }

                // KEEPDIR is read from the job INI settings. It must be non-empty and an existing
                // directory before the -I subfolder is even looked for.
                string keepdir = JobIni.Get("KEEPDIR");

                if (string.IsNullOrEmpty(keepdir))
                {
                    LOG.Log("KEEPDIR must be set when using -I option");
                    throw new BatchException { resultCode = ResultCode.JOB_INI_ERROR };
                }

                if (!Directory.Exists(keepdir))
                {
                    LOG.Log("KEEPDIR must exist when using -I option, but not: {0}", keepdir);
                    throw new BatchException { resultCode = ResultCode.JOB_INI_ERROR };
                }

                // Example: KEEPDIR "D:\keep", -I "1234" and input "a\b.prt" give
                // "D:\keep\1234\a\b.prt" in the loop below.
                string folder = Path.Combine(keepdir, Option["-I"]);

                if (!Directory.Exists(folder))
                {
                    LOG.Log("KEEPDIR/subdir_per_command_entry_id did not exist on {0}", folder);
                    throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                }

                foreach (job_entry_requestInput_file input in inputFiles)
                {
                    // Paths are rewritten in place on the same entry objects, so XML entries in
                    // req change too.
                    input.input_file_path = Path.Combine(folder, input.input_file_path);
                }
            }
            else
            {
                //-I指定ないケースは絶対パスを強制する
                foreach (job_entry_requestInput_file input in inputFiles)
                {
                    if (!Path.IsPathRooted(input.input_file_path))
                    {
                        LOG.Log("when -I is not given, -F and files in xml should contain path informations");
                        throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                    }
                }
            }

            return inputFiles;
        }

        /// <summary>
        /// A file_type of 1 counts only when it is marked as specified. An unspecified field is
        /// never treated as an assembly.
        /// </summary>
        private bool IsAssyRequest(job_entry_request req)
        {
            return req.file_typeSpecified && (req.file_type == 1);
        }

        /// <summary>
        /// Expands a single top file into the assembly set. The top file comes first with top_assy
        /// 1, followed by every sibling in its folder whose extension matches. More than one input
        /// file is rejected. A zip is returned unchanged with top_assy cleared. An empty extension
        /// list returns the input as is, with top_assy left however it was parsed.
        /// </summary>
        private job_entry_requestInput_file[] GatherFilesWithSameMimeType(job_entry_request req, job_entry_requestInput_file[] inputFiles, string[] extensions)
        {
            if (inputFiles.Length != 1)
            {
                LOG.Log("multiple input files are given when trying to converting objective files as assy. top file must be unique.");
                throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
            }

            var topFile = inputFiles[0];

            FileInfo topFileInfo = null;

            IO.Do(IOType.INPUT, () => topFileInfo = new FileInfo(topFile.input_file_path));

            if (FileUtil.LooksLikeZip(topFileInfo)) {
                // zip の場合は compositional_flg が N でよく、 K2 側に不要なファイル送信を防ぐため top_assy=1 は使わない
                topFile.top_assy = 0;
                topFile.top_assySpecified = false;
                return inputFiles;
            }

            DirectoryInfo folder = topFileInfo.Directory;

            if (CollectionUtil.IsBlank(extensions))
            {
                // accept anything
                return inputFiles;
            }

            var patterns = new List<Regex>();
            foreach (var regex in extensions)
            {
                patterns.Add(new Regex("^." + regex + "$", RegexOptions.IgnoreCase));
            }

            var newInputFiles = new List<job_entry_requestInput_file>();

            // Example: top "C:\m\a.asm", extensions ["asm","prt"], and a folder holding a.asm,
            // b.prt and c.txt. The result is [a.asm as top, b.prt].
            foreach (var file in folder.GetFiles())
            {
                if (file.Name == topFileInfo.Name)
                {
                    continue;
                }
                var ext = file.Extension;  // include "."
                foreach (var extensionRegex in patterns)
                {
                    if (extensionRegex.IsMatch(ext))
                    {
                        newInputFiles.Add(new job_entry_requestInput_file { input_file_path = file.FullName });
                        break;
                    }
                }
            }

            topFile.top_assy = 1;
            topFile.top_assySpecified = true;
            // Inserting at index 0 keeps the top file first, whatever order GetFiles returned the
            // siblings in.
            newInputFiles.Insert(0, topFile);

            return newInputFiles.ToArray();
        }

        /// <summary>
        /// Turns raw option paths into request entries. A null or empty array gives an empty list.
        /// A "top:" prefix marks top_assy 1 only when topAware is set, and a second marked file is
        /// an ARGUMENT_ERROR. Without topAware the prefix is dropped silently. Example with
        /// topAware: "top:C:\m\a.asm" and "C:\m\b.prt" give entries with top_assy 1 and
        /// unspecified.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private List<job_entry_requestInput_file> AsInputFile(string[] filePaths, bool topAware = false)
        {
            var list = new List<job_entry_requestInput_file>();

            if (filePaths != null && filePaths.Length != 0)
            {
                bool topAccepted = false;

                foreach (string inputFilePath in filePaths)
                {
                    job_entry_requestInput_file inputFile = new job_entry_requestInput_file { top_assySpecified = false };

                    Match match = INPUT_FILE_PATH_REGEX.Match(inputFilePath);
                    if (!match.Success)
                    {
                        LOG.Log("invalid filename: didn't match with filename pattern: {0}", inputFilePath);
                        throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                    }

                    string top = match.Groups["top"].Value;
                    string path = match.Groups["path"].Value;

                    if (!string.IsNullOrEmpty(top) & topAware)
                    {
                        if (topAccepted)
                        {
                            LOG.Log("only one top file can be specified");
                            throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
                        }

                        topAccepted = true;

                        inputFile.top_assy = 1;
                        inputFile.top_assySpecified = true;
                    }

                    // Only the base name, the part after the last separator, is checked against
                    // the invalid-name pattern. Folder names in the path are not checked.
                    var baseName = Path.GetFileName(path);

                    if (FILE_NAME_INVALID_REGEX.IsMatch(baseName))
                    {
                        LOG.Log("invalid filename: contains invalid model name, or invalid file name {0}", path);
                        throw new BatchException { resultCode = ResultCode.FILE_ERROR };
                    }

                    inputFile.input_file_path = path;
                    list.Add(inputFile);
                }
            }

            return list;
        }

        /// <summary>
        /// Sorts -f paths into slots. Data maps each slot index, from 0 up to one less than the
        /// number of component instances the server reported, to its paths in the order added.
        /// Every slot starts with an empty list.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class InputFileAccumulator
        {
            private readonly MimeTypeInfoResponse mimeTypeInfo;

            public Dictionary<int, List<string>> Data { get; set; }

            public InputFileAccumulator(MimeTypeInfoResponse mimeTypeInfo)
            {
                this.mimeTypeInfo = mimeTypeInfo;

                Data = new Dictionary<int, List<string>>();

                for (int i = 0; i < mimeTypeInfo.component_instance_name_list.Length; i++)
                {
                    Data.Add(i, new List<string>());
                }
            }

            public void Add(string componentInstanceName, string inputKey, string path)
            {
                // FindIndex throws rather than returning a sentinel, so Data[index] always exists
                // here.
                int index = FindIndex(componentInstanceName, inputKey, path);

                Data[index].Add(path);
            }

            public int JobSize()
            {
                // A slot that received no paths makes this 0, so no jobs are built. With no slots
                // at all, Min throws InvalidOperationException on the empty sequence.
                return Data.Values.Select(e => e.Count).Min();
            }

            /// <summary>
            /// Only the first slot whose component and key match is considered. A zip path is
            /// accepted there without an extension check. Any other path must end in one of that
            /// slot's extensions, or SCENARIO_AND_MODEL_MISMATCH is thrown. No matching slot gives
            /// ARGUMENT_ERROR.
            /// </summary>
            private int FindIndex(string componentInstanceName, string inputKey, string path)
            {
                for (int i = 0; i < mimeTypeInfo.component_instance_name_list.Length; i++)
                {
                    if (mimeTypeInfo.component_instance_name_list[i] == componentInstanceName
                        && mimeTypeInfo.input_key_list[i] == inputKey
                        )
                    {
                        if (FileUtil.LooksLikeZip(Path.GetExtension(path)))
                        {
                            return i;
                        }

                        foreach (string extension in mimeTypeInfo.extensions_list[i])
                        {
                            // Case is ignored, as in the checks of the other input paths; the match
                            // is not anchored at the start.
                            Regex regex = new Regex(@"\." + extension + "$", RegexOptions.IgnoreCase);
                            if (regex.IsMatch(path))
                            {
                                return i;
                            }
                        }

                        LOG.Log("not matching file: {0}", path);
                        throw new BatchException { resultCode = ResultCode.SCENARIO_AND_MODEL_MISMATCH };
                    }
                }

                LOG.Log("not matching key for this scenario: {0}.{1}", componentInstanceName, inputKey);
                throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
            }
        }

        /// <summary>
        /// Accumulates the file sets for one slot's registration request. AddFile appends to the
        /// open set, and Flush closes it under a temporary id. Files added after the last Flush are
        /// left out of Build.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class FileSetRegisterRequestInputFileListBuilder
        {
            private readonly List<file_set_register_requestInput_file_set> inputList;
            private List<file_set_register_requestInput_file_setInput_file> currentFileList;

            public FileSetRegisterRequestInputFileListBuilder()
            {
                inputList = new List<file_set_register_requestInput_file_set>();
                currentFileList = new List<file_set_register_requestInput_file_setInput_file>();
            }

            public void AddFile(string input_file_path, bool top_assy)
            {
                // top_assy is always sent explicitly, as 1 or 0, with its specified flag set.
                currentFileList.Add(new file_set_register_requestInput_file_setInput_file
                {
                    input_file_path = input_file_path,
                    top_assy = top_assy ? 1 : 0,
                    top_assySpecified = true,
                });
            }

            public void Flush(int temporaryFileSetId)
            {
                // Every set is registered as coming from the upload directory (via_updir 1).
                inputList.Add(new file_set_register_requestInput_file_set
                {
                    temporary_file_set_id = temporaryFileSetId,
                    via_updir = 1,
                    via_updirSpecified = true,
                    input_files = currentFileList.ToArray(),
                });

                currentFileList = new List<file_set_register_requestInput_file_setInput_file>();
            }

            public file_set_register_requestInput_file_set[] Build()
            {
                return inputList.ToArray();
            }
        }

        /// <summary>
        /// Collects the per-job file-set references for the job-entry request. Add appends one
        /// reference to the current job, and Flush closes that job as one inner array. Build
        /// returns one array per flushed job.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class JobEntryRequestInputFileSetsBuilder
        {
            private readonly List<job_entry_requestInput_file_setsInput_file_set[]> inputListList;
            private List<job_entry_requestInput_file_setsInput_file_set> currentList;

            public JobEntryRequestInputFileSetsBuilder()
            {
                inputListList = new List<job_entry_requestInput_file_setsInput_file_set[]>();
                currentList = new List<job_entry_requestInput_file_setsInput_file_set>();
            }

            public void Add(string ciName, string key, int fileSetId, string embeddedCode)
            {
                currentList.Add(new job_entry_requestInput_file_setsInput_file_set
                {
                    component_instance_name = ciName,
                    input_key = key,
                    file_set_id = fileSetId,
                    embedded_code = embeddedCode,
                });
            }

            public void Flush()
            {
                inputListList.Add(currentList.ToArray());

                currentList = new List<job_entry_requestInput_file_setsInput_file_set>();
            }

            public job_entry_requestInput_file_setsInput_file_set[][] Build()
            {
                return inputListList.ToArray();
            }
        }

        /// <summary>
        /// Merges -p values into the XML components by name. The constructor indexes the XML
        /// components, and lookups create missing components with empty parameter lists. Merge
        /// writes every wrapper back and returns the components in the dictionary's enumeration
        /// order. Duplicate component names in the XML make Dictionary.Add throw ArgumentException.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class ParameterMerger
        {
            private readonly Dictionary<string, ComponentInstanceWrapper> ciDic = new Dictionary<string, ComponentInstanceWrapper>();

            public ParameterMerger(job_entry_requestComponent[] initialComponentInstances)
            {
                foreach (job_entry_requestComponent ci in initialComponentInstances ?? new job_entry_requestComponent[] { })
                {
                    ciDic.Add(ci.name, new ComponentInstanceWrapper(ci));
                }
            }

            public ComponentInstanceWrapper GetComponentInstance(string componentInstanceName)
            {
                if (ciDic.ContainsKey(componentInstanceName))
                {
                    return ciDic[componentInstanceName];
                }

                var ciw = new ComponentInstanceWrapper(new job_entry_requestComponent
                {
                    name = componentInstanceName,
                    parameters = new component_parametersParameter[] { },
                });

                ciDic.Add(componentInstanceName, ciw);

                return ciw;
            }

            public job_entry_requestComponent[] Merge()
            {
                var list = new List<job_entry_requestComponent>();

                foreach (ComponentInstanceWrapper ciw in ciDic.Values)
                {
                    list.Add(ciw.Merge());
                }

                // Null instead of an empty array when no component exists at all, so the request
                // then carries no components.
                return list.Count == 0 ? null : list.ToArray();
            }
        }

        /// <summary>
        /// Wraps either a component or a sub-component; each constructor sets only one of Component
        /// and SubComponent. Parameters and sub-components from the XML are indexed by name and
        /// marked as defaults. Merge must be used for a component and MergeSubComponent for a
        /// sub-component, because each writes back into its own wrapped object.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class ComponentInstanceWrapper
        {
            public job_entry_requestComponent Component { get; set; }

            public job_entry_requestComponentSub_component SubComponent { get; set; }

            private readonly Dictionary<string, ComponentParameterWrapper> cpDic = new Dictionary<string, ComponentParameterWrapper>();

            private readonly Dictionary<string, ComponentInstanceWrapper> sciDic = new Dictionary<string, ComponentInstanceWrapper>();

            public ComponentInstanceWrapper(job_entry_requestComponent ci)
            {
                this.Component = ci;
                if (ci.parameters != null)
                {
                    foreach (var param in ci.parameters)
                    {
                        cpDic.Add(param.key_name, new ComponentParameterWrapper(param, true));
                    }
                }
                if (ci.sub_components != null)
                {
                    foreach (var sci in ci.sub_components)
                    {
                        sciDic.Add(sci.name, new ComponentInstanceWrapper(sci));
                    }
                }
            }

            public ComponentInstanceWrapper(job_entry_requestComponentSub_component sci)
            {
                this.SubComponent = sci;
                foreach (var param in sci.parameters)
                {
                    cpDic.Add(param.key_name, new ComponentParameterWrapper(param, true));
                }
            }

            /// <summary>
            /// A parameter created here is not a default and starts with an empty multiple_values
            /// array. The first value set on it therefore lands in value.
            /// </summary>
            public ComponentParameterWrapper GetComponentParameter(string parameterKeyName)
            {
                if (cpDic.ContainsKey(parameterKeyName))
                {
                    return cpDic[parameterKeyName];
                }

                var cpw = new ComponentParameterWrapper(new component_parametersParameter
                {
                    key_name = parameterKeyName,
                    multiple_values = new string[] { },
                });

                cpDic.Add(parameterKeyName, cpw);

                return cpw;
            }

            public ComponentInstanceWrapper GetSubComponentInstance(string subComponentInstanceName)
            {
                if (sciDic.ContainsKey(subComponentInstanceName))
                {
                    return sciDic[subComponentInstanceName];
                }

                var sciw = new ComponentInstanceWrapper(new job_entry_requestComponentSub_component
                {
                    name = subComponentInstanceName,
                    parameters = new component_parametersParameter[] { },
                });

                sciDic.Add(subComponentInstanceName, sciw);

                return sciw;
            }

            /// <summary>
            /// Rebuilds the parameter and sub-component arrays from the dictionaries, so
            /// sub_components becomes an empty array, not null, when there are none. The wrapped
            /// object itself is modified and returned.
            /// </summary>
            public job_entry_requestComponent Merge()
            {
                var list = new List<component_parametersParameter>();

                foreach (ComponentParameterWrapper cpw in cpDic.Values)
                {
                    list.Add(cpw.Merge());
                }

                Component.parameters = list.ToArray();

                var subComponentList = new List<job_entry_requestComponentSub_component>();

                foreach (ComponentInstanceWrapper sciw in sciDic.Values)
                {
                    subComponentList.Add(sciw.MergeSubComponent());
                }

                Component.sub_components = subComponentList.ToArray();

                return Component;
            }

            public job_entry_requestComponentSub_component MergeSubComponent()
            {
                var list = new List<component_parametersParameter>();

                foreach (ComponentParameterWrapper cpw in cpDic.Values)
                {
                    list.Add(cpw.Merge());
                }

                SubComponent.parameters = list.ToArray();

                return SubComponent;
            }
        }

        /// <summary>
        /// Wraps one parameter and records whether it still holds its XML default (isDefault). The
        /// -p setters clear that mark on their first accumulating write, and Merge maps file-typed
        /// defaults to uploaded paths.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
        private class ComponentParameterWrapper
        {
            private bool isDefault;

            private readonly bool merged;

            /// <summary>
            /// The wrapped parameter object. Setters and Merge change it in place, so the changes
            /// show up in the request's component arrays.
            /// </summary>
            private component_parametersParameter cp { get; set; }

            public ComponentParameterWrapper(component_parametersParameter cp, bool isDefault = false)
            {
                this.cp = cp;
                this.isDefault = isDefault;
            }

            public void PrepareMerge()
            {
                // Only XML defaults that were never overwritten and are typed file are
                // mapped to uploaded paths here. Values set with -p "file" are mapped in SetValue.
                if (isDefault && cp.value_typeSpecified && (cp.value_type == component_parameter_value_type.file))
                {
                    if (cp.value != null)
                    {
                        // When both value and multiple_values are present, only value is mapped.
                        cp.value = FileUploader.Instance.GetUploadedRelPath(cp.value, false);
                    }
                    else if (cp.multiple_values != null)
                    {
                        var list = new List<string>();
                        foreach (var e in cp.multiple_values)
                        {
                            list.Add(FileUploader.Instance.GetUploadedRelPath(e, false));
                        }
                        cp.multiple_values = list.ToArray();
                    }
                }
            }

            /// <summary>
            /// Runs PrepareMerge while merged is false, then returns the wrapped object itself
            /// rather than a copy.
            /// </summary>
            public component_parametersParameter Merge()
            {
                if (!merged)
                {
                    PrepareMerge();
                }

                return cp;
            }

            /// <summary>
            /// Applies one -p value by its type string. "file" maps the path to its uploaded
            /// location first. The remote types take "&lt;file_server&gt;:&lt;path&gt;"; for
            /// example, "2:/exports" sets file_server_id 2 and directory_path "/exports". user,
            /// number and text accumulate as plain values. Any other type overwrites value without
            /// accumulating and keeps the default mark.
            /// </summary>
            public void SetValue(string valueType, string value)
            {
                switch (valueType)
                {
                    case "file":
                        SetValueSingleOrMultiple(FileUploader.Instance.GetUploadedRelPath(value, false));
                        break;
                    case "ftp_out":
                    case "cifs_out":
                    case "ftp_param":
                    case "cifs_param":
                        Match match = REMOTE_DIR_REGEX.Match(value);
                        if (!match.Success)
                        {
                            throw new BatchException(string.Format("value {0} is not remote directory format: <file_server>:<path>", value))
                            {
                                resultCode = ResultCode.ARGUMENT_ERROR
                            };
                        }
                        // The digits always parse unless they overflow an int. In that case
                        // int.Parse throws OverflowException, which the FormatException handler in
                        // FillRequestWithOption does not catch.
                        cp.file_server_id = int.Parse(match.Groups["file_server"].Value);
                        cp.file_server_idSpecified = true;
                        cp.directory_path = match.Groups["path"].Value;
                        break;
                    case "user":
                    case "number":
                    case "text":
                        SetValueSingleOrMultiple(value);
                        break;
                    case "password":
                        cp.value = value;
                        // The plain-text value is stored with its type marked password; no
                        // encryption happens in this code.
                        cp.value_type = component_parameter_value_type.password;
                        cp.value_typeSpecified = true;
                        break;
                    default:
                        cp.value = value;
                        break;
                }
            }

            /// <summary>
            /// Takes the value after SetValue has chosen its form. Repeated calls for the same key
            /// build up a list instead of overwriting.
            /// </summary>
            [SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "K2サーバのinterfaceに準拠しているため、命名に一貫性がない")]
            private void SetValueSingleOrMultiple(string value)
            {
                // The first value replaces an XML default, single or multiple. After that, each
                // repeated -p for the same key accumulates: one value, then two in multiple_values,
                // then appended to the array.
                if (isDefault)
                {
                    isDefault = false;
                    cp.value = value;
                    cp.multiple_values = null;
                    return;
                }

                var multipleValues = cp.multiple_values;
                // multiple_values is null for a parameter read from the XML that carries only
                // value.
                if (multipleValues != null && multipleValues.Length != 0)
                {
                    cp.multiple_values = this.Add(multipleValues, value);
                    return;
                }

                // Trace for a parameter created by GetComponentParameter with values a, b and c.
                // a: multiple_values is empty and value is null, so value becomes "a". b: the
                // empty array is skipped and value is "a", so value becomes null and
                // multiple_values becomes ["a","b"]. c: appended to give ["a","b","c"].
                var oldValue = cp.value;
                if (oldValue != null)
                {
                    cp.value = null;
                    cp.multiple_values = new string[] { oldValue, value };
                    return;
                }

                cp.value = value;
            }

            /// <summary>
            /// Returns a new array one element longer. The array passed in is not modified.
            /// </summary>
            private T[] Add<T>(T[] array, T element)
            {
                var list = array.ToList();
                list.Add(element);
                return list.ToArray();
            }
        }
    }
}
