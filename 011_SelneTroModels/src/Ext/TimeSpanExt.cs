using System;

namespace SelneTro.Models.Ext
{
    public static class TimeSpanExt
    {
        /// <summary>
        /// 获取格式为00：00：00的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToStringHHMMSS(this TimeSpan obj)
        {
            // Hours is the hours component only, so a span of 1 day 2 hours prints 02:00:00;
            // negative parts print with a minus sign, e.g. -05.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", obj.Hours, obj.Minutes, obj.Seconds);
        }

        /// <summary>
        /// 获取格式为00：00：00：000的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToStringHHMMSSMS(this TimeSpan obj)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", obj.Hours, obj.Minutes, obj.Seconds, obj.Milliseconds);
        }

        /// <summary>
        /// 获取格式为00：00：00.00的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToStringHHMMSSFrame(this TimeSpan obj)
        {
            // Milliseconds are scaled to 25 per second: 480 ms gives 12, but 990 ms gives 25 and
            // prints .25 rather than carrying into the seconds. Math.Round rounds half to even, so
            // 500 ms gives 12.
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", obj.Hours, obj.Minutes, obj.Seconds, (int) Math.Round(obj.Milliseconds/1000.0*25, 0));
        }
    }
}
