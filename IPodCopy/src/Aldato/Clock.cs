using System;

namespace Aldato
{
    public class Clock
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The current time in whole seconds since 1970-01-01 UTC, as C's time(NULL) gives it; the
        /// argument stands for time's pointer and is passed as 0.
        /// </summary>
        public static int GetCurrentTime(int timer)
        {
            return (int)((DateTime.UtcNow - epoch).Ticks / TimeSpan.TicksPerSecond);
        }
    }
}
