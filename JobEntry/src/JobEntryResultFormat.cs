/*
 * Writes a job-entry response as text lines: on success, a "code,count" header followed by one
 * tab-separated id and alias line per job; on failure, only the result code and a comma.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer.Response;

namespace Elysium.K2.Batch
{
    class JobEntryResultFormat : AbstractBatchResultFormat<JobEntryResponse>
    {
        private static readonly string TAB = "\t";

        protected override void FormatImpl(JobEntryResponse r)
        {
            if (r.result_code == ResultCode.SUCCEEDED) {
                line("{0},{1}", r.result_code, r.jobs.Length);
                foreach (var job in r.jobs) {
                    line(string.Join(TAB, job.id.ToString(), job.unique_alias));
                }
            } else {
                // The trailing comma gives the failure line the same two-field shape as the
                // success header, with the count field left empty.
                line("{0},", r.result_code);
            }
        }
    }
}
