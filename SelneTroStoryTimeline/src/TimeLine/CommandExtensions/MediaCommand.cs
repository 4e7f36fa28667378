/*
 * Undoable commands that trim media items on the timeline, plus two commands that group other
 * commands. Each trim command makes its edit through a MediaUnitity bound to the media panel. It
 * then brings dependent state back into line: it rebuilds video-panel commands, refreshes text and
 * animation at the item's end, or updates the related item according to its type. Finally it
 * recomputes start times or positions. Some steps produce a CommandModel, which is passed to the
 * CommandFactory singleton. MultCommand and ReleationMultCommand let follow-up changes be undone
 * as one unit; they differ only in the order in which they undo.
 */
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Text;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// Trims one media item by a given amount at one edge, then resynchronises video commands, text
    /// and animation, and start times in both directions.
    /// </summary>
    public class MediaTrimCommand : TrimCommandBase
    {
        private MediaUnitity unitity;
        /// <summary>
        /// Wraps the commands returned by UpdateVideo during Execute, so that UnExecute can reverse
        /// them; it is cleared after use.
        /// </summary>
        private IExecuteCommand videoCommand;

        public MediaTrimCommand(TimeLinePanel timeLinePanel,
            TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
            : base(timeLinePanel, itemControl, alignment, changed)
        {

            // If the parent panel is not a MediaPanel, the cast yields null and MediaUnitity
            // receives null.
            var mPanel = this.parentPanel as MediaPanel;
            this.unitity = new MediaUnitity(mPanel);
        }

        protected override double Execute(TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
        {
            var eff=this.unitity.Trim(itemControl,alignment,changed);
            // UpdateVideo returns the video-panel changes caused by the trim. They are kept only
            // when the list is non-empty, so videoCommand stays null when there is nothing to
            // reverse.
            var cList = this.timeLinePanel.GetVideoPanel().UpdateVideo();
            if (cList != null && cList.Count > 0)
            {
                videoCommand = new MultCommand(cList);
            }

            // Targets the last unit inside the trimmed item. For example, StartTime 100 and
            // Duration 50 give 149, not 150, which would already be past the item.
            var time = itemControl.StartTime+itemControl.Duration-1;
            TextUpdate tUnitity = new TextUpdate(parentPanel.GetTimeLinePanel());
            // The text update is only forwarded when it carries JSON content; an empty model is
            // dropped.
            var commandModel = tUnitity.UpdateTextAndAnimation(time);
            if (commandModel != null && commandModel.JsonContentList.Count > 0)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
            }

            // Runs last so that start times are recomputed after both the trim and the dependent
            // updates.
            this.timeLinePanel.GetVideoPanel().UpdateAllStartTime();
            return eff;
        }

        protected override void UnExecute(TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
        {
            // Undo uses the same Trim call with the arguments it receives. The video commands are
            // then reversed and the same end-of-item text refresh runs again.
            this.unitity.Trim(itemControl,alignment, changed);
            if (this.videoCommand != null)
            {
                this.videoCommand.UnExecute();
                this.videoCommand = null;
            }

            var time = itemControl.StartTime + itemControl.Duration - 1;
            TextUpdate tUnitity = new TextUpdate(parentPanel.GetTimeLinePanel());
            var commandModel = tUnitity.UpdateTextAndAnimation(time);
            if (commandModel != null && commandModel.JsonContentList.Count > 0)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
            }
            this.timeLinePanel.GetVideoPanel().UpdateAllStartTime();
        }
    }

    /// <summary>
    /// Trims an item that is related to a media trim. Undo restores a snapshot rather than trimming
    /// back.
    /// </summary>
    public class MediaTrimReleationCommand : TrimCommandBase
    {
        private MediaUnitity unitity;
        /// <summary>
        /// These fields snapshot the item's position when the command is built, so that UnExecute
        /// can restore it exactly.
        /// </summary>
        private double startTick;
        private double endTick;
        private double startTime;
        private double left;
        private double srcChanged;
        public MediaTrimReleationCommand(TimeLinePanel timeLinePanel,
            TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
            : base(timeLinePanel, itemControl, alignment, changed)
        {
            
            var mPanel = this.timeLinePanel.GetMediaPanel();
            this.unitity = new MediaUnitity(mPanel);
            this.startTick = itemControl.StartTick;
            this.endTick = itemControl.EndTick;
            this.startTime = itemControl.StartTime;
            this.left = itemControl.Left;
            this.srcChanged = changed;
        }

        protected override double Execute(TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
        {
            // Uses the amount captured at construction rather than the changed parameter, so every
            // redo applies the original amount.
            var eff = this.unitity.TrimReleation(itemControl, alignment, this.srcChanged);
            this.Update(itemControl);
            this.timeLinePanel.RefreshPosition();
            return eff;
        }

        /// <summary>
        /// Brings the item's own data in line with its new extent. Animation, text and media-video
        /// items each use their own helper, and every other type is left alone. Only the text path
        /// produces a CommandModel for the CommandFactory.
        /// </summary>
        private void Update(TimeLineItemControl itemControl)
        {
            switch (itemControl.TimeLineItemType)
            {
                case EnumType.TimeLineItemType.Animation:
                    AnimationUnitity aUnitity = new AnimationUnitity(timeLinePanel);
                    aUnitity.UpdateAnimation(itemControl);
                    break;
                case EnumType.TimeLineItemType.Text:
                    TextUpdate tUnitity = new TextUpdate(timeLinePanel);
                    var command=tUnitity.GetUpdateCommand(itemControl);
                    if (command != null)
                    {
                        SingletonBase<CommandFactory>.Instance.AddCommand(command);
                    }
                    break;
                case EnumType.TimeLineItemType.MediaVideo:
                    var mvUnitity = new MediaVideoUnitity(timeLinePanel);
                    mvUnitity.UpdateMediaVideo(itemControl);
                    break;
                default: break;
            }
        }
        protected override void UnExecute(TimeLineItemControl itemControl, System.Windows.HorizontalAlignment alignment, double changed)
        {
            itemControl.StartTick = this.startTick;
            itemControl.EndTick = this.endTick;
            // Duration is derived from the restored ticks. For example, ticks 20 and 80 give 60.
            itemControl.Duration = this.endTick - this.startTick;
            itemControl.StartTime = this.startTime;
            itemControl.Left = this.left;
            this.Update(itemControl);
            this.timeLinePanel.RefreshPosition();
        }
    }

    /// <summary>
    /// Applies new in and out points to a media item in one step, shifts its related items by the
    /// resulting length change, and rebuilds video commands. The timeline then seeks to the item's
    /// start.
    /// </summary>
    public class MediaQucikTrimCommand : IExecuteCommand
    {
        private MediaUnitity unitity;
        private TimeLinePanel timeLinePanel;
        private TimeLineItemPanel parentPanel;
        private TimeLineItemControl itemControl;
        /// <summary>
        /// The requested in and out points. srcIn and srcOut hold the item's ticks before the
        /// change, for undo.
        /// </summary>
        private int newIn;
        private int newOut;
        private  double unitSize;
        private IExecuteCommand videoCommand;
        private List<IExecuteCommand> commandList;
        private double srcIn;
        private double srcOut;
        
        public MediaQucikTrimCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, int newIn, int newOut)
        {
            this.timeLinePanel =    timeLinePanel;
            this.parentPanel = this.timeLinePanel.GetMediaPanel();
            this.itemControl = itemControl;
            this.newIn = newIn;
            this.newOut = newOut;
            this.srcIn = this.itemControl.StartTick;
            this.srcOut= this.itemControl.EndTick;
            this.unitSize = this.itemControl.UnitSize;
            var mPanel = parentPanel as MediaPanel;
            this.unitity = new MediaUnitity(mPanel); 
        }

        public void Execute()
        {
            // Duration is read before SaveQucikTrim so the length change can be measured. For
            // example, 300 before and 250 after give an offset of -50.
            var srcDuration = this.itemControl.Duration;
            unitity.SaveQucikTrim(this.itemControl, this.newIn, this.newOut);
            double offset = this.itemControl.Duration - srcDuration;
            MediaItem mediaItem = this.itemControl as MediaItem;
            if (mediaItem != null)
            {
                // Related items are trimmed at the right edge by the offset. The returned commands
                // are kept so that UnExecute can reverse them; non-media items get no relation
                // trim.
                commandList = mediaItem.TrimReleation(this.timeLinePanel, System.Windows.HorizontalAlignment.Right, offset);
            }
            var cList = this.timeLinePanel.GetVideoPanel().UpdateVideo();
            if (cList != null && cList.Count > 0)
            {
                videoCommand = new MultCommand(cList);
            }
         
            // StartTime is truncated to int for the seek.
            this.timeLinePanel.Seek((int)this.itemControl.StartTime, true);
            this.parentPanel.UpdateAllStartTime();
        }
       

        public void UnExecute()
        {
            // The original ticks are cast to int, so any fractional part is dropped. Relation
            // commands are then undone in list order, followed by the video command.
            this.unitity.UnSaveQucikTrim(this.itemControl, (int)this.srcIn, (int)this.srcOut);
            if (this.commandList != null)
            {
                foreach (var command in this.commandList)
                {
                    command.UnExecute();
                }
            }
            if (this.videoCommand != null)
            {
                this.videoCommand.UnExecute();
                this.videoCommand = null;
            }

            this.timeLinePanel.Seek((int)this.itemControl.StartTime, true);
            this.parentPanel.UpdateAllStartTime();
        }

      
    }

    /// <summary>
    /// Runs a list of commands as one. Execute goes front to back and UnExecute goes back to front,
    /// so later commands are undone first. Null entries are skipped.
    /// </summary>
    class MultCommand : IExecuteCommand
    {
        private IList<IExecuteCommand> commandList;
        public IList<IExecuteCommand> CommanadList
        {
            get
            {
                return commandList;
            }
        }
        public MultCommand()
        {
            this.commandList = new List<IExecuteCommand>();
        }

        /// <summary>
        /// Keeps the given list reference, so a later Add goes into the caller's list object.
        /// </summary>
        public MultCommand(IList<IExecuteCommand> commandList)
        {
            this.commandList = commandList;
        }
        public void Add(IExecuteCommand command)
        {
            this.commandList.Add(command);
        }

        public void Execute()
        {
            if (commandList != null)
            {
                foreach (var item in commandList)
                {
                    if (item != null)
                    {
                        item.Execute();
                    }
                }
            }
        }

        public void UnExecute()
        {
            if (commandList != null)
            {
                // Reverse order means each command is undone after every command that was executed
                // after it.
                for (int i = commandList.Count - 1; i >= 0; i--)
                {
                    var item = commandList[i];
                    if (item != null)
                    {
                        item.UnExecute();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same grouping as MultCommand, except that UnExecute also walks the list front to back rather
    /// than in reverse.
    /// </summary>
    class ReleationMultCommand : IExecuteCommand
    {
        private IList<IExecuteCommand> commandList;
        public IList<IExecuteCommand> CommanadList
        {
            get
            {
                return commandList;
            }
        }
        public ReleationMultCommand()
        {
            this.commandList = new List<IExecuteCommand>();
        }

        public ReleationMultCommand(IList<IExecuteCommand> commandList)
        {
            this.commandList = commandList;
        }
        public void Add(IExecuteCommand command)
        {
            this.commandList.Add(command);
        }
        public void Execute()
        {
            if (commandList != null)
            {
                foreach (var item in commandList)
                {
                    if (item != null)
                    {
                        item.Execute();
                    }
                }
            }
        }

        public void UnExecute()
        {
            if (commandList != null)
            {
                foreach (var item in commandList)
                {
                    if (item != null)
                    {
                        item.UnExecute();
                    }
                }
            }
        }
    }
}
