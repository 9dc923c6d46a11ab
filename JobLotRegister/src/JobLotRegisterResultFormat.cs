/*
 * Writes a registration response as one comma-separated line: the result code and job lot id on
 * success, otherwise the result code followed by an empty field.
 */
using Elysium.K2.TransServer.Response;

namespace Elysium.K2.Batch
{
    class JobLotRegisterResultFormat : AbstractBatchResultFormat<JobLotRegistResponse>
    {
        protected override void FormatImpl(JobLotRegistResponse r)
        {
            if (r.result_code == Elysium.K2.Common.ResultCode.SUCCEEDED)
            {
                line("{0},{1}", r.result_code, r.job_lot.id);
            }
            else
            {
                line("{0},", r.result_code);
            }
        }
    }
}
