/*
 * Maps integer codes to two fixed ScheduleStatus instances, so callers can compare statuses by
 * reference.
 */
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    public class ScheduleStatus
    {
        public static readonly ScheduleStatus Enabled = new ScheduleStatus(0);
        public static readonly ScheduleStatus Disabled = new ScheduleStatus(1);

        /// <summary>
        /// Declared after Enabled and Disabled because static initializers run in order; placed
        /// earlier, it would hold nulls.
        /// </summary>
        private static readonly ScheduleStatus[] values = new ScheduleStatus[]
        {
            Enabled, Disabled
        };

        private readonly int value;

        public int Value { get { return value; } }

        private ScheduleStatus(int value)
        {
            this.value = value;
        }

        public static ScheduleStatus Get(int value)
        {
            // Get(0) returns Enabled; an unknown code such as 2 makes First throw
            // InvalidOperationException.
            return values.Where(v => v.value == value).First();
        }

        public static bool IsEnabled(int value)
        {
            return Get(value) == Enabled;
        }

    }
}
