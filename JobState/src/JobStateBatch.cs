/*
 * Reports the state of jobs held by a transaction server: a batch command logs in, requests the
 * state of one job when -J is given (or with no job id otherwise) and keeps the response in
 * Result. Execute must run before OutputResult, UpdateToLastStatus and ReplaceOneImpl, since each
 * reads Result and only Execute sets it. The formatter writes a header line plus one tab-separated
 * line per job. ReplaceOneImpl resolves placeholder keys against the same response, reusing the
 * formatter's date and status conversions so both outputs agree.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Elysium.K2.Common;
using Elysium.K2.TransServer;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;

namespace Elysium.K2.Batch
{
    class JobStateBatch : AbstractBatch
    {
        static void Main(string[] args)
        {
            new JobStateBatch(args).Run();
        }

        static readonly BatchOptionDefinition[] OPT_DEF = {
            new BatchOptionDefinition("-J", false),
            new BatchOptionDefinition("-Z", false),
        };

        JobStateResponse Result { get; set; }

        public JobStateBatch(string[] args) : base(args) { }

        protected override BatchOptionDefinition[] BatchOptionDefinitions()
        {
            return OPT_DEF;
        }

        protected override string DefaultOutFileName()
        {
            return "StateLog.out";
        }

        public override string WorkDirName()
        {
            return "JobState";
        }

        public override void Execute()
        {
            using (TransClient client = new TransClient(JobIni.ServerUrl, JobIni.Timeout))
            {
                client.Login(this.Option["-U"], this.Option["-W"]);
                // Stays null when -J is absent, so the request is sent without a job id.
                int? job_id = null;
                if (Option.Given("-J"))
                {
                    job_id = Option.GetInt("-J");
                }
                Result = client.JobState(new JobStateRequest {
                    job_id = job_id
                });
            }
        }

        public override void OutputResult()
        {
            Writer.Write(new JobStateResultFormat().Format(Result));
        }

        public override void UpdateToLastStatus()
        {
            // EXCEED_JOB_LIMIT counts as a normal end just like SUCCEEDED, matching the branch the
            // formatter treats as a full job listing.
            if (Result.result_code == ResultCode.SUCCEEDED || Result.result_code == ResultCode.EXCEED_JOB_LIMIT)
            {
                Status = BatchStatus.RC_NORMAL;
            }
            else
            {
                Status = BatchStatus.RC_ABORT;
            }
        }

        /// <summary>
        /// Matches keys such as "Jobs[2][status]": n is a decimal index and attr is the text in the
        /// second brackets; the anchors require the whole key to match.
        /// </summary>
        static readonly Regex JOB_STATE_RESULT_PLACEHOLDER_REGEX = new Regex(@"^Jobs\[(?<n>\d+)\]\[(?<attr>.+?)\]$");

        protected override string ReplaceOneImpl(string keyName)
        {
            // Checked before jobs so the result code resolves even when the response carries no
            // job array.
            if (keyName == "ResultCode")
            {
                return Result.result_code;
            }

            JobStateResponse.Job[] jobs = Result.jobs;
            if (jobs == null)
            {
                return null;
            }

            if (keyName == "Jobs[size]")
            {
                return jobs.Length.ToString();
            }

            Match match =  JOB_STATE_RESULT_PLACEHOLDER_REGEX.Match(keyName);
            if (!match.Success)
            {
                return null;
            }

            int n = int.Parse(match.Groups["n"].Value);
            string attrName =  match.Groups["attr"].Value;
            // An index at or past the end yields null, e.g. with 3 jobs "Jobs[3][id]" gives null.
            if (jobs.Length <= n) { return null; }

            JobStateResponse.Job job = jobs[n];
            // "filename" reads input_filename; any attribute other than these four falls through
            // to null.
            switch (attrName)
            {
                case "id":
                    return job.id.ToString();
                case "created_at":
                    return JobStateResultFormat.ConvertCreatedAt(job.created_at);
                case "filename":
                    return job.input_filename;
                case "status":
                    return JobStateResultFormat.ConvertStatus(job);
            }

            return null;
        }
    }

    class JobStateResultFormat : AbstractBatchResultFormat<JobStateResponse>
    {
        private static readonly string API_DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ssZ";
        private static readonly string BATCH_DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        static readonly Dictionary<int, string> ATS_TO_PDC = new Dictionary<int, string>() {
            {1, "0000"},
            {2, "0002"},
            {3, "0004"},
            {4, "0003"},
            {5, "0006"},
            {6, "0001"}
        };

        protected override void FormatImpl(JobStateResponse r)
        {
            if (r.result_code == ResultCode.SUCCEEDED || r.result_code == ResultCode.EXCEED_JOB_LIMIT)
            {
                // Header is the result code, a comma and the job count; two jobs give three lines
                // in all.
                line("{0},{1}", r.result_code, r.jobs.Length);

                foreach (var j in r.jobs)
                {
                    line(string.Join(JOB_TOKEN_SEPARATOR, j.id.ToString(), ConvertCreatedAt(j.created_at), j.input_filename, ConvertStatus(j)));
                }
            }
            else
            {
                // Failure writes only the code with a trailing comma, leaving the count field
                // empty.
                line("{0},", r.result_code);
            }
        }

        static readonly string JOB_TOKEN_SEPARATOR = "\t";


        /// <summary>
        /// Parses the API timestamp, converts it with ToBatchTime and reformats it without the zone
        /// suffix.
        /// </summary>
        public static string ConvertCreatedAt(String utcDateTimeStr)
        {
            return BatchDateUtil
                .ToBatchTime(BatchDateUtil.ParseExactAs(utcDateTimeStr, API_DATETIME_FORMAT))
                .ToString(BATCH_DATETIME_FORMAT);
        }

        /// <summary>
        /// licence_busy overrides the job's own status by using key 6; otherwise status is the key,
        /// and a status outside 1 to 6 makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static string ConvertStatus(JobStateResponse.Job job)
        {
            return ATS_TO_PDC
                [job.licence_busy ? 6 : job.status];
        }
    }

}
