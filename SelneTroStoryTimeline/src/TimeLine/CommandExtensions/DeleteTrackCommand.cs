/*
 * Removes a text track as an undoable command by collapsing its panel, but only when the panel
 * holds no children; a panel with children stays visible. UnExecute asks the timeline for a text
 * panel again and keeps whatever it returns. Both directions broadcast the refresh token.
 */
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using static SelneTro.StoryTimeline.Extensions.TimeLineTokenType;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class DeleteTrackCommand : IExecuteCommand
    {
        private TimeLinePanel timeLinePanel;
        private TextPanel textPanel;

        public DeleteTrackCommand(TimeLinePanel timeLinePanel, TextPanel textPanel)
        {
            this.timeLinePanel = timeLinePanel;
            this.textPanel = textPanel;
        }

        public void Execute()
        {
            if (textPanel.Children.Count == 0)
            {
                textPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            MessengerHelper.Send(RefrshTextPanelVisual_Token, true);
        }

        public void UnExecute()
        {
            this.textPanel = this.timeLinePanel.AutoAddTextPanel();
            MessengerHelper.Send(RefrshTextPanelVisual_Token, true);
        }
    }
}
