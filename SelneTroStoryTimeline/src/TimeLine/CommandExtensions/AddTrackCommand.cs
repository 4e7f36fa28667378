/*
 * Wraps adding a text track as an undoable command. Execute asks the timeline panel for a text
 * panel and keeps it; UnExecute hides that panel again, but only while it is still empty. Both
 * steps broadcast the refresh token so the text-panel visuals update.
 */
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using static SelneTro.StoryTimeline.Extensions.TimeLineTokenType;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class AddTrackCommand : IExecuteCommand
    {
        private TimeLinePanel timeLinePanel;
        private TextPanel textPanel;

        /// <summary>
        /// Panel obtained by the last Execute; null before any Execute and after an undo that
        /// collapsed it.
        /// </summary>
        public TextPanel AddTextPanel
        {
            get { return textPanel; }
        }

        public AddTrackCommand(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
        }

        public void Execute()
        {
            textPanel = this.timeLinePanel.AutoAddTextPanel();
            MessengerHelper.Send<bool>(RefrshTextPanelVisual_Token, true);
        }

        public void UnExecute()
        {
            if (textPanel != null)
            {
                if (textPanel.Children.Count == 0)
                {
                    textPanel.Visibility = System.Windows.Visibility.Collapsed;
                    textPanel = null;
                    MessengerHelper.Send<bool>(RefrshTextPanelVisual_Token, true);
                }
            }
        }
    }
}
