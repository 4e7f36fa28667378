/*
 * Undoable commands for text items on the timeline: add, add with a text effect, delete, split and
 * move. A first Execute builds the change through a text helper and records what it needs, such as
 * the new item and its index in the parent panel. A later Execute, as a redo, reinserts or
 * reapplies from those records. Reinsertions and splits yield CommandModel objects, which are
 * passed to the CommandFactory singleton when they have JSON content. Moves store target times
 * rather than pixel positions and convert them to locations when they run. Undo deletes, merges or
 * moves items back from the saved values.
 */
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Text;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// Adds a media item carrying a text effect at a panel index. It removes a filled transition
    /// just before that slot first, and on its first run opens the text editor.
    /// </summary>
    class AddTextEffectCommand : IExecuteCommand
    {
        protected TimeLineItemPanel timeLineItemPanel;
        protected TimeLinePanel timeLinePanel;
        private int index;
        private Models.MaterialModel model;
        TimeLineItemControl mItem;
        TimeLineItemControl textItem;
        private TextUnitity unitity;
        private MediaUnitity mUnitity;
        private List<IExecuteCommand> trimTextList;
        private DeleteTransitionCommand command;
        /// <summary>
        /// Set to false after the first successful add, so the editor messages are sent only once
        /// and not on redo.
        /// </summary>
        private bool first=true;
        public AddTextEffectCommand(TimeLineItemPanel parentPanel,
            Models.MaterialModel model, int index)
        {
            this.timeLineItemPanel = parentPanel;
            this.model = model;
            this.index = index;
            this.timeLinePanel = this.timeLineItemPanel.GetTimeLinePanel();
            this.unitity = new TextUnitity(this.timeLineItemPanel);
            this.mUnitity = new MediaUnitity(this.timeLinePanel);
        }
        public void Execute()
        {
            if (first)
            {
                MessengerHelper.Send(TimeLineTokenType.CloseEdit, false);
            }
            // Only a TransitionItem directly before the insertion index, and only one whose
            // ContainElement is true, is deleted. The delete command is kept so that UnExecute can
            // restore the transition.
            if (index > 0)
            {
                var trans = this.timeLineItemPanel.Children[index - 1] as TransitionItem;
                if (trans != null && trans.ContainElement)
                {
                    this.command=new DeleteTransitionCommand(this.timeLineItemPanel, new List<TimeLineItemControl>() { trans });
                    this.command.Execute();
                }
            }
            // The result pairs the media item (Item1) with its text item (Item2). A null result
            // leaves both fields unset, so UnExecute will not delete anything.
            var result = unitity.AddTextEffect(model, index);
            if (result != null)
            {
                mItem = result.Item1;
                textItem = result.Item2;
                // Collects text-rule updates caused by the insertion, so that UnExecute can
                // reverse them.
                this.trimTextList = TextRuleUtil.GetTextUpdateCommand(timeLinePanel,null);
                if (first)
                {
                    MessengerHelper.Send(TimeLineTokenType.CloseEdit, false);
                    AddClipContent addClip = mItem.Tag as AddClipContent;
                    AddFilterContent services = textItem.Tag as AddFilterContent;
                    string text = (textItem as TextItem).HtmlFile;
                    // Sends the edit request with the timeline operator, the clip content, the
                    // filter ID and the text's HTML file.
                    MessengerHelper.Send(TimeLineTokenType.TextEdit, Tuple.Create(this.timeLinePanel.Operator, addClip, services.ID, text));
                    first = false;
                }
            }
        }

        public void UnExecute()
        {
            
            // Undo goes roughly in reverse order: it deletes the text and its media item, reverses
            // the text-rule updates, and finally restores any deleted transition.
            if (textItem != null && mItem != null)
            {
                this.unitity.DeleteText(textItem);
                this.mUnitity.DeleteMediaList(new List<TimeLineItemControl>() { mItem });
                textItem = null;
                mItem = null;
            }
            if (this.trimTextList != null)
            {
                foreach (var command in trimTextList)
                {
                    command.UnExecute();
                }
                trimTextList = null;
            }
            if (command != null)
            {
                this.command.UnExecute();
            }
        }
    }

    /// <summary>
    /// Adds a text item at a time with a duration. Redo reinserts the same item object at the index
    /// recorded on the first run.
    /// </summary>
    class AddTextCommand : IExecuteCommand
    {
        private TextPanel textPanel;
        private MaterialModel model;
        private int time;
        private int duration;
        private int index;
        private IAdd addText;
        private IDelete deleteText;
        private TimeLineItemControl textItem;
        public AddTextCommand(TimeLineItemPanel textPanel,
           MaterialModel model, int time,int duration)
        {
            this.textPanel = textPanel as TextPanel;
            this.model = model;
            this.time = time;
            this.duration = duration;
            this.addText = new TextAdd(textPanel);
            this.deleteText = new TextDelete();
        }
        public void Execute()
        {

            if (textItem == null)
            {
                // First run: the item is created and its index in its parent panel is recorded for
                // later redo. If no parent panel is found, the index stays at 0.
                textItem = addText.Add(model, time, duration);
                if (textItem != null)
                {
                    var parent = VisualHelper.FindVisualParent<TimeLineItemPanel>(textItem);
                    if (parent != null)
                    {
                        this.index = parent.Children.IndexOf(textItem);
                     
                    }
                }
            }
            else
            {
                // Redo path: the existing item is re-added at the saved index, and any resulting
                // model is forwarded.
                var commandModel = addText.Add(this.textPanel, this.textItem, index);
                if (commandModel != null && commandModel.JsonContentList.Count > 0)
                {
                    SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
                }
            }
        }

        public void UnExecute()
        {
            if (textItem != null)
            {
                // Deleted without the batch flag because only one item is removed.
                this.deleteText.Delete(new List<TimeLineItemControl>() { textItem },false);
            }
        }
    }

    class DeleteTextCommand : CommandDeleteBase
    {
        TimeLineItemPanel parentPanel;
        /// <summary>
        /// The batch flag is set only when more than one item is deleted.
        /// </summary>
        public DeleteTextCommand(TimeLineItemPanel textPanel, List<TimeLineItemControl> itemList
           ) :
            base(itemList, itemList.Count > 1)
        {
            this.parentPanel = textPanel;
        }

        protected override IAdd GetAddUnitity()
        {
            return new TextAdd(this.parentPanel);
        }

        protected override IDelete GetDeleteUnity()
        {
            return new TextDelete();
        }
    }

    /// <summary>
    /// Base for delete commands that can be undone by re-adding the deleted items. Subclasses
    /// supply the add and delete helpers.
    /// </summary>
    public abstract class CommandDeleteBase : IExecuteCommand
    {
        private IAdd addUnitity;
        private IDelete deleteUnity;
        private List<Tuple<TimeLineItemPanel, int, TimeLineItemControl>> itemControlList;
        private bool isBatch;
        public CommandDeleteBase(List<TimeLineItemControl> itemList,bool isBatch)
        {
            this.isBatch = isBatch;
            // Both abstract factories are invoked here, during base construction, before any
            // derived constructor body runs.
            this.deleteUnity = this.GetDeleteUnity();
            this.addUnitity = this.GetAddUnitity();
            var arrTxt = new List<Tuple<TimeLineItemPanel, int, TimeLineItemControl>>();
            // Records each item's parent panel and its index in that panel at construction time. A
            // second occurrence of the same item reference is ignored.
            foreach (var item in itemList)
            {
                var parent = VisualHelper.FindVisualParent<TimeLineItemPanel>(item);
                int index = parent.Children.IndexOf(item);
                if (!arrTxt.Exists(t => t.Item3 == item))
                {
                    arrTxt.Add(Tuple.Create(parent, index, item));
                }
            }
            // Sorts by recorded index in ascending order. For example, items at 5 and 2 become 2
            // then 5, so UnExecute hands them to Add in that order.
            var queryText = from objDic in arrTxt
                            orderby objDic.Item2
                            select objDic;
            this.itemControlList = queryText.ToList();


        }
        protected abstract IDelete GetDeleteUnity();
        protected abstract IAdd GetAddUnitity();
        public void Execute()
        {
            if (this.itemControlList != null)
            {
                // Only the controls are deleted; the panels and indexes stay stored for undo.
                var itemControlListAll = this.itemControlList.Select(t => t.Item3).ToList();
                if (itemControlListAll != null && itemControlListAll.Count > 0)
                {
                    this.deleteUnity.Delete(itemControlListAll, this.isBatch);
                }
            }
        }

        public void UnExecute()
        {
            if (this.itemControlList != null)
            {
                // Re-adds every recorded item with its panel and index. The returned model is
                // forwarded only when it has JSON content.
                var commandModel = this.addUnitity.Add(this.itemControlList,false);
                if (commandModel != null && commandModel.JsonContentList.Count > 0)
                {
                    SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
                }
            }

        }
    }

    /// <summary>
    /// Splits a text item at a time into two items. Redo reapplies the split to the same pair and
    /// reinserts the second item at its recorded index.
    /// </summary>
    public class SplitTextCommand : IExecuteCommand
    {
        private TimeLineItemPanel textPanel;
        private TimeLineItemControl textItem;
        private double currentTime;
        private TimeLineItemControl newItem;
        private bool isAllow;
        private ISplit splitUnitity;
        private IAdd addUnitity;
        private IDelete deleteUnitity;
        private TimeLineItemPanel newTextPanel;
        private int index;
        public SplitTextCommand(TimeLineItemPanel mPanel, TimeLineItemControl tItem, double currentTime
           , bool isAllow)
        {
            this.textPanel = mPanel;
            this.textItem = tItem;
            this.currentTime = currentTime;
            this.isAllow = isAllow;
            this.splitUnitity = new TextSplit(isAllow);
            this.addUnitity = new TextAdd(mPanel);
            this.deleteUnitity = new TextDelete();
        }

        public void Execute()
        {
            if (newItem == null)
            {
                // First run: the split returns the new item, or null when no split happened. The
                // new item's parent panel and index are recorded for redo.
                newItem = splitUnitity.Split(textItem, this.currentTime);
                if (newItem != null)
                {
                    this.newTextPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(newItem);
                    this.index = newTextPanel.Children.IndexOf(newItem);
                }
            }
            else
            {
                // Redo merges the JSON of the split and of the reinsertion into one model, so only
                // one command is forwarded.
                CommandModel model = new CommandModel();
                var splitCommandModel = splitUnitity.Split(this.textItem, this.newItem, this.currentTime);
                if(splitCommandModel!=null){  
                    model.Add(splitCommandModel.JsonContentList);
                }
                var addCommandModel = addUnitity.Add(this.newTextPanel, this.newItem,index);
                if (addCommandModel != null)
                {
                    model.Add(addCommandModel.JsonContentList);
                }
                if (model.JsonContentList.Count > 0)
                {
                    SingletonBase<CommandFactory>.Instance.AddCommand(model);
                }
            }
        }


        public void UnExecute()
        {
            if (newItem != null)
            {
                // Merge comes before delete, so the original item takes back the second part
                // before that part is removed.
                this.splitUnitity.Merge(this.textItem, newItem);
                this.deleteUnitity.Delete(new List<TimeLineItemControl>() { newItem },false);
            }
        }
    }

    /// <summary>
    /// Moves a text item from one panel to another under a different media item. Undo moves it back
    /// under the media item it belonged to before.
    /// </summary>
    public class MoveTextCommand : IExecuteCommand
    {
        private TimeLineItemPanel srcPanel;
        private TimeLineItemPanel desPanel;
        private IExecuteCommand deleteCommand;
        private IExecuteCommand addCommand;
        private Guid srcParentID;
        private TimeLineItemControl textItem;
        private TimeLineItemControl oldMItem;
        private TimeLineItemControl mItem;
        private int ClipIn;
        private double startTick;
        private double duration;
        private double srcLeft;
        private double newLeft;
        
        private TimeLinePanel timeLinePanel;
        private double startTime;
        private double moveTime;
        public MoveTextCommand(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl textItem,TimeLineItemControl mItem, double newLeft)
        {
            this.srcPanel = srcPanel;
            this.desPanel = desPanel;
            this.srcParentID = textItem.ParentID;
            var tPanel = this.srcPanel.GetTimeLinePanel();
            var textService = textItem.Tag as AddFilterContent;
            this.ClipIn = textService.ClipIn;
            this.startTick = textItem.StartTick;
            this.duration = textItem.Duration;
            this.deleteCommand = new DeleteTextCommand(srcPanel, new List<TimeLineItemControl>() { textItem });
            this.textItem = textItem;
            this.oldMItem = tPanel.GetMediaPanel().GetMediaItemByID(textItem.ParentID);
            this.mItem = mItem;
            this.timeLinePanel = this.srcPanel.GetTimeLinePanel();
            // The target left is stored as a time, so Execute recomputes the pixel position from
            // the panel's mapping at the moment it runs.
            double time = 0;
            tPanel.CalcuateStartTime(newLeft, ref time);
            this.moveTime = time;
            this.startTime = this.textItem.StartTime;


        }
        public void Execute()
        {
            // The moved text starts with a ClipIn of 0 and a TextMove with zero in point and start
            // tick. UnExecute restores the saved ClipIn and start tick.
            var textService = textItem.Tag as AddFilterContent;
            if (textService != null)
            {
                textService.ClipIn = 0;
            }
            double newLeft = 0;
            this.timeLinePanel.CalcuateLocation(this.moveTime, ref newLeft);
            var textMove = new TextMove(0, 0, textItem.Duration);
            textMove.Move(this.srcPanel, this.desPanel, textItem, mItem, newLeft);
        }

        public void UnExecute()
        {
            var textService = textItem.Tag as AddFilterContent;
            if (textService != null)
            {
                textService.ClipIn = this.ClipIn;
            }
            double startx = 0;
            this.timeLinePanel.CalcuateLocation(this.startTime, ref startx);
            var textMove = new TextMove(this.ClipIn, this.startTick, this.duration);
            // Moves back from the destination to the source panel, under the parent media item
            // found by the original ParentID at construction, at the location of the original
            // start time.
            textMove.Move(this.desPanel, this.srcPanel, this.textItem, this.oldMItem, startx);
        }
    }

    /// <summary>
    /// Moves a text item within its own panel by a horizontal change, possibly under a different
    /// media item.
    /// </summary>
    public class MoveLocationTextCommand : IExecuteCommand
    {
        private TimeLinePanel timeLinePanel;
        private TimeLineItemPanel textPanel;
        private TimeLineItemControl textItem;
        private TimeLineItemControl mItem;
        private TimeLineItemControl srcmItem;
        private double startTime;
        private double moveTime;
        private IMove moveUnitity;
        public MoveLocationTextCommand(TimeLineItemPanel srcPanel, TimeLineItemControl textItem,
          TimeLineItemControl mItem,
           double changed)
        {
            this.textPanel = srcPanel;
            this.textItem = textItem;
            this.mItem = mItem;
           this.timeLinePanel= srcPanel.GetTimeLinePanel();
            // For example, Left 120 and changed 30 give a target of 150, which is stored as a
            // time.
            double left = this.textItem.Left + changed;
            double time = 0;
            this.timeLinePanel.CalcuateStartTime(left, ref time);
            this.moveTime = time;
            this.startTime = this.textItem.StartTime;
            this.srcmItem = srcPanel.GetTimeLinePanel().GetMediaPanel().GetMediaItemByID(textItem.ParentID);
            this.moveUnitity = new TextMove();
          
        }
        public void Execute()
        {
            double newLeft = 0;

            this.timeLinePanel.CalcuateLocation(this.moveTime, ref newLeft);
            // Move takes a relative distance, so it is measured from the item's current Left. For
            // example, a target of 150 with Left 120 gives 30.
            var distance = newLeft - this.textItem.Left;
            // StartTick is reset to 0 before each move, on both redo and undo.
            textItem.StartTick = 0;
            moveUnitity.Move(this.textPanel, this.textPanel, textItem, mItem,distance);
        }

        public void UnExecute()
        {
            double newLeft = 0;
            // Undo targets the location of the original start time and the media item that was the
            // text's parent at construction.
            this.timeLinePanel.CalcuateLocation(this.startTime, ref newLeft);
            var distance = newLeft - this.textItem.Left;
            textItem.StartTick = 0;
            moveUnitity.Move(this.textPanel, this.textPanel ,this.textItem, srcmItem, distance);

        }
    }
}
