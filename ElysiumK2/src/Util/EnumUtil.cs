/*
 * Converts enum values to their names and back; Parse ignores letter case.
 */
using System;

namespace Elysium.K2.Util
{
    public class EnumUtil
    {
        public static string Name(Enum e)
        {
            return Enum.GetName(e.GetType(), e);
        }

        public static T Parse<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name, true);
        }
    }
}
