using System;

namespace Elysium.K2.AutoRegister
{
    public class JobDownloadTaskResult
    {
        public String ResultCode { get; set; }
        public Job DownloadedJob { get; set; }

        public bool Success
        {
            get { return ResultCode == "0000"; }
        }

        /// <summary>
        /// Only codes 3005 and 3007 are treated as transient and worth retrying; other failures are
        /// final.
        /// </summary>
        public bool ShouldRetry
        {
            get
            {
                return ResultCode == "3005" ||
                       ResultCode == "3007";
            }
        }

        public bool FileNotDefined
        {
            get { return ResultCode == "4402"; }
        }

        public bool FileDeleted
        {
            get { return ResultCode == "4403"; }
        }

        public bool FileNotFound
        {
            get { return ResultCode == "4410"; }
        }

        #region Sub classes

        public class Job
        {
            public int Id { get; set; }
            public String DownloadDir { get; set; }
        }

        #endregion
    }
}
