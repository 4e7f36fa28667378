/*
 * Trims separated-audio controls on a media item from the left or right edge and turns the result
 * into clip and transition commands. Each trim keeps the control inside its parent media item
 * (found through GetMediaItem) and inside the room left by its neighbouring audio pieces. It never
 * lets the length drop below minDuration. After every trim, RefreshMediaVideoLocation rebuilds
 * StartTime and Left from the piece's stored ClipIn plus its StartTick. GetUpdateTrimCommand then
 * writes the new In/Out into the clip data and replaces the transition to match.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Video;
using System;
using System.Linq;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 视频媒体
    /// </summary>
    public class MediaVideoTrim : TrimBase
    {
        /// <summary>
        /// 视频缩小时调整音频的位置
        /// </summary>
        private void RefreshMediaVideoLocation(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl)
        {
            //视频片段
            TimeLineItemControl parentControl = GetMediaItem(parentPanel, itemControl);
            // Position is always rebuilt from the parent's start and left edge, not from the
            // control's own previous values.
            double parentLeft = parentControl.Left;

            SeparationAudioClipContent audioContent = itemControl.Tag as SeparationAudioClipContent;
            double prevBlankLength = double.Parse(audioContent.ClipData.BlankLength);

            // The offset inside the parent is the split-time ClipIn plus how far the left edge was
            // trimmed. With ClipIn 50 and StartTick 10, the piece starts 60 after the parent. This
            // overwrites the StartTime set by the trim methods.
            double blankLength = audioContent.ClipIn + itemControl.StartTick;
            itemControl.StartTime = parentControl.StartTime + blankLength;


            var distance = TimeConverter.ConvertToDistance(blankLength, itemControl.UnitSize);
            itemControl.Left = parentLeft + distance;

        }

        /// <summary>
        /// 左侧调整
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="itemControl"></param>
        /// <param name="changed"></param>
        protected override void TrimSizeLeft(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            //得到parent视频
            TimeLineItemControl parentControl = GetMediaItem(parentPanel, itemControl);

            AudioClipContent audioContent = itemControl.Tag as AudioClipContent;
            // A positive change moves the left edge inward. A zero or negative change moves it
            // outward.
            if (changed > 0)
            {
                //左侧值变大
                double maximum = itemControl.EndTick - minDuration; //末尾不能超过的值
                double prevStartTick = itemControl.StartTick;
                double tmpStartTime = prevStartTick + changed;
                itemControl.StartTick = Math.Min(tmpStartTime, maximum);
                // StartTime moves by the amount actually applied after clamping, never backwards
                // in this branch.
                double tmp = Math.Max(itemControl.StartTick - prevStartTick, 0);
                itemControl.StartTime = itemControl.StartTime + tmp;

                audioContent.ClipData.BlankLength = ((int)itemControl.StartTime).ToString();
            }
            else
            {
                //左侧值变小
                //已经配置的素材总长度
                double audioDurationTotal = parentControl.Duration;
                // The room to the left starts as the gap between this piece and the parent's
                // start. The Duration assigned just above is replaced by it.
                audioDurationTotal = itemControl.StartTime - parentControl.StartTime;
                //找到上一个
                int position = parentPanel.Children.IndexOf(itemControl);
                if (position > 0)
                {
                    TimeLineItemControl prevAudioControl = parentPanel.Children[position - 1] as TimeLineItemControl;
                    // Only a previous sibling on the same parent limits the room. The room becomes
                    // the gap between that sibling's end and this piece, clamped at 0.
                    if (prevAudioControl != null && prevAudioControl.ParentID == itemControl.ParentID)
                    {
                        double prevDistance = prevAudioControl.StartTime - parentControl.StartTime;
                        audioDurationTotal = Math.Max(audioDurationTotal - prevDistance - prevAudioControl.Duration, 0);
                    }
                }
                // The move is the smaller of the request and the free gap, and StartTick cannot go
                // below 0. Example: gap 20, change -35 and StartTick 12 gives a move of 12.
                var startTick = Math.Min(-changed, (int)audioDurationTotal);
                double prevStartTick = itemControl.StartTick;
                itemControl.StartTick = Math.Max(itemControl.StartTick - startTick, 0);
                double tmpStartTick = itemControl.StartTick - prevStartTick;
                itemControl.StartTime = itemControl.StartTime + tmpStartTick;

                audioContent.ClipData.BlankLength = ((int)itemControl.StartTime).ToString();
            }
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;

            RefreshMediaVideoLocation(parentPanel, itemControl);

        }

        /// <summary>
        /// 向右调整
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="itemControl"></param>
        /// <param name="changed"></param>
        protected override void TrimSizeRight(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            //得到parent视频
            TimeLineItemControl parentControl = GetMediaItem(parentPanel, itemControl);

            if (changed > 0)
            {
                int maxChanged = changed;

                double itemLeft = itemControl.Left;
                int position = parentPanel.Children.IndexOf(itemControl);

                // Free time on the right: the parent's duration minus this piece's duration and
                // its offset from the parent's left edge, converted from distance to time.
                double usableTime = parentControl.Duration - itemControl.Duration - TimeConverter.ConvertFromDistance(itemLeft - parentControl.Left, itemControl.UnitSize);
                if (parentPanel.Children.Count > position + 1)
                {
                    // A following MediaVideoItem on the same parent takes its duration out of the
                    // free time, clamped at 0.
                    TimeLineItemControl nextMediaVideoControl = parentPanel.Children[position + 1] as MediaVideoItem;
                    if (nextMediaVideoControl != null && nextMediaVideoControl.ParentID == parentControl.ID)
                    {
                        //获取视频
                        double nextMediaVideoControlTime = nextMediaVideoControl.Duration;
                        usableTime = Math.Max(usableTime - nextMediaVideoControlTime, 0);
                    }
                }

                // Growth is limited by the unused source tail, the requested change and the free
                // time. Example: Maximum 180, Duration 100, change 120 and free time 110 gives 80.
                double usableSrcTail = Math.Max(itemControl.Maximum - itemControl.Duration, 0);
                usableSrcTail = Math.Min(Math.Min(usableSrcTail, maxChanged), usableTime);
                if (usableSrcTail > 0)
                {
                    itemControl.EndTick = Math.Min(itemControl.EndTick + usableSrcTail, itemControl.Maximum);
                }
            }
            else
            {
                // Shrinking from the right stops at StartTick plus minDuration.
                itemControl.EndTick = Math.Max(itemControl.EndTick + changed, itemControl.StartTick + minDuration);
            }
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;

            RefreshMediaVideoLocation(parentPanel, itemControl);
        }

        public override CommandModel GetUpdateTrimCommand(TimeLineItemControl itemControl)
        {
            AudioClipContent audioContent = itemControl.Tag as AudioClipContent;
            audioContent.ClipData.BlankLength = ((int)itemControl.StartTime).ToString();
            // Control ticks are converted to source positions by adding the material's In. With
            // RawModel.In 40, StartTick 10 gives a new In of 50.
            int newIn = (int)itemControl.StartTick + audioContent.ClipData.RawModel.In;
            int newOut = TimeConverter.GetOut((int)itemControl.EndTick + audioContent.ClipData.RawModel.In);
            AlertClip alertObj = audioContent.ClipData.ToAlterClip(newIn.ToString(), newOut.ToString(), audioContent.ClipData.Index);
            #region 修改数据源
            // The clip data takes the In/Out from the built AlertClip, so later commands and
            // splits read the trimmed range.
            audioContent.ClipData.In = alertObj.In;
            audioContent.ClipData.Out = alertObj.Out;
            #endregion
            // The transition is replaced rather than altered: a delete for its current ID is
            // followed by an add with the same content and shifted In/Out.
            DeleteTransitionContent deleteTran = new DeleteTransitionContent()
            {
                TransitionID = audioContent.TranContent.ID,
                TrackID = audioContent.TranContent.TrackID,
                TrackType = TransitionCategory.Mix
            };

            // The transition window is placed on the timeline by adding the item's StartTime to
            // the clip's new In and Out.
            audioContent.TranContent.In = (int.Parse(audioContent.ClipData.In) + (int)itemControl.StartTime).ToString();
            audioContent.TranContent.Out = (int.Parse(audioContent.ClipData.Out) + (int)itemControl.StartTime).ToString();

            CommandModel commandModel = new CommandModel();
            commandModel.Add(new JsonActionBase(MovieCommand.AlertClip, alertObj));
            commandModel.Add(new JsonActionBase(MovieCommand.DeleteTransition, deleteTran));
            // The actions run in order: alter the clip, delete the old transition, then add the
            // updated one.
            commandModel.Add(new JsonActionBase(MovieCommand.AddTransition, audioContent.TranContent));

            return commandModel;
        }
    }
}
