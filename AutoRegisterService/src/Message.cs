/*
 * Lists the message keys ARLogger resolves to a text and a level.
 */
namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// ARLogger のメッセージキー。文言とレベルは CommonResource.resx に "レベル:文言" で書く。
    /// </summary>
    public enum Message
    {
        /// <summary>
        /// Members are numbered from zero in declaration order, so inserting one changes the number
        /// of every member after it wherever a Message is stored or compared as a number.
        /// </summary>
        ARStatDeserialize,
        ARStatDeserializeFailed,
        ARStatSerialize,
        ARStatSerializeFailed,
        CommandAbneded,
        CommandBegin,
        CommandExit,
        CommandQueued,
        CommandStat,
        JobStatusFileBegin,
        JobStatusFileFailed,
        JobStatusFileSucceeded,
        RegisterFileBegin,
        RegisterFileFailed,
        RegisterFileSucceeded,
        ServiceConfFailedToRead,
        ServiceConfInvalidInteger,
        ServiceConfInvalidLogLevel,
        ServiceConfMakeDirectoryFailed,
        ServiceConfMissingDirectory,
        ServiceConfNotFound,
        ServiceConfRequired,
        WatchFailedListFile,
        WatchFinished,
        WatchScheduleCancelled,
        WatchScheduleDisabled,
        WatchScheduleError,
        WatchSchedulePassed,
        WatchScheduleTimestampUpdateError,
        WatchScheduled,
        WatchStarted
    }
}
