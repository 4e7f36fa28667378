/*
 * Converts between the timeline's units: frame counts at a fixed 25 per second, seconds, on-screen
 * distance where each minTick of time spans one unit of width, and short display labels. All scale
 * values are private statics that no method here writes, so every caller shares one scale;
 * ConvertOfDPI separately rescales a distance for screens not at 96 DPI.
 */
using System;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// 时间转换器
    /// </summary>
    public static class TimeConverter
    {
        /// <summary>
        /// 默认刻度大小
        /// </summary>
        public const double DefaultUnitSize = 50;
        /// <summary>
        /// 最小单位（60硬编码）
        /// </summary>
        private static double minTick = 60;
        /// <summary>
        /// 25帧率
        /// </summary>
        private static int FrameNum = 25;
        /// <summary>
        /// 最小tick长度默认3
        /// </summary>
        private static int minFPS = 3;
        public static int GetMinFPS()
        {
            return minFPS;
        }

        /// <summary>
        /// Frame ranges are inclusive, so a last frame index of 24 gives a length of 25; GetOut
        /// reverses it, e.g. an end tick of 100 gives out frame 99.
        /// </summary>
        public static int GetFPSLength(int fps)
        {
            return fps + 1;
        }

        public static int GetOut(int len)
        {
            return len - 1;
        }

        public static double GetMinTick()
        {
            return minTick;
        }


        public static double ConverterToFrame(double time)
        {
            return time * FrameNum;
        }

        public static double ConverterToTime(double frame)
        {
            return frame / FrameNum;
        }

        public static double ConvertToDistance(double time, double unit)
        {
            // With unit 50, a time of 120 gives 120 / 60 * 50 = 100; ConvertFromDistance maps 100
            // back to 120.
            return time / minTick * unit;
        }

        public static double ConvertFromDistance(double distance, double unit)
        {
            return TimeSpan.FromSeconds(distance / unit * minTick).TotalSeconds;
        }

        /// <summary>
        /// 由于系统默认是96DPI为单位 ，所以电脑分辨率DPI不为96的话需要换算
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static double ConvertOfDPI(double distance)
        {
            double systemDpiX;

            // A screen Graphics from the null window handle supplies the DPI and is disposed on
            // each call; at 120 DPI a distance of 120 becomes 96.
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                systemDpiX = graphics.DpiX;
            }
            return distance * 96 / systemDpiX;

        }

        public static string ConvertToString(double time)
        {
            // The argument is treated as frames and divided by 25 before a unit is chosen: 1500
            // gives 60 s and prints "1m", 90000 gives "1h", 100 gives "4s".
            TimeSpan timeSpan = TimeSpan.FromSeconds(time / FrameNum);
            if (timeSpan.TotalHours >= 1)
            {
                //大于等于1个小时，显示小时
                var h = Math.Round(timeSpan.TotalHours, 1);
                return $"{h}h";
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                //小于1个小时，显示分钟
                return $"{Math.Round(timeSpan.TotalMinutes, 1)}m";
            }

            else
            {
                //小于1分钟，显示秒
                int m = (int)timeSpan.TotalSeconds;
                double ss = timeSpan.TotalSeconds;
                return $"{Math.Round(timeSpan.TotalSeconds, 1)}s";

            }
        }
    }
}
