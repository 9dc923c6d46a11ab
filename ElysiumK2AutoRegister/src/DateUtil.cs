/*
 * Date and time helpers used to compute the next run of a schedule. The Nearest overloads return
 * the next occurrence after now of a time of day, a day of the month, or a set of weekday codes;
 * the remaining methods merge, truncate and measure DateTime values. Weekday codes are the
 * DayOfWeek numbers, Sunday 0 to Saturday 6, and are validated through a map built once in the
 * static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// 日付ユーティリティクラス
    /// </summary>
    public class DateUtil
    {
        /// <summary>
        /// 数値⇒曜日列挙体 対応マップ
        /// </summary>
        private static readonly Dictionary<int, DayOfWeek> DOW_MAP;

        static DateUtil()
        {
            DOW_MAP = new Dictionary<int, DayOfWeek>();
            // The map is filled from the enum itself, so it holds exactly the seven codes 0 to 6.
            foreach (DayOfWeek dow in Enum.GetValues(typeof(DayOfWeek)))
            {
                DOW_MAP.Add((int)dow, dow);
            }
        }

        /// <summary>
        /// 曜日コード(0～6)を曜日列挙体に変換する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        /// <exception cref="KeyNotFoundException"></exception>
        public static DayOfWeek ParseDayOfWeek(int code)
        {
            // Codes outside 0 to 6 throw KeyNotFoundException.
            return DOW_MAP[code];
        }

        /// <summary>
        /// 曜日コード(0～6)を曜日の省略名形式に編集する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        /// <exception cref="KeyNotFoundException"></exception>
        public static string ToDayOfWeekString(int code)
        {
            DayOfWeek dow = ParseDayOfWeek(code);
            
            // Adding 7 keeps the offset between 1 and 13 days. For example, target Monday (1) on a
            // Wednesday (3) gives 8 - 3 = 5 days ahead, which is a Monday.
            int compensation = 7 + (int)dow; //負数を避けるため
            DateTime workDate = DateTime.Now;
            int addingDays = compensation - (int)workDate.DayOfWeek;

            DateTime theTargetDayOfWeek = workDate.AddDays(addingDays);

            // The ddd format gives the abbreviated day name in the current culture.
            return theTargetDayOfWeek.ToString("ddd");
        }

        /// <summary>
        /// 年月日と時分秒を合わせる
        /// 秒まで。ミリ秒は指定できず0扱いになる。
        /// </summary>
        /// <param name="date"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime Merge(DateTime date, DateTime time)
        {
            int year = date.Year;
            int month = date.Month;
            int day = date.Day;
            int hour = time.Hour;
            int minute = time.Minute;
            int second = time.Second;

            // Kind is always Local, whatever the kinds of the inputs.
            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }

        /// <summary>
        /// 対象の日時までの時間（正値）、指定日時を経過していればその経過時間（負値）[tick]を返す
        /// </summary>
        /// <param name="inTheNearFuture">対象の日時</param>
        /// <returns>差分[tick]</returns>
        public static long HowLongUntil(DateTime inTheNearFuture)
        {
            // Ticks are 100-nanosecond units, so one second is 10,000,000 ticks; Kind is not
            // considered.
            return inTheNearFuture.Ticks - DateTime.Now.Ticks;
        }

        /// <summary>
        /// 指定日時からの経過時間（正値）、指定日時が未来であればそれまでの時間（負値）[tick]を返す
        /// </summary>
        /// <param name="inTheNearPast">対象の日時</param>
        /// <returns>差分[tick]</returns>
        public static long HowLongSince(DateTime inTheNearPast)
        {
            return -HowLongUntil(inTheNearPast);
        }

        /// <summary>
        /// 指定したtimeOfOneDayの時刻で、現在以降直近の日時（今日か明日）を返す
        /// </summary>
        /// <param name="timeOfOneDay"></param>
        /// <returns></returns>
        public static DateTime Nearest(DateTime timeOfOneDay)
        {
            DateTime today = Merge(DateTime.Today, timeOfOneDay);
            // The comparison is strict: if the time equals the current instant, tomorrow is
            // returned. For example, now 10:00 with 09:30 gives tomorrow at 09:30.
            if (DateTime.Now < today)
                return today;
            return today.AddDays(1);
        }

        /// <summary>
        /// 指定した日と時刻で、現在以降直近の日時（今月 or 来月）を返す
        /// </summary>
        /// <param name="oneDay">日: 月末を考慮</param>
        /// <param name="timeOfTheDay">時刻: 時分秒のみ</param>
        /// <returns></returns>
        public static DateTime Nearest(DateTime oneDay, DateTime timeOfTheDay)
        {
            DateTime today = DateTime.Now;
            // The last day of this month is found by taking the first of the month, adding one
            // month and subtracting one day.
            var lastDayOfThisMonth = new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1).Day;
            // The day is clamped to the month's length; for example, day 31 in a 30-day month
            // gives the 30th.
            DateTime thisMonth = new DateTime(today.Year, today.Month, Math.Min(oneDay.Day, lastDayOfThisMonth), timeOfTheDay.Hour, timeOfTheDay.Minute, timeOfTheDay.Second);
            if (today < thisMonth)
                return thisMonth;
            // Built from the 1st, so adding a month cannot shift the day.
            DateTime nextMonth = new DateTime(today.Year, today.Month, 1).AddMonths(1);
            int lastDayOfNextMonth = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
            // The day is clamped again for next month. For example, day 31 after its time on Jan
            // 31 has passed gives Feb 28 or 29.
            return new DateTime(nextMonth.Year, nextMonth.Month, Math.Min(oneDay.Day, lastDayOfNextMonth), timeOfTheDay.Hour, timeOfTheDay.Minute, timeOfTheDay.Second);
        }

        /// <summary>
        /// 指定した時刻で、指定した曜日群のいずれかに該当する現在以降直近の日時を返す
        /// </summary>
        /// <param name="timeOfOneDay"></param>
        /// <param name="dows"></param>
        /// <returns></returns>
        public static DateTime NearestDayOfWeek(DateTime timeOfOneDay, int[] dows)
        {
            // Starts from the next occurrence of the time, today or tomorrow, and then moves
            // forward to the first listed weekday.
            DateTime byTheWeek = Nearest(timeOfOneDay);
            int dowOfThedayCode = (int)byTheWeek.DayOfWeek;
            List<int> byTheWeekCodes = new List<int>();
            byTheWeekCodes.AddRange(dows);
            // Each code is repeated plus 7 to stand for next week, so a day earlier in the week
            // than byTheWeek still has a later entry. For example, Friday (5) with dows {1, 3}
            // gives {1, 3, 8, 10}; 8 is the first value above 5, so 3 days are added, giving a
            // Monday.
            byTheWeekCodes.AddRange(dows.Select(dow => dow + 7));
            // The first code at or after today's is taken, so the result is the nearest only when
            // dows is in ascending order.
            for (int i = 0; i < byTheWeekCodes.Count; i++)
            {
                if (dowOfThedayCode == byTheWeekCodes[i])
                    return byTheWeek;
                if (dowOfThedayCode < byTheWeekCodes[i])
                    return byTheWeek.AddDays(byTheWeekCodes[i] - dowOfThedayCode);
            }
            // Reached, for example, when dows is empty.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// 秒, ミリ秒を切り捨てた日時を返す
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime TruncateSecond(DateTime time)
        {
            // The result has Kind Unspecified.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, 0);
        }
    }
}
