/*
 * Keeps the list of selected timeline items for one panel and keeps each item's IsSelected flag in
 * step with membership in that list. Single select, ctrl-add, remove, clear and select-all all
 * edit the same lazily created list. After most changes, RefreshSelectedItem sends the selected
 * timeline items and the play line's start time through MessengerHelper, then asks the play line
 * to send its tool message. Between BeginDragSelection and EndDragSelection, AddToSelection skips
 * that refresh, so a drag produces one refresh when it ends. RefreshSelectedItem reaches the play
 * line by casting the constructor's panel to TimeLinePanel.
 */
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SelneTro.StoryTimeline.Extensions;

namespace SelneTro.StoryTimeline.TimeLine.Selector
{
    public class SelectionService
    {        
        /// <summary>
        /// Determines whether [is drag selection].
        /// </summary>
        private bool isDragSelection;

        private Panel parentPanel;

        /// <summary>
        /// Created on the first read of CurrentSelection, so callers never see null.
        /// </summary>
        private List<ISelectable> currentSelection;

        /// <summary>
        /// 当前选中项
        /// </summary>
        public List<ISelectable> CurrentSelection
        {
            get
            {
                if (currentSelection == null)
                {
                    currentSelection = new List<ISelectable>();
                }
                return currentSelection;
            }
        }

        /// <summary>
        /// 选择服务构造函数
        /// </summary>
        /// <param name="panel"></param>
        public SelectionService(Panel panel)
        {
            parentPanel = panel;
        }

        /// <summary>
        /// 开始拖动选择
        /// </summary>
        public void BeginDragSelection()
        {
            // A second Begin without an End changes nothing.
            if (!isDragSelection)
            {
                isDragSelection = true;
            }
        }

        /// <summary>
        /// 结束拖动选择
        /// </summary>
        public void EndDragSelection()
        {
            // The refresh runs only when a drag was active, so End without Begin sends nothing.
            if (isDragSelection)
            {
                isDragSelection = false;
                RefreshSelectedItem();
            }
        }

        /// <summary>
        /// 选择项
        /// </summary>
        /// <param name="item">选择项</param>
        /// <returns>选择项是否成功</returns>
        internal bool SelectItem(ISelectable item)
        {
            SingleSelection(item);
            // SingleSelection always ends by adding the item, so this reports whether the item is
            // now in the list.
            return CurrentSelection.Contains(item);
        }

        /// <summary>
        /// The flag is set even when the item is already in the list, but UpdateSelectedReleation
        /// runs only for newly added items. The method always returns true.
        /// </summary>
        internal bool AddToSelection(ISelectable item)
        {
            //ctrl选择
            item.IsSelected = true;
            //当前选中的资源里不包含则添加，更新轨道选中
            if (!CurrentSelection.Contains(item))
            {
                CurrentSelection.Add(item);
                item.UpdateSelectedReleation();
            }
            //刷新选择
            if (!isDragSelection)
            {
                RefreshSelectedItem();
            }

            return true;
        }

        /// <summary>
        /// 刷新属性面板
        /// ctrl选择若存在则移除
        /// </summary>
        /// <param name="item"></param>
        internal void RemoveFromSelection(ISelectable item)
        {
            // The refresh runs even when the item was not in the list.
            item.IsSelected = false;//卡片选中取消
            CurrentSelection.Remove(item);//从当前选中集合里移除卡片
            RefreshSelectedItem();//刷新属性面板
        }

        /// <summary>
        /// 清除选择
        /// </summary>
        internal void ClearSelection()
        {
            // Flags are cleared before the list is emptied, while the items can still be reached.
            CurrentSelection.ForEach(item =>
            {
                item.IsSelected = false;
            });
            CurrentSelection.Clear();
            RefreshSelectedItem();
        }

        internal void SingleSelection(ISelectable item)
        {
            // Walks backward so RemoveAt does not shift entries not yet visited, and keeps the
            // chosen item in place. For example, [A,B,C] with B chosen: i=2 removes C, i=1 keeps
            // B, i=0 removes A, leaving [B].
            for (int i = CurrentSelection.Count - 1; i >= 0; i--)
            {
                if (CurrentSelection[i] != item)
                {
                    CurrentSelection[i].IsSelected = false;
                    CurrentSelection.RemoveAt(i);
                }
            }
            AddToSelection(item);
        }

        private void RefreshSelectedItem()
        {
            // Only ITimeLineItem entries are sent; other ISelectable entries stay selected but are
            // not reported.
            var list = CurrentSelection.OfType<ITimeLineItem>().ToList();
            TimeLinePlayItem playItem = (parentPanel as TimeLinePanel).GetPlayLine();
            MessengerHelper.Send(TimeLineTokenType.SetTimelineSelectItem, Tuple.Create(list, playItem.StartTime));
            playItem.SendToolMessage();
        }

        internal void SelectAll()
        {
            // ClearSelection sends one refresh with an empty list. The items added afterwards get
            // no refresh and no UpdateSelectedReleation call.
            ClearSelection();
            CurrentSelection.AddRange(parentPanel.Children.OfType<ISelectable>());
            CurrentSelection.ForEach(item =>
            {
                item.IsSelected = true;
            });
        }

        /// <summary>
        /// 获取同组卡片集合
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal IList<ISelectable> GetSelectedMembers(ISelectable item)
        {
            // For a TimeLineItemControl, scans each Border child whose Child is a non-empty Panel
            // and collects the controls whose ParentID equals the item's ID, skipping AudioEffect
            // items. Any other item yields an empty list.
            IList<ISelectable> members = new List<ISelectable>();
            if (item is TimeLineItemControl timeLineItemControl)
            {
                foreach (Border f in parentPanel.Children.OfType<Border>())
                {
                    if (!(f.Child is Panel panel) || panel.Children.Count <= 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        var timeLineItem = panel.Children[i] as TimeLineItemControl;
                        if (timeLineItem.ParentID != timeLineItemControl.ID || timeLineItem.TimeLineItemType == TimeLineItemType.AudioEffect)
                        {
                            continue;
                        }
                        members.Add(timeLineItem);
                    }
                }
            }
            return members;
        }
    }
}
