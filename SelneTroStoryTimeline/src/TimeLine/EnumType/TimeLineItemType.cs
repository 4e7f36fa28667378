namespace SelneTro.StoryTimeline.TimeLine.EnumType
{
	/// <summary>
	/// TimeLineItem类型
	/// </summary>
	public enum TimeLineItemType : uint
	{
		// 文字
		Text,
		// 动态效果
		Animation,
		// 图片(包括图片资源 和 图片转场)
		Media,
		// 转场
		Transition,
		//图片/视频
		MediaVideo,
		//视频
		Video,

		// Names other callers use for the same kinds share their value.
		ImageClip = Media,
		Transtion = Transition,
		TextClip = Text,
		TEXT = Text,
		// 音乐
		Audio = Video,
		// 封面
		CoverClip,
		// 音频特效
		AudioEffect
	}
}
