/*
 * Maps the status codes JobState prints to fixed instances, each marked as finished or not, that
 * are compared by reference; Get turns a printed code into its instance.
 */
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// ジョブの状態。値は JobState バッチが出力する状態コード。
    /// </summary>
    public class JobStatusCode
    {
        public static readonly JobStatusCode Backlog = new JobStatusCode("0000", true);
        public static readonly JobStatusCode LicenceBusy = new JobStatusCode("0001", true);
        public static readonly JobStatusCode Running = new JobStatusCode("0002", true);
        public static readonly JobStatusCode Failed = new JobStatusCode("0003", false);
        public static readonly JobStatusCode Succeeded = new JobStatusCode("0004", false);
        public static readonly JobStatusCode Stopped = new JobStatusCode("0006", false);
        public static readonly JobStatusCode Undefined = new JobStatusCode("9999", false);

        /// <summary>
        /// Undefined is left out, so Get reaches it only through its fallback, which returns the
        /// same instance for 9999 as for any unknown code.
        /// </summary>
        private static readonly JobStatusCode[] ALL = { Backlog, LicenceBusy, Running, Failed, Succeeded, Stopped };

        public string Value { get; }

        /// <summary>
        /// 待ち・実行中など、まだ終わっていない状態なら true
        /// </summary>
        public bool NotFinishedYet { get; }

        private JobStatusCode(string value, bool notFinishedYet)
        {
            Value = value;
            NotFinishedYet = notFinishedYet;
        }

        /// <summary>
        /// 知らない値は Undefined
        /// </summary>
        public static JobStatusCode Get(string value)
        {
            // Linear search by exact string: Get("0004") gives Succeeded, while Get("4") gives
            // Undefined.
            return ALL.FirstOrDefault(c => c.Value == value) ?? Undefined;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
