/*
 * Gives every batch the same run sequence and result format. Subclasses supply their options,
 * output file name, schemas, work and result writing, and Run calls these in a fixed order between
 * option parsing and the closing result line. Option and Writer are set inside Run, so subclass
 * methods called from Run can use them. Status keeps what the subclass sets in UpdateToLastStatus
 * unless a failure turns it to Abend.
 */
using Elysium.K2.TransServer;
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// Base of the batches. Run parses the options, loads the schemas, then calls Execute,
    /// UpdateToLastStatus and OutputResult. A failed run writes "&lt;code&gt;," instead: 0001 for
    /// a bad option, the resultCode of a BatchException or TransApiException, 0999 otherwise.
    /// The exit code is 0 when the status ends Succeeded, else 1.
    /// Common options: -U user, -W password, -O result file (a folder takes DefaultOutFileName),
    /// -P a line whose placeholders such as [ResultCode] are written after the result.
    /// </summary>
    public abstract class AbstractBatch
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(AbstractBatch));

        /// <summary>
        /// Placed in front of each batch's own definitions, so every batch accepts these options.
        /// </summary>
        private static readonly BatchOptionDefinition[] COMMON_OPT_DEF = {
            new BatchOptionDefinition("-U"),
            new BatchOptionDefinition("-W"),
            new BatchOptionDefinition("-O"),
            new BatchOptionDefinition("-P"),
        };

        /// <summary>
        /// Matches a bracketed name that may contain one level of inner brackets: [ResultCode]
        /// captures ResultCode, and [a[b]c] captures a[b]c.
        /// </summary>
        private static readonly Regex PLACEHOLDER_REGEX = new Regex(@"\[((?:[^\[\]]|\[[^\[\]]*\])+)\]");

        private readonly string[] args;

        protected CommandArgManager Option { get; private set; }

        protected IBatchResultWriter Writer { get; private set; }

        public BatchStatus Status { get; protected set; } = BatchStatus.Initial;

        protected AbstractBatch(string[] args)
        {
            this.args = args;
        }

        protected abstract BatchOptionDefinition[] BatchOptionDefinitions();

        protected abstract string DefaultOutFileName();

        public abstract string WorkDirName();

        public abstract void Execute();

        public abstract void OutputResult();

        public abstract void UpdateToLastStatus();

        protected abstract string ReplaceOneImpl(string keyName);

        protected virtual string[] LenientXmlSchemas()
        {
            return new string[] { };
        }

        public virtual string[] StrictXmlSchemas()
        {
            return new string[] { };
        }

        public static T[] Add<T>(T[] array, T element)
        {
            // A null array counts as empty, and a new array is returned in every case.
            return (array ?? new T[] { }).Concat(new[] { element }).ToArray();
        }

        public void Run()
        {
            Status = BatchStatus.InProgress;
            string code = null;
            try
            {
                BatchEnv.Instance.Name = WorkDirName();
                string logDir = JobIni.Get("LOGDIR");
                if (!string.IsNullOrEmpty(logDir))
                {
                    Directory.CreateDirectory(logDir);
                    // Shared and opened to append only, so batches running at once can each append to it.
                    Logger.Output = new StreamWriter(new FileStream(Path.Combine(logDir, WorkDirName() + ".log"),
                        FileMode.Append, FileSystemRights.AppendData, FileShare.ReadWrite, 4096, FileOptions.None));
                }
                LOG.Dump("args", args);
                try
                {
                    // Common and batch-specific definitions are converted to
                    // CommandArgDefinitions, and an ArgumentException while parsing becomes
                    // ARGUMENT_ERROR.
                    Option = new CommandArgManager(args, COMMON_OPT_DEF.Concat(BatchOptionDefinitions())
                        .Select(d => new CommandArgDefinition(d.Key, d.Required, d.NumberOfValues, d.DefaultValue, d.Multiple)).ToArray());
                    Option.Prepare();
                }
                catch (ArgumentException e)
                {
                    throw new BatchException(e.Message, e) { resultCode = Common.ResultCode.ARGUMENT_ERROR };
                }
                // Created after parsing because -O chooses the target. A failure before this point
                // leaves Writer null, and the finally block falls back to the console.
                Writer = CreateWriter();
                LoadSchemas();
                Execute();
                UpdateToLastStatus();
                OutputResult();
                if (Option.Given("-P"))
                {
                    // A placeholder for which ReplaceOneImpl returns null stays as written.
                    // Example: "[ResultCode] [x]" with only ResultCode known keeps [x].
                    Writer.Write(new[] { PLACEHOLDER_REGEX.Replace(Option["-P"], m => ReplaceOneImpl(m.Groups[1].Value) ?? m.Value) });
                }
            }
            catch (BatchException e)
            {
                // A null resultCode falls back to the uncategorized error code.
                code = e.resultCode ?? Common.ResultCode.UNCATEGORIZED_BATCH_ERROR;
                LOG.Log("batch failed: {0}", code, e);
            }
            catch (TransApiException e)
            {
                code = e.resultCode ?? Common.ResultCode.UNCATEGORIZED_BATCH_ERROR;
                LOG.Log("server call failed: {0}", code, e);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                code = Common.ResultCode.ARGUMENT_ERROR;
                LOG.Log("bad argument", e);
            }
            catch (Exception e)
            {
                code = Common.ResultCode.UNCATEGORIZED_BATCH_ERROR;
                LOG.Log("unexpected error", e);
            }
            finally
            {
                // Any failure, even one after OutputResult, sets Abend and appends the code line,
                // so the code can follow a result already written and the exit code becomes 1.
                if (code != null)
                {
                    Status = BatchStatus.Abend;
                    if (Writer == null)
                    {
                        Writer = new BatchResultWriterConsoleImpl();
                    }
                    Writer.Write(new[] { code + "," });
                }
                Writer?.Dispose();
                Environment.ExitCode = Status == BatchStatus.Succeeded ? 0 : 1;
                LOG.Log("end with status {0}", Status);
                Logger.Output?.Dispose();
                Logger.Output = null;
            }
        }

        private IBatchResultWriter CreateWriter()
        {
            string path = Option["-O"];
            // A missing or empty -O writes to the console. An existing folder gets
            // DefaultOutFileName inside it, and any other value is used as a file path. Example:
            // -O C:\out, an existing folder, with the name result.txt writes C:\out\result.txt.
            if (string.IsNullOrEmpty(path))
            {
                return new BatchResultWriterConsoleImpl();
            }
            return new BatchResultWriterFileImpl(Directory.Exists(path) ? Path.Combine(path, DefaultOutFileName()) : path);
        }

        private void LoadSchemas()
        {
            // Lenient schemas are added before strict ones, each path resolved against the
            // program's base folder, and any failure becomes CANNOT_LOAD_XML_SCHEMA.
            try
            {
                foreach (var name in LenientXmlSchemas())
                {
                    XmlUtil.AddSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), false);
                }
                foreach (var name in StrictXmlSchemas())
                {
                    XmlUtil.AddSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), true);
                }
            }
            catch (Exception e)
            {
                throw new BatchException("cannot load schema", e) { resultCode = Common.ResultCode.CANNOT_LOAD_XML_SCHEMA };
            }
        }
    }
}
