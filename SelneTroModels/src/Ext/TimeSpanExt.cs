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
            // Milliseconds are scaled to the frame within the second at 25 fps (0-24): 480 ms
            // gives 12, 999 ms gives 24.
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", obj.Hours, obj.Minutes, obj.Seconds, obj.Milliseconds * 25 / 1000);
        }
    }
}
