using System;

namespace Elysium.K2.AutoRegister
{
    public class JobStateTaskResult
    {
        public String ResultCode { get; set; }
        public Job[] Jobs { get; set; }

        public bool Success
        {
            get { return ResultCode == "0000"; }
        }

        public bool ShouldRetry
        {
            get
            {
                return ResultCode == "3005" ||
                       ResultCode == "3007";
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
