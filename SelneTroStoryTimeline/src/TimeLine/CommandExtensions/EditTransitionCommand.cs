/*
 * Changes a transition's parameters as an undoable command. The constructor finds the transition
 * control on the media panel whose tagged content has the same ID as the old content. Execute and
 * UnExecute apply either the new or the old content to that control through a TransitionUnitity.
 * After applying, they rebuild text, animation and video, recompute start times on the media and
 * video panels, and redraw the timeline; these refresh steps run even when no matching control was
 * found. UnExecute also broadcasts the old content so parameter views show the restored values.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System.Linq;
using SelneTro.StoryTimeline.TimeLine.Helper;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    internal class EditTransitionCommand : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;
        protected TimeLineItemPanel mediaPanel;
        private TransitionItem itemControl;
        private TransitionUnitity unitity;
        private AddTransitionContent oldContent;
        private AddTransitionContent newContent;
        //Whether is the first time to excute
        private bool isFrist = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditTransitionCommand" /> class.
        /// </summary>
        public EditTransitionCommand(TimeLineItemPanel parentPanel, AddTransitionContent oldContent, AddTransitionContent newContent)
        {
            mediaPanel = parentPanel;
            this.oldContent = oldContent;
            this.newContent = newContent;
            // Resolved once at construction; if no transition has that ID, itemControl stays null
            // and Execute and UnExecute only refresh the layout.
            itemControl = GetTransitionItem(oldContent);
            timeLinePanel = mediaPanel.GetTimeLinePanel();
            unitity = new TransitionUnitity(timeLinePanel);
        }

        /// <summary>
        /// Gets the transition item.
        /// </summary>
        private TransitionItem GetTransitionItem(AddTransitionContent content)
        {
            // Returns the first TransitionItem whose Tag is an AddTransitionContent with a
            // matching ID. Items with other tags are skipped, and null comes back when there is no
            // match or no transition at all.
            var items = mediaPanel.Children.OfType<TransitionItem>();
            if (items != null && items.Count() > 0)
            {
                TransitionItem tItem = null;
                foreach (var item in items)
                {
                    var tempContent = item.Tag as AddTransitionContent;
                    if (tempContent != null && tempContent.ID == content.ID)
                    {
                        tItem = item;
                        break;
                    }
                }
                return tItem;
            }
            return null;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public void Execute()
        {
            if (itemControl != null)
            {
                // The content is applied before the text, animation and video refreshes so those
                // refreshes run against the edited transition.
                unitity.EditTransition(itemControl, newContent);
                TextUpdate update = new TextUpdate(timeLinePanel);
                update.UpdateTextAndAnimation();
                MediaVideoUnitity muUnitity = new MediaVideoUnitity(timeLinePanel);
                muUnitity.UpdateVideo();
            }
            // Runs whether or not a control was found, so the media panel and the video panel get
            // their start times recomputed and the timeline is repainted after every call.
            mediaPanel.UpdateAllStartTime();
            timeLinePanel.InvalidateVisual();
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();
        }

        private bool GetChanged(AddTransitionContent oldContent, AddTransitionContent newContent, ref int inFrame, ref int outFrame)
        {
            if (oldContent.Duration == newContent.Duration && oldContent.TransitionType == newContent.TransitionType)
            {
                return false;
            }
            else
            {
                inFrame = int.Parse(newContent.In);
                outFrame = int.Parse(newContent.Out);
                return true;
            }
        }

        /// <summary>
        /// Refreshes the media releation.
        /// </summary>
        /// <param name="changed">The changed.</param>
        private void RefreshMediaReleation(double changed)
        {
            int index = mediaPanel.Children.IndexOf(itemControl);
            var itemA = mediaPanel.Children[index - 1] as MediaItem;
            if (itemA != null)
            {
                itemA.TrimReleation(timeLinePanel, System.Windows.HorizontalAlignment.Right, changed);
            }
            var itemB = mediaPanel.Children[index + 1] as MediaItem;
        }

        /// <summary>
        /// Uns the Executes this instance.
        /// </summary>
        public void UnExecute()
        {
            if (itemControl != null)
            {
                // Restores the parameters captured at construction, the mirror of Execute applying
                // newContent.
                unitity.EditTransition(itemControl, this.oldContent);
                // Listeners on RefreshTransitionParam receive the old content so any displayed
                // transition settings match the undo; Execute does not send this message.
                MessengerHelper.Send(TimeLineTokenType.RefreshTransitionParam, this.oldContent);
                TextUpdate update = new TextUpdate(timeLinePanel);
                update.UpdateTextAndAnimation();
                MediaVideoUnitity muUnitity = new MediaVideoUnitity(timeLinePanel);
                muUnitity.UpdateVideo();
            }
            // Same layout refresh as Execute, also run when no control matched.
            mediaPanel.UpdateAllStartTime();
            timeLinePanel.InvalidateVisual();
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();
        }

        /// <summary>
        /// Clones the tran content.
        /// </summary>
        private AddTransitionContent CloneTranContent(AddTransitionContent oldContent)
        {
            AddTransitionContent newContent = new AddTransitionContent()
            {
                ID = oldContent.ID,
                BeginTime = oldContent.BeginTime,
                EndTime = oldContent.EndTime,
                ClipAID = oldContent.ClipAID,
                ClipBID = oldContent.ClipBID,
                Duration = oldContent.Duration,
                In = oldContent.In,
                Index_A = oldContent.Index_A,
                Index_B = oldContent.Index_B,
                OperationFlag = oldContent.OperationFlag,
                Out = oldContent.Out,
                Property = oldContent.Property,
                RawModel = oldContent.RawModel,
                Title = oldContent.Title,
                TrackID = oldContent.TrackID,
                TrackID_A = oldContent.TrackID_A,
                TrackID_B = oldContent.TrackID_B,
                TrackType = oldContent.TrackType,
                TransitionType = oldContent.TransitionType
            };
            return newContent;
        }
    }
}
