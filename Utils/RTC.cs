using System;

namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's clock: setting it moves the clock the whole program reads
    public static class RTC
    {
        /// <summary>
        /// Only an offset is kept, so the set clock keeps running. Setting 10:00 while the system
        /// reads 09:58 stores +2 minutes. The offset is lost on restart.
        /// </summary>
        static TimeSpan offset = TimeSpan.Zero;

        public static DateTime Now
        {
            get
            {
                return (DateTime.Now + offset);
            }
            set
            {
                offset = value - DateTime.Now;
            }
        }
    }
}
