/*
 * Null-or-empty checks for arrays; IsPresent is the exact negation of IsBlank for object arrays.
 */
using System;
using System.Dynamic;

namespace Elysium.K2.Util
{
    public class CollectionUtil
    {
        public static bool IsBlank(Array array)
        {
            return array == null || array.Length == 0;
        }

        public static bool IsPresent(Object[] array)
        {
            return array != null && array.Length != 0;
        }
    }
}
