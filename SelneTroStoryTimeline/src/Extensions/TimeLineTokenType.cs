namespace SelneTro.StoryTimeline.Extensions
{
	/// <summary>
	/// 标识类型
	/// </summary>
	public enum TimeLineTokenType : uint
	{
		// 选中
		SelectedItem,
		// 删除
		DeleteItem,
		// 撤销
		Undo,
		// 重做
		Redo,
		// 分割
		Split,
		// 自动调整大小
		AutoSize,

		// 文本编辑
		TextEdit,
		// 转场编辑
		TransitionEdit,
		// 刷新mask div
		RefreshTransitionParam,
		// 图片/视频编辑
		MediaEdit,
		// 效果编辑
		EffectEdit,
		// 音频编辑
		AudioEdit,
		// 关闭编辑
		CloseEdit,

		/// <summary>
		/// The numeric values follow declaration order, so new members must be added at the end to
		/// keep existing values unchanged.
		/// </summary>
		FullSplit,

		QucikSplit_Token,

		QucikTrim_Token,

		TimeLineElement_Token,

		ShowDialog_Token,

		WatiDialog_Token,

		RenameHtml_Token,

		RenameHtmlAfter_Token,

		SaveTextEditAfter_Token,

		RefrshTextPanelVisual_Token,

		SpeedTool_Token,

		SpeedEffect_Token,

		ReverseEffect_Token,

		// 选中项变化 Tuple<List<ITimeLineItem>, double>
		SetTimelineSelectItem,

		UpdeteShowTrackHead,

		EditMedisVolumnPanelRefresh,

		EditMedisAudioPanelRefresh,

		EditMedisColrPanelRefresh,

		EditMedisPanelRefresh,

		// 工具栏：当前选中项 / 速度项 (ITimeLineItem)
		CurrentSelectItem,

		NotifySpeed,

		CurrentSpeed,

		CurrentReverse,

		LoadWindow,

		AddTransition,

		RenameHtmlBefore_Token,

		StopPreviewOnlyAudio,

		ToggleWorkArea,

		Image,

		VideoParam,

		// Names the app uses for messages declared above: one message, one value.
		CliceEdit = CloseEdit,

		ShowDialog = ShowDialog_Token,

		QuickSplit = QucikSplit_Token,

		QuickTrim = QucikTrim_Token
	}
}
