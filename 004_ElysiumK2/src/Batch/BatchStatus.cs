namespace Elysium.K2.Batch
{
    /// <summary>
    /// Lifecycle of a batch job; Abend is the abnormal-end state.
    /// </summary>
    public enum BatchStatus
    {
        Initial,
        InProgress,
        Succeeded,
        Abend
    }
}
