/*
 * Defines two watch kinds, CAD with code 0 and INFO with code 1, as shared instances that Get
 * looks up by integer code.
 */
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    public class WatchType
    {
        public static readonly WatchType CAD = new WatchType(0);
        public static readonly WatchType INFO = new WatchType(1);
        private static readonly WatchType[] values = new WatchType[]
        {
            WatchType.CAD,
            WatchType.INFO
        };

        private readonly int value;
        public int Value
        {
            get
            {
                return value;
            }
        }

        private WatchType(int value)
        {
            this.value = value;
        }

        public static WatchType Get(int value)
        {
            // Any code other than 0 or 1 leaves no match, so First throws
            // InvalidOperationException.
            return values.Where(wt => wt.value == value).First();
        }
    }
}
