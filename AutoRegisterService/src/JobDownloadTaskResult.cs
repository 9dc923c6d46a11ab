/*
 * Holds the outcome of one job download as a result code plus the downloaded job's id and
 * directory. Every flag is computed from ResultCode alone, so changing ResultCode changes Success,
 * ShouldRetry and the three file checks together.
 */
using System;

namespace Elysium.K2.AutoRegister
{
    public class JobDownloadTaskResult
    {
        public String ResultCode { get; set; }
        public Job DownloadedJob { get; set; }

        public bool Success
        {
            get { return ResultCode == Common.ResultCode.SUCCEEDED; }
        }

        /// <summary>
        /// Only codes 3005 and 3007 are treated as transient and worth retrying; other failures are
        /// final.
        /// </summary>
        public bool ShouldRetry
        {
            get
            {
                return ResultCode == Common.ResultCode.ATS_CONNECT_FAILURE ||
                       ResultCode == Common.ResultCode.ATS_COMMUNICATION_ERROR;
            }
        }

        public bool FileNotDefined
        {
            get { return ResultCode == Common.ResultCode.NO_FILE_TO_DOWNLOAD; }
        }

        public bool FileDeleted
        {
            get { return ResultCode == Common.ResultCode.FILE_IS_DELETED; }
        }

        public bool FileNotFound
        {
            get { return ResultCode == Common.ResultCode.FILE_NOT_FOUND_ON_DOWNDIR; }
        }

        #region Sub classes

        public class Job
        {
            public int Id { get; set; }
            /// <summary>
            /// Filled from the saved DownloadedDirectory when a download result is restored. It can
            /// be null when no directory was recorded.
            /// </summary>
            public String DownloadDir { get; set; }
        }

        #endregion
    }
}
