/*
 * Asks the transfer server to stop one job, named by the -J option, and turns the reply's result
 * code into a batch status. Execute logs in with the -U and -W options, sends the stop request and
 * stores the reply in Result. OutputResult, UpdateToLastStatus and ReplaceOneImpl all read Result,
 * so they only work after Execute has run.
 */
using Elysium.K2.TransServer;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;
using Elysium.K2.Common;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// 概要：
    /// 転送ジョブの停止処理を行う
    /// 引数：
    /// -J ( 停止対象の転送ジョブID ) 
    /// </summary>
    class JobStopBatch : AbstractBatch
    {
        static void Main(string[] args)
        {
            new JobStopBatch(args).Run ();
        }

        /// <summary>
        /// -J is the only option this batch declares itself.
        /// </summary>
        private static readonly BatchOptionDefinition[] OPT_DEF = new BatchOptionDefinition[]
        {
            new BatchOptionDefinition("-J", true),
        };

        private JobStopResponse Result { get; set; }

        public JobStopBatch (string[] args) : base (args)
        {
        }

        protected override BatchOptionDefinition[] BatchOptionDefinitions ()
        {
            return OPT_DEF;
        }

        protected override string DefaultOutFileName ()
        {
            return "StopLog.out";
        }

        public override string WorkDirName ()
        {
            return "JobStop";
        }

        public override void Execute ()
        {
            using (var transClient = new TransClient (JobIni.ServerUrl, JobIni.Timeout))
            {
                transClient.Login (Option["-U"], Option["-W"]);

                // The -J value is read as an integer job id.
                Result = transClient.JobStop (new JobStopRequest () { 
                    job_id = Option.GetInt("-J")
                });
            }
        }

        public override void OutputResult ()
        {
            Writer.Write (new JobStopResultFormat ().Format (Result));
        }

        public override void UpdateToLastStatus ()
        {
            // A job already not in progress counts as a normal end, so stopping it twice does not
            // fail the batch; any other non-success code is an execution-step error.
            if (Result.result_code == ResultCode.SUCCEEDED || Result.result_code == ResultCode.JOB_NOT_IN_PROGRESS)
                Status = BatchStatus.終了;
            else
                Status = BatchStatus.実行ステップでエラー;
        }

        protected override string ReplaceOneImpl (string keyName)
        {
            switch (keyName)
            {
                // Only the key ResultCode is resolved; any other key gives null.
                case "ResultCode":
                    return Result.result_code;
            }
            return null;
        }
    }
}
