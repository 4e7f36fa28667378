/*
 * Parses and checks clip playback speeds. Speeds live in resource strings shaped like
 * "[-]speed:path", and menu labels such as "4X" map to multipliers through one static table.
 * GetSpeedValue, GetSpeedParam and GetIsReverse read the string, GetUpdateSpeed reads a label, and
 * CanExecutedSpeed uses both to decide whether a new speed would leave a clip long enough. The
 * length helpers probe a resource through FileOpration.GetProperties.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Services;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Video;
using System;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.Unitity.Speed
{
    public static class SpeedUtil
    {
        /// <summary>
        /// Label-to-multiplier table filled once in the static constructor; GetSpeedParam does the
        /// reverse lookup by exact value.
        /// </summary>
        private static Dictionary<string, double> speedDictionary;

        static SpeedUtil()
        {
            speedDictionary = new Dictionary<string, double>();
            speedDictionary.Add("Normal", 1);
            speedDictionary.Add("0.01X", 0.01);
            speedDictionary.Add("0.05X", 0.05);
            speedDictionary.Add("0.1X", 0.1);
            speedDictionary.Add("0.25X", 0.25);
            speedDictionary.Add("0.5X", 0.50);		
            speedDictionary.Add("2X", 2);
            speedDictionary.Add("4X", 4);
            speedDictionary.Add("8X", 8);
            speedDictionary.Add("20X", 20);
            speedDictionary.Add("50X", 50);
		}
        public static double GetUpdateSpeed(this string speedParam)
        {
            // Unknown labels fall back to 1, the same value as "Normal"; a null label makes
            // ContainsKey throw.
            double updateSpeed = 1;
            if (speedDictionary.ContainsKey(speedParam))
            {
                updateSpeed = speedDictionary[speedParam];                
            }
            return updateSpeed;
        }



        public static double GetSpeedValue(string resource)
        {
            var isReverse = GetIsReverse(resource);
            string speedParam = string.Empty;



            // Only the first field counts: "-0.5:a.mp4" gives 0.5 once the sign is trimmed, while
            // a bare path such as "a.mp4" fails to parse and yields 1.0.
            string[] array = resource.Split(':');
            if (array.Length > 0)
            {
                string speedValue = array[0];
                //反转的情况
                if (isReverse)
                {
                    speedValue = speedValue.TrimStart('-');
                }
                if (double.TryParse(speedValue, out double speedNum))
                {
                    return speedNum;
                }
            }

            return 1.0;
        }

        public static string GetSpeedParam(string resource)
        {
            var isReverse = GetIsReverse(resource);
            string speedParam = string.Empty;
            string[] array = resource.Split(':');
            if (array.Length > 0)
            {
                string speedValue = array[0];

                //反转的情况
                if(isReverse)
                {
                    speedValue=speedValue.TrimStart('-');
                }
                   

                if (double.TryParse(speedValue, out double speedNum))
                {
                    // Speed 1 is skipped, so normal speed maps to an empty string rather than
                    // "Normal"; values absent from the table, e.g. 3, also give an empty string,
                    // while "4:a.mp4" gives "4X".
                    if (speedNum != 1)
                    {
                        foreach (var speedKey in speedDictionary.Keys)
                        {
                            var speedItem = speedDictionary[speedKey];
                            if (speedNum == speedItem)
                            {
                                speedParam = speedKey;
                                break;
                            }
                        }
                    }

                }
            }
            return speedParam;

        }
        public static bool GetIsReverse(string resource)
        {
            return resource.StartsWith("-");
        }

        /// <summary>
        /// 获取倍速素材的最小时间限制的帧长
        /// 如果应用了倍速，如：4倍速，1秒长度的素材只有25/4=6.25帧，低于7帧，不满足最小长度，
        /// 则需要提高最小长度，
        /// </summary>
        /// <param name="clipContent"></param>
        /// <returns></returns>
        public static int GetClipContentMinFPS(AddClipContent clipContent)
        {
            // Starts from the global minimum of 3 frames and lets ClipHelper adjust it for the
            // speed parsed from the resource.
            int minFPS = TimeConverter.GetMinFPS();
            var speedValue = SelneTro.Bll.Services.ClipHelper.GetSpeed(clipContent.Resource);
            minFPS = SelneTro.Bll.Services.ClipHelper.GetApplySpeedMinFPS(speedValue, minFPS);
            return minFPS;
        }

        public static bool CanExecutedSpeed(ITimeLineItem item, object speedParamSender)
        {
            var ret = false;
            if (item == null)
            {
                return ret;
            }
            if (speedParamSender == null)
            {
                return ret;
            }

            var speedParam = speedParamSender.ToString();

            double currentSpeed = 1;


            int out1 = 0, out2 = 0;
            if (item is MediaItem mItem)
            {
                if (mItem.DataContext is MediaItemViewModule viewModel)
                {
                    if (!string.IsNullOrEmpty(viewModel.SpeedValue))
                    {
                        currentSpeed = SpeedUtil.GetUpdateSpeed(viewModel.SpeedValue);
                    }
                }

                // Only media items read transition frames; for video items out1 and out2 stay 0.
                TransitionUtil.GetTransitionFrame(mItem, ref out1, ref out2);
            }
            else if (item is VideoItem vItem)
            {
                if (vItem.DataContext is VideoViewModel viewModel)
                {
                    if (!string.IsNullOrEmpty(viewModel.SpeedValue))
                    {
                        currentSpeed = SpeedUtil.GetUpdateSpeed(viewModel.SpeedValue);
                    }
                }
            }

            var speed = SpeedUtil.GetUpdateSpeed(speedParam);
            // Choosing the speed already applied is never allowed.
            if(speed==currentSpeed)
            {
                return ret;
            }

            //实际左侧trim值
            var trimIn = item.StartTick - out1;
            //实际右侧out值
            double trimOut = (int)item.EndTick + out2;

            // Canvas ticks, widened by the transition overlaps, are scaled by the current speed
            // into source frames and then divided by the new speed to give the clip's new canvas
            // length.
            var appStartFrame = trimIn * currentSpeed;
            // Example: StartTick 0, EndTick 100, no transitions, current speed 1: switching to 50X
            // gives 100 / 50 = 2 frames, below 0 + 3, so it is refused; 20X gives 5 and is
            // allowed.
            var appEndFrame = trimOut * currentSpeed;

            var maximum = item.Maximum;

            //计算转场与最小帧传入一起计算，
            //计算的的是画布上的长度，实际真实值需要根数据传入的EndTick的值来计算
            //转场是不考虑倍速的问题的。
            if ((appEndFrame - appStartFrame) / speed >= (out1 + out2) + SelneTro.StoryTimeline.TimeLine.TimeConverter.GetMinFPS())
            {
                ret = true;
            }

            return ret;
        }


        public static int GetPropertyLength(this AddClipContent clipContent, bool isMusic)
        {
            // A null preview path is probed as an empty string.
            return GetPropertyLength(clipContent.RawModel.PreviewPath ?? "", isMusic);
        }
        public static int GetSpeedPropertyLength(this AddClipContent clipContent, double speedValue, bool isMusic)
        {
            // Probes the form "timewarp:speed:path" instead of the bare preview path, with no
            // reverse sign.
            return GetPropertyLength($"{"timewarp"}:{speedValue}:{clipContent.RawModel.PreviewPath}", isMusic);
        }
        static int GetPropertyLength(string resourcePath, bool isMusic)
        {
           
            // isMusic picks the audio length, otherwise the video length, from the probed
            // properties.
            PropertiesInfo properties = FileOpration.GetProperties(SelneTroClient.PreviewContext, resourcePath, "");
            int ret = 0;
            if (isMusic)
            {
                ret = properties.Audio.Length;
            }
            else
            {
                ret = properties.Video.Length;
            }
            return ret;
        }
    }
}
