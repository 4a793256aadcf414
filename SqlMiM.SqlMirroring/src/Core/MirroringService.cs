/*
 * Hands out one shared MirroringService through Current, creating it on the first read and
 * returning that same object on every later read; the class keeps no other state.
 */
using SqlMiM.Common;
using System.Windows.Threading;

namespace SqlMiM.SqlMirroring.Core
{
    public class MirroringService
    {
        private static MirroringService current;
        public static MirroringService Current
        {
            get
            {
                if (current == null)
                {
                    current = new MirroringService();
                }
                return current;
            }
        }
    }
}
