/*
 * Keeps the items on either side of a transition on the media panel in step with the transition's
 * overlap, measured in frames. A transition at index i sits between the items at i - 1 and i + 1.
 * FADE and DISSOLVE take the transition's In frames from the end of the previous item, and
 * DISSOLVE and WIPE take its Out frames from the start of the next one. AppTransition trims the
 * items by those amounts and ChangedDuration gives them back, so a transition must be undone with
 * the same In and Out it was applied with. CreateTransitionContent derives In and Out from a
 * duration, and CalcuateTransition and GetTransitionFrame read the same amounts back for one item.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine.EnumType;

namespace SelneTro.StoryTimeline.Unitity
{
    public static class TransitionUtil
    {


        /// <summary>
        /// Adds duration to ClipIn of every TEXT item related to the given media ID. Items whose
        /// Tag is not an AddFilterContent are skipped. AppTransition passes -Out when the next
        /// item's start moves later, and ChangedDuration passes +Out when it moves back, so the two
        /// cancel.
        /// </summary>
        private static void UpdateText(MediaPanel mPanel, Guid iD, int duration)
        {

            List<TimeLineItemControl> clist = mPanel.GetTimeLinePanel().GetMediaReleation(iD);
            foreach (TimeLineItemControl itemControl in clist)
            {
                if (itemControl.TimeLineItemType == TimeLineItemType.TEXT)
                {
                    AddFilterContent filterContent = itemControl.Tag as AddFilterContent;
                    if (filterContent != null)
                    {
                        filterContent.ClipIn += duration;
                    }
                }
            }
        }

        /// <summary>
        /// 应用转场 
        /// </summary>
        /// <param name="mPanel"></param>
        /// <param name="transitionItem"></param>
        /// <param name="index"></param>
        public static void AppTransition(MediaPanel mPanel, TransitionItem transitionItem, int index, IList<TimeLineItemControl> textItems = null)
        {
            // The text track items follow the clips' new starts; fetched when the caller did not pass them.
            if (textItems == null)
            {
                textItems = mPanel.GetTimeLinePanel().GetTimeLineItemControlOfText();
            }
            AddTransitionContent transitionContent = transitionItem.Tag as AddTransitionContent;
            // In and Out are frame counts stored as strings. int.Parse throws on anything
            // non-numeric.
            int newIn = int.Parse(transitionContent.In);
            int newOut = int.Parse(transitionContent.Out);
            // The transition at index is expected to have children on both sides. Index 0 or the
            // last position would read outside the children.
            TimeLineItemControl preItem = mPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl nextItem = mPanel.Children[index + 1] as TimeLineItemControl;

            // The commands returned by the related-item shifts are stored on the transition at
            // index, and ChangedDuration later clears them with ClearCommand.
            TransitionItem nextTransitionItem = mPanel.Children[index] as TransitionItem;

            List<IExecuteCommand> commandList;
            double newX;
            switch (transitionContent.TransitionType)
            {
                case TransitionType.FADE:
                    // The previous item's EndTick moves In frames earlier and Duration is
                    // recomputed; the panel is laid out again from index - 1 to index + 1 before
                    // its related items shift left. The shift is ConvertToDistance of In at the
                    // item's UnitSize, truncated to int. Example: In 25 takes EndTick from 500 to
                    // 475.
                    newX = (int)TimeLine.TimeConverter.ConvertToDistance(newIn, preItem.UnitSize);
                    preItem.EndTick = preItem.EndTick - newIn;
                    preItem.Duration = preItem.EndTick - preItem.StartTick;
                    mPanel.Update(index - 1, index + 1, textItems);
                    commandList = preItem.UpdateReleationItem(HorizontalAlignment.Right, -newX);

                    if (commandList != null && commandList.Count > 0)
                    {
                        nextTransitionItem.AddCommand(commandList);
                    }

                    break;
                case TransitionType.DISSOLVE:
                    newX = (int)TimeLine.TimeConverter.ConvertToDistance(newIn, preItem.UnitSize);
                    preItem.EndTick -= newIn;
                    preItem.Duration = preItem.EndTick - preItem.StartTick;
                    mPanel.Update(index - 1, index + 1, textItems);
                    commandList = preItem.UpdateReleationItem(HorizontalAlignment.Right, -newX);
                    if (commandList != null && commandList.Count > 0)
                    {
                        nextTransitionItem.AddCommand(commandList);
                    }
                    // The next item's StartTick moves Out frames later, and the panel is laid out
                    // again so both trims show. Its text items' ClipIn drops by Out, and its
                    // related items shift right. Example: In 12 and Out 13 trim 12 frames from the
                    // previous item's end and 13 from the next item's start.
                    newX = (int)TimeLine.TimeConverter.ConvertToDistance(newOut, nextItem.UnitSize);
                    nextItem.StartTick += newOut;
                    nextItem.Duration = nextItem.EndTick - nextItem.StartTick;
                    mPanel.Update(index - 1, index + 1, textItems);
                    UpdateText(mPanel, nextItem.ID, -newOut);
                    commandList = nextItem.UpdateReleationItem(HorizontalAlignment.Left, newX);
                    if (commandList != null && commandList.Count > 0)
                    {
                        nextTransitionItem.AddCommand(commandList);
                    }
                    break;
                case TransitionType.WIPE:
                    // Only the next item changes: its StartTick moves Out frames later, its text
                    // ClipIn drops by Out, and its related items shift right.
                    newX = (int)TimeLine.TimeConverter.ConvertToDistance(newOut, preItem.UnitSize);
                    nextItem.StartTick += newOut;
                    nextItem.Duration = nextItem.EndTick - nextItem.StartTick;
                    mPanel.Update(index - 1, index + 1, textItems);

                    UpdateText(mPanel, nextItem.ID, -newOut);
                    commandList = nextItem.UpdateReleationItem(HorizontalAlignment.Left, newX);
                    if (commandList != null && commandList.Count > 0)
                    {
                        nextTransitionItem.AddCommand(commandList);
                    }

                    break;
                default:
                    // Any other type leaves the items untouched and stores no commands.
                    return;
            }


        }

        /// <summary>
        /// 改变转场持续时间，只是当删除转场的时候调用
        /// </summary>
        /// <param name="mPanel"></param>
        /// <param name="transitionItem"></param>
        /// <param name="textItems">when given, the clips are laid out again and these text track items follow them</param>
        /// <param name="oldContent">the transition's data before an edit, when its Tag already holds the new one</param>
        public static void ChangedDuration(MediaPanel mPanel, TransitionItem transitionItem, IList<TimeLineItemControl> textItems = null, AddTransitionContent oldContent = null)
        {
            //找到转场在MediaPanel中的位置
            int index = mPanel.Children.IndexOf(transitionItem);
            // Returns without changes when the transition is not in the panel, where IndexOf gives
            // -1, or when it is the first child.
            if (index < 1)
            {
                return;
            }

            double x = 0;

            // When oldContent is passed, it is used in place of the Tag. The amounts given back
            // then match those applied, even after the Tag holds edited values.
            AddTransitionContent transitionContent = oldContent ?? transitionItem.Tag as AddTransitionContent;

            TimeLineItemControl preItem = mPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl nextItem = mPanel.Children[index + 1] as TimeLineItemControl;

            int newIn = int.Parse(transitionContent.In);
            int newOut = int.Parse(transitionContent.Out);

            switch (transitionContent.TransitionType)
            {
                //调整素材的结束时间
                case TransitionType.FADE:
                    x = (int)TimeLine.TimeConverter.ConvertToDistance(newIn, preItem.UnitSize);
                    // Reverses the FADE trim: EndTick grows back by In, and related items shift
                    // right by the same distance. Example: an EndTick trimmed from 500 to 475 by
                    // In 25 returns to 500.
                    preItem.EndTick += newIn;
                    preItem.Duration = preItem.EndTick - preItem.StartTick;
                    preItem.UpdateReleationItem(HorizontalAlignment.Right, x);
                    break;
                case TransitionType.DISSOLVE:
                    //素材A的结束延长新值的一半加上原材料就是转场后A的结束时间
                    x = (int)TimeLine.TimeConverter.ConvertToDistance(newIn, preItem.UnitSize);
                    preItem.EndTick += newIn;
                    preItem.Duration = preItem.EndTick - preItem.StartTick;
                    preItem.UpdateReleationItem(HorizontalAlignment.Right, x);

                    //素材B的开始时间缩短新值的一半就是转场后B的开始时间
                    x = (int)TimeLine.TimeConverter.ConvertToDistance(newOut, nextItem.UnitSize);
                    // The next item's StartTick moves back Out frames and its related items shift
                    // left. Its text ClipIn grows by Out, cancelling the -Out applied earlier.
                    nextItem.StartTick -= newOut;
                    nextItem.Duration = nextItem.EndTick - nextItem.StartTick;
                    nextItem.UpdateReleationItem(HorizontalAlignment.Left, -x);
                    UpdateText(mPanel, nextItem.ID, newOut);
                    break;
                case TransitionType.WIPE:
                    //素材B的开始时间缩短原材料的时间就是转场后B的开始时间
                    x = (int)TimeLine.TimeConverter.ConvertToDistance(newOut, preItem.UnitSize);
                    // WIPE only touched the next item, so only its start and text ClipIn are
                    // restored.
                    nextItem.StartTick -= newOut;
                    nextItem.Duration = nextItem.EndTick - nextItem.StartTick;
                    nextItem.UpdateReleationItem(HorizontalAlignment.Left, -x);
                    UpdateText(mPanel, nextItem.ID, newOut);
                    break;
            }

            // The items are laid out again only when textItems is given. The upper bound is
            // clamped to the last child.
            if (textItems != null)
            {
                mPanel.Update(index - 1, Math.Min(index + 1, mPanel.Children.Count - 1), textItems);
            }

            // Drops the commands stored on this transition by AppTransition.
            transitionItem.ClearCommand();
        }


        /// <summary>
        /// Builds the AddTransitionContent for a transition of tranTime between two clips. tranTime
        /// * 25, truncated to int, gives the frame total, which is split by type into In, taken
        /// from the previous clip, and Out, taken from the next. Returns null for any type other
        /// than DISSOLVE, FADE or WIPE.
        /// </summary>
        public static AddTransitionContent CreateTransitionContent(AddClipContent preClipContent, AddClipContent nextClipContent, TransitionType tranType, MaterialModel data, double tranTime, IOperatorData optData)
        {
            // EffectJson's string pairs become the Property dictionary, with object keys and
            // values.
            Dictionary<object, object> properties = data.EffectJson.ToDictionary<KeyValuePair<string, string>, object, object>(a => a.Key, v => v.Value);


            string inTime = "";
            string outTime = "";
            double pretime = 0;
            double nexttime = 0;
            switch (tranType)
            {
                case TransitionType.DISSOLVE:
                    // Example: tranTime 1.0 gives 25 frames. Integer division makes halfTime 12,
                    // so In is 12 and Out is 25 - 12 = 13.
                    int halfTime = (int)(tranTime * 25) / 2;
                    pretime = halfTime;

                    int preLen = int.Parse(preClipContent.Out) - int.Parse(preClipContent.In) + 1;
                    // A clip's length is Out - In + 1, and a share is cut to length - 1 only when
                    // it is strictly greater. Example: a previous clip with In 0 and Out 9 has
                    // length 10, so a share of 12 becomes 9, while a share of exactly 10 stays.
                    if (pretime > preLen)
                    {
                        pretime = preLen - 1;
                    }

                    inTime = pretime.ToString();


                    nexttime = (int)(tranTime * 25) - pretime;
                    int nexLen = int.Parse(nextClipContent.Out) - int.Parse(nextClipContent.In) + 1;
                    if (nexttime > nexLen)
                    {
                        nexttime = nexLen - 1;
                    }

                    outTime = nexttime.ToString();
                    break;
                case TransitionType.FADE:
                    pretime = (int)(tranTime * 25);


                    int preLen2 = int.Parse(preClipContent.Out) - int.Parse(preClipContent.In) + 1;
                    if (pretime > preLen2)
                    {
                        pretime = preLen2 - 1;
                    }

                    inTime = pretime.ToString();
                    // FADE takes frames only from the previous clip, so Out is 0.
                    outTime = "0";

                    break;
                case TransitionType.WIPE:
                    // WIPE takes frames only from the next clip, so In is 0.
                    inTime = "0";
                    nexttime = (int)(tranTime * 25);


                    int nexLen2 = int.Parse(nextClipContent.Out) - int.Parse(nextClipContent.In) + 1;
                    if (nexttime > nexLen2)
                    {
                        nexttime = nexLen2 - 1;
                    }

                    outTime = nexttime.ToString();

                    break;
                default:
                    return null;
            }

            // BeginTime and EndTime are Item2 - 25 and Item2 + 20, where Item2 comes from
            // GetInOutInTrack for the previous clip among the logged videos. Both track IDs come
            // from the previous clip, and Duration keeps tranTime unconverted.
            Tuple<int, int> intuOut = ClipHelper.GetInOutInTrack(preClipContent,optData.Logs._videos);
            return new AddTransitionContent
            {
                TrackID = preClipContent.TrackID,
                In = inTime,
                Out = outTime,
                Index_A = preClipContent.Index,
                Index_B = nextClipContent.Index,
                Title = data.EffectName,
                TrackID_A = preClipContent.TrackID,
                TrackID_B = preClipContent.TrackID,
                TrackType = TransitionCategory.VIDEO,
                Property = properties,
                RawModel = data,
                TransitionType = tranType,
                BeginTime = intuOut.Item2-25,
                EndTime = intuOut.Item2 + 20,
                ClipAID = preClipContent.ID,
                ClipBID = nextClipContent.ID,
                Duration = tranTime
            };
        }


        /// <summary>
        /// 计算转场时间
        /// </summary>
        /// <returns></returns>
        public static void CalcuateTransition(TimeLineItemControl itemControl, ref int newIn, ref int newOut)
        {
            // Offsets an item's in and out frames by the transitions next to it. A preceding
            // DISSOLVE or WIPE lowers newIn by its Out, and a following FADE or DISSOLVE raises
            // newOut by its In. Transitions whose ContainElement is false, and other types, leave
            // the values as passed.
            MediaPanel mPanel = VisualHelper.FindVisualParent<MediaPanel>(itemControl);
            int index = mPanel.Children.IndexOf(itemControl);
            if (index > 0)
            {
                TransitionItem priorView = mPanel.Children[index - 1] as TransitionItem;
                if (priorView != null)
                {
                    if (priorView.ContainElement)
                    {
                        AddTransitionContent transitionContent = priorView.Tag as AddTransitionContent;
                        switch (transitionContent.TransitionType)
                        {
                            case TransitionType.DISSOLVE:
                            case TransitionType.WIPE:
                                // Example: newIn 100 with a preceding DISSOLVE of Out 13 becomes
                                // 87. With a following FADE of In 25, newOut 300 becomes 325.
                                newIn = newIn - int.Parse(transitionContent.Out);
                                break;
                        }
                    }

                }

            }

            // Children[index + 1] is read without a range check, so the item is expected to have a
            // child after it.
            TransitionItem nextView = mPanel.Children[index + 1] as TransitionItem;
            if (nextView != null)
            {
                if (nextView.ContainElement)
                {
                    AddTransitionContent transitionContent = nextView.Tag as AddTransitionContent;
                    switch (transitionContent.TransitionType)
                    {
                        case TransitionType.FADE:
                            newOut = newOut + int.Parse(transitionContent.In);
                            break;
                        case TransitionType.DISSOLVE:
                            newOut = newOut + int.Parse(transitionContent.In);
                            break;
                    }
                }
            }
        }

        public static void GetTransitionFrame(TimeLineItemControl itemControl, ref int inFrame, ref int outFrame)
        {
            // Unlike CalcuateTransition, this sets the values instead of offsetting them. inFrame
            // becomes the preceding DISSOLVE or WIPE transition's Out, and outFrame the following
            // FADE or DISSOLVE transition's In. With no such neighbour, the ref values stay as
            // passed.
            MediaPanel mPanel = VisualHelper.FindVisualParent<MediaPanel>(itemControl);
            int index = mPanel.Children.IndexOf(itemControl);
            if (index > 0)
            {
                TransitionItem priorView = mPanel.Children[index - 1] as TransitionItem;
                if (priorView != null)
                {

                    if (priorView.ContainElement)
                    {
                        AddTransitionContent transitionContent = priorView.Tag as AddTransitionContent;
                        // A Tag that is not an AddTransitionContent leaves inFrame unchanged.
                        if (transitionContent != null)
                        {
                            double frameLen = TimeConverter.ConverterToFrame(transitionContent.Duration);
                            
                            switch (transitionContent.TransitionType)
                            {
                                case TransitionType.DISSOLVE:
                                    inFrame = int.Parse(transitionContent.Out);
                                    break;
                                case TransitionType.WIPE:
                                    inFrame = int.Parse(transitionContent.Out);
                                    break;
                            }
                        }
                    }

                }
            }

            // As in CalcuateTransition, a child after the item is expected here.
            TransitionItem nextView = mPanel.Children[index + 1] as TransitionItem;
            if (nextView != null)
            {
                if (nextView.ContainElement)
                {
                    AddTransitionContent transitionContent = nextView.Tag as AddTransitionContent;
                    if (transitionContent != null)
                    {
                        double frameLen = TimeConverter.ConverterToFrame(transitionContent.Duration);
                       
                        switch (transitionContent.TransitionType)
                        {
                            case TransitionType.FADE:
                                outFrame = int.Parse(transitionContent.In);
                                
                                break;
                            case TransitionType.DISSOLVE:
                                outFrame = int.Parse(transitionContent.In);
                               
                                break;
                        }
                    }
                }
            }
        }
    }
}
