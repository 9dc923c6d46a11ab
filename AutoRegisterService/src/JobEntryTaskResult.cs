/*
 * Carries the outcome of a job entry call: a result code and the entered jobs. The status copies
 * Jobs only when Success is true, so a failed result leaves no jobs.
 */
using System;

namespace Elysium.K2.AutoRegister
{
    public class JobEntryTaskResult
    {
        public String ResultCode { get; set; }
        public Job[] Jobs { get; set; }

        public bool Success
        {
            get { return ResultCode == Common.ResultCode.SUCCEEDED; }
        }

        /// <summary>
        /// Same retryable codes as the download result: only 3005 and 3007.
        /// </summary>
        public bool ShouldRetry
        {
            get
            {
                return ResultCode == Common.ResultCode.ATS_CONNECT_FAILURE ||
                       ResultCode == Common.ResultCode.ATS_COMMUNICATION_ERROR;
            }
        }

        #region Sub classes

        public class Job
        {
            public int Id { get; set; }
            /// <summary>
            /// Saved with each job in the status, and copied back when the entry result is
            /// restored.
            /// </summary>
            public String UniqueAlias { get; set; }
        }

        #endregion
    }
}
