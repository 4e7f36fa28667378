/*
 * Defines the selection contract and the timing and content properties that each timeline item
 * exposes, along with its item kind.
 */
using System;
using SelneTro.StoryTimeline.TimeLine.EnumType;

namespace SelneTro.StoryTimeline.TimeLine
{
	public interface ISelectable
	{
		bool IsSelected { get; set; }

		void UpdateSelectedReleation();
	}

	public interface ITimeLineItem : ISelectable
	{
		string Title { get; set; }
		double StartTime { get; set; }
		double Duration { get; set; }
		double Maximum { get; set; }
		double StartTick { get; set; }
		double EndTick { get; set; }
		Object ContentData { get; }
		TimeLineItemType TimeLineItemType { get; }
	}
}
