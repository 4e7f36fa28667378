/*
 * Base for undoable trims of one timeline item at its left or right edge. Execute rescales the
 * stored distance to the item's current unit size and lets the subclass trim. It then stores the
 * signed amount actually trimmed in realChanged and converts that amount back into a distance.
 * UnExecute trims by the negated distance, and both may then seek to the trimmed edge.
 */
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public abstract class TrimCommandBase : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;
        protected TimeLineItemPanel parentPanel;
        private TimeLineItemControl itemControl;
        private HorizontalAlignment horizontalAlignment;
        private bool isRefreshSeek = true;
        protected double changed;
        private double unitSize;
        protected double realChanged;

        public double RealChanged
        {
            get
            {
                return changed;
            }
        }

        public bool IsRefreshSeek
        {
            set
            {
                isRefreshSeek = value;
            }
        }

        public TrimCommandBase(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            this.timeLinePanel = timeLinePanel;
            this.parentPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
            this.itemControl = itemControl;
            this.horizontalAlignment = alignment;
            this.changed = changed;
            // Unit size at construction. Execute and UnExecute scale the stored distance by
            // current over initial unit size, e.g. a distance of 10 recorded at 2 becomes 20 when
            // the item's unit size is 4.
            this.unitSize = this.itemControl.UnitSize;
        }

        public void Execute()
        {
            double unitSize = this.itemControl.UnitSize;
            double changedTime = this.changed * (unitSize / this.unitSize);
            double retValue = this.Execute(this.itemControl, this.horizontalAlignment, changedTime);
            // The sign follows the requested direction, while the magnitude comes from what the
            // subclass reports.
            if (this.changed < 0)
            {
                realChanged = -Math.Abs(retValue);
            }
            else
            {
                realChanged = Math.Abs(retValue);
            }
            // For a left-edge trim the returned time is negated before conversion, so the stored
            // distance has the opposite sign to it.
            if (this.horizontalAlignment == HorizontalAlignment.Left)
            {
                this.changed = TimeConverter.ConvertToDistance(-retValue, timeLinePanel.UnitSize);
            }
            else
            {
                this.changed = TimeConverter.ConvertToDistance(retValue, timeLinePanel.UnitSize);
            }
            if (isRefreshSeek)
            {
                this.RefreshSeek();
            }
        }

        private void RefreshSeek()
        {
            // A left trim seeks to the item's first frame, a right trim to its last frame, start
            // plus duration minus one, truncated to int.
            if (this.horizontalAlignment == HorizontalAlignment.Left)
            {
                timeLinePanel.Seek((int)itemControl.StartTime, true);
            }
            else
            {
                timeLinePanel.Seek((int)(itemControl.StartTime + itemControl.Duration - 1), true);
            }
        }

        public void UnExecute()
        {
            double unitSize = this.itemControl.UnitSize;
            double changedTime = this.changed * (unitSize / this.unitSize);
            this.UnExecute(this.itemControl, this.horizontalAlignment, -changedTime);
            if (isRefreshSeek)
            {
                this.RefreshSeek();
            }
        }

        protected abstract double Execute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed);

        protected abstract void UnExecute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed);
    }
}
