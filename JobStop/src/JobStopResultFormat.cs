/*
 * Writes the stop reply's result code on one line, adding a trailing comma whenever the code is
 * anything other than SUCCEEDED.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer.Response;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// [ResultCode]
    /// </summary>
    class JobStopResultFormat : AbstractBatchResultFormat<JobStopResponse>
    {
        protected override void FormatImpl (JobStopResponse r)
        {
            if (r.result_code == ResultCode.SUCCEEDED)
                line (r.result_code);
            else
                line ("{0}," , r.result_code);
        }
    }
}
