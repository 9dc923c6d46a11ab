/*
 * Holds one JobState result: the code from the batch's first output line and the jobs it listed.
 * ShouldRetry keeps AutoRegisterMultiplexer polling a job after a connect failure or a
 * communication error.
 */
using System;

namespace Elysium.K2.AutoRegister
{
    public class JobStateTaskResult
    {
        public String ResultCode { get; set; }
        public Job[] Jobs { get; set; }

        public bool Success
        {
            get { return ResultCode == Common.ResultCode.SUCCEEDED; }
        }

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
            public JobStatusCode Status { get; set; }
            public String Filename { get; set; }
            public DateTime CreatedAt { get; set; }
        }

        #endregion
    }
}
