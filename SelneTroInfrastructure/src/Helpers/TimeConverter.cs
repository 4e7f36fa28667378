/*
 * Converts between frame counts, seconds, timeline distance and short display strings using fixed
 * private constants: 25 frames per second and 60 time units per distance unit. Frame methods
 * multiply or divide by 25, the two distance methods scale by unit/60 and invert each other, and
 * ConvertToString and ConvertToTimeSpan treat their input as a frame count.
 */
using System;
using System.Drawing;

namespace SelneTro.Infrastructure.Helpers
{
    public static class TimeConverter
    {
        //缩放倍率与时间关系
        public const double DefaultUnitSize = 50;

        //每帧圖片最大延续时间
        public const int Image_Max_Duration = 750;

        //素材最大长度
        public const int Attach_Image_Max_Duration = 14999999;

        private static double minTick = 60d;

        private static int FrameNum = 25;

        private static int minFPS= 3;

        //最小fps为3，3+1为4个0-3，消息为  0 --1，1 -- 2，2 -- 3,3 -- 4
        public static int GetMinFPS()
        {
            return minFPS;
        }

        public static int GetFPSLength(int fps)
        {
            return fps + 1;
        }

        public static  int GetOut(int len)
        {
            return len - 1;
        }
        
        public static double GetMinTick()
        {
            return minTick;
        }

        //将时间转换成帧
        public static double ConverterToFrame(double time)
        {
            // At 25 frames per second, 2 becomes 50.
            return time * FrameNum;
        }

        //将帧转成时间
        public static double ConverterToTime(double frame)
        {
            return frame / FrameNum;
        }

        //将时间转成距离
        public static double ConvertToDistance(double time,double unit)
        {
            // Inverse of ConvertFromDistance: time 120 at unit 50 gives 120 / 60 * 50 = 100.
            return time / minTick * unit;
        }

        //将距离转成時間
        public static double ConvertFromDistance(double distance,double unit)
        {
            // Distance 100 at unit 50 gives 100 / 50 * 60 = 120; a zero unit yields infinity or
            // NaN, which TimeSpan.FromSeconds rejects with an exception.
            return TimeSpan.FromSeconds((distance / unit) * minTick).TotalSeconds;
        }


        /// <summary>
        /// 获取DPI转换时的距离
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static double ConvertOfDPI(double distance)
        {
            double defaultDpi = 96;
            double dpi;
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpi = g.DpiX;
            }
            // The desktop Graphics supplies the system DPI; at 144 DPI a distance of 150 becomes
            // 150 * 96 / 144 = 100.
            return distance * defaultDpi / dpi;
        }

        //格式化輸出時間
        public static string ConvertToString(double time)
        {
            TimeSpan dur = TimeSpan.FromSeconds(time / FrameNum);

            // Hours are tested first and each threshold uses the unrounded value: 4500 frames is
            // 180 s and prints 3m, while 59.96 minutes rounds up and prints 60m rather than 1h.
            if (dur.TotalHours >= 1)
            {
                var valueH = Math.Round(dur.TotalHours, 1);
                return $"{valueH}h";
            }

            if (dur.TotalMinutes >= 1)
            {
                var valueM = Math.Round(dur.TotalMinutes, 1);
                return $"{valueM}m";
            }

            var valueS = Math.Round(dur.TotalSeconds, 1);
            return $"{valueS}s";
        }

        /// <summary>
        /// 根据秒数转换模型里的start_s，end_s，duration类型
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static TimeSpan ConvertToTimeSpan(double time)
        {
            return TimeSpan.FromSeconds(time / FrameNum);
        }

    }
}
