/*
 * An animation clip on a text track. Creation and placement go through TextItemHelper, so it
 * follows the same Fill and RefreshLocation rules as TextItem.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Text
{
    /// <summary>
    /// An animation (motion element) clip on a text track. Its Tag is its AddClipContent (or AddFilterContent).
    /// </summary>
    public class AnimationItem : TimeLineItemControl
    {
        public AnimationItem()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x2E, 0x9E, 0x7A));
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.Animation; }
        }

        public static AnimationItem CreateControl(AddClipContent clipContent, double unitSize)
        {
            var item = new AnimationItem();
            // Fill sets only time, ticks and content; the item gets its parent clip and canvas
            // position when RefreshLocation is called.
            TextItemHelper.Fill(item, clipContent, unitSize);
            return item;
        }

        public void RefreshLocation(TimeLinePanel timeLinePanel)
        {
            TextItemHelper.RefreshLocation(this, timeLinePanel);
        }
    }
}
