using SelneTro.StoryTimeline.TimeLine;
using System.Windows;
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.StoryTimeline.Unitity
{
	/// <summary>
	/// 修剪接口
	/// </summary>
	public interface ITrim
	{
		/// <summary>
		/// 修剪
		/// </summary>
		/// <param name="itemControl"></param>
		/// <param name="alignment"></param>
		/// <param name="changed"></param>
		/// <returns></returns>
		CommandModel Trim(TimeLineItemControl itemControl, HorizontalAlignment alignment, ref double changed);
	}
}
