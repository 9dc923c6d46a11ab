/*
 * Names the kind of file operation passed to IO.Do, which looks it up to choose the result code
 * thrown once a failure is given up on, so each value needs an entry there.
 */
namespace Elysium.K2.Batch
{
    public enum IOType
    {
        InfoLocal,
        InfoRemote,
        ListLocal,
        ListRemote,
        MkdirLocal,
        MkdirRemote,
        ReadLocal,
        ReadRemote,
        WriteLocal,
        WriteRemote,
        CopyRemoteToLocal,
        CopyLocalToRemote,
        MoveRemoteToLocal,
        MoveLocalToRemote,
        ReadRemoteWriteLocal,
        ReadLocalWriteRemote,
        DeleteLocal,
        DeleteRemote,
        // 各バッチが使う名前
        BackupOriginal = InfoLocal,
        NewBuild = MkdirLocal,
        /// <summary>
        /// Aliases share their target's value, so a failure given up on under Read reports
        /// REMOTE_FILE_ERROR, exactly as ListRemote does.
        /// </summary>
        Read = ListRemote,
        Copy = CopyRemoteToLocal,
        Compress = WriteLocal,
        PROC = ReadLocal,
        INPUT = InfoLocal,
    }
}
