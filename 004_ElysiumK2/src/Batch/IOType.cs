namespace Elysium.K2.Batch
{
    /// <summary>
    /// ReadRemoteWriteLocal and ReadLocalWriteRemote have no entry in IO.RESULT_CODE_MAP.
    /// </summary>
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
    }
}
