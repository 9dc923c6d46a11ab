/*
 * Outcome codes for an auto-register task and for a per-job task. The job codes tell success with
 * or without a download apart from the stage that failed.
 */
using Elysium.K2.Util;

namespace Elysium.K2.AutoRegister
{
    internal enum AutoRegisterTaskResultStatus
    {
        Success,
        PartFailure,
        Failure,
        Cancelled,
        ShouldRetry,
    }

    internal enum AutoRegisterJobTaskResultStatus
    {
        SuccessWithoutDownload,
        SuccessfullyDownloaded,
        FailedToStateJob,
        JobHasNotSucceeded,
        FailedToDownloadJob,
        Cancelled,
        ShouldRetry
    }
}
