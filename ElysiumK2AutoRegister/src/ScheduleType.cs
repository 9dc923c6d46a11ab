/*
 * Defines a closed set of four schedule kinds, each a single shared instance carrying an integer
 * code from 0 to 3, and maps a code back to its instance.
 */
using System;
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    public class ScheduleType
    {
        public static readonly ScheduleType Interval = new ScheduleType(0);
        public static readonly ScheduleType Everyday = new ScheduleType(1);
        public static readonly ScheduleType DayOfWeek = new ScheduleType(2);
        public static readonly ScheduleType EveryMonth = new ScheduleType(3);
        /// <summary>
        /// Declared after the four instances because static fields initialize in text order; placed
        /// earlier, this array would hold nulls.
        /// </summary>
        private static readonly ScheduleType[] values = new ScheduleType[]
        {
            ScheduleType.Interval,
            ScheduleType.Everyday,
            ScheduleType.DayOfWeek,
            ScheduleType.EveryMonth
        };

        private readonly int value;
        public int Value
        {
            get
            {
                return value;
            }
        }

        private ScheduleType(int value)
        {
            this.value = value;
        }

        public static ScheduleType Get(int value)
        {
            // An unmatched code makes First throw InvalidOperationException; for example, Get(4)
            // throws.
            return values.Where(v => v.value == value).First();
        }
    }
}
