/*
 * Batch run states. Every member after Abend is an alias equal to Succeeded or Abend, so
 * comparisons treat them as the same value.
 */
namespace Elysium.K2.Batch
{
    public enum BatchStatus
    {
        Initial,
        InProgress,
        Succeeded,
        Abend,
        // 各バッチが使う名前
        終了 = Succeeded,
        実行ステップでエラー = Abend,
        RC_NORMAL = Succeeded,
        RC_ABORT = Abend,
        SUCCESS = Succeeded,
        NORMAL = Succeeded,
        Completed = Succeeded,
        ERROR = Abend,
        Error = Abend,
    }
}
