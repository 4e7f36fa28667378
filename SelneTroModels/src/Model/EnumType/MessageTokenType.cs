namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// 用与区分一对多广播的Token值
    /// </summary>
    public enum MessageTokenType : uint
    {
        /// <summary>
        /// 素材表情Token值
        /// </summary>
        Media_Token,//标识 素材表情

        /// <summary>
        /// 转场
        /// </summary>
        Transition_Token,

        /// <summary>
        /// 字体
        /// </summary>
        Text_Token,

        /// <summary>
        /// 动画
        /// </summary>
        Anination_Token,

        /// <summary>
        /// 特效
        /// </summary>
        Effect_Token,

        /// <summary>
        /// 平移缩放
        /// </summary>
        PanZoom_Token,

        /// <summary>
        /// 成功下载素材资源文件
        /// </summary>
        Media_Success_Token,

        /// <summary>
        /// 当前素材为删除资源
        /// </summary>
        Media_Delete_Token,

        /// <summary>
        /// 音乐
        /// </summary>
        ImportAudio_Token,

        /// <summary>
        /// 退出媒体编辑器,关闭应用
        /// </summary>
        Application_Closing_Token,

        /// <summary>
        /// 退出媒体编辑器是否弹出退出对话框
        /// </summary>
        Application_ShowExit_Token,

        /// <summary>
        /// 要求工程建立新项目
        /// </summary>
        Application_DeleteProjectFile_Token,

        /// <summary>
        /// 保存素材库信息
        /// </summary>
        SaveMediaData_Token,

        /// <summary>
        /// 从PC本地导入素材
        /// </summary>
        ImportMediaFromPC_Token,

        /// <summary>
        /// 保存项目
        /// </summary>
        SaveProject_Token,

        /// <summary>
        /// 另存为项目
        /// </summary>
        SaveProjectAs_Token,

        /// <summary>
        /// 创建新项目
        /// </summary>
        CreateProject_Token,

        /// <summary>
        /// 打开项目
        /// </summary>
        OpenProject_Token,

        /// <summary>
        /// 编辑素材预览
        /// </summary>
        PreviewMaterial_Token,

        /// <summary>
        /// 清除项目
        /// </summary>
        Clear_Project_Token,

        /// <summary>
        /// 重新播放
        /// </summary>
        Replay_Token,

        /// <summary>
        /// 皮肤改变
        /// </summary>
        SkinChanged_Token,

        /// <summary>
        /// 音乐设置
        /// </summary>
        MusicSeting_Token,

        /// <summary>
        /// Members are unnumbered; a token's value is its position, so appending is the only safe
        /// way to add one.
        /// </summary>
        TransitionSet_Token,
        TransitionParam_Token,

        /// <summary>
        /// 主窗口按键抬起
        /// </summary>
        MainWindowKeyUp_Token,

        /// <summary>
        /// 当前时间
        /// </summary>
        FromMin_Token,

        /// <summary>
        /// These tokens have no summary; each distinguishes one broadcast kind.
        /// </summary>
        ExportFromOpened_Token,
        UpdateTimeLine_Token,
        PreviewHelp_Token,
        /// <summary>
        /// Used as a token although it lacks the _Token suffix.
        /// </summary>
        ResaveConfigs,

        #region 动态加载资源的路径
        /// <summary>
        /// 重新从链接中生成TransElemModel
        /// </summary>
        ReloadTransElems,
        /// <summary>
        /// 重新从链接中生成BaseEffElemModel
        /// </summary>
        ReloadEffectElems,
        /// <summary>
        /// 重新从链接中生成TextElemModel
        /// </summary>
        ReloadTextElems,
        /// <summary>
        /// 重新从链接中生成PanZoomElemModel
        /// </summary>
        ReloadPanZoomElems,
        /// <summary>
        /// 重新生成动画样式素材对象
        /// </summary>
        ReloadTemplateElems,
        #endregion
        #region 消息窗口
        /// <summary>
        /// 合并的资源加载完成
        /// </summary>
        ElemsInitialLoadOver,
        #endregion
        /// <summary>
        /// Last member; new tokens go after it to keep earlier values.
        /// </summary>
        SystemCollspse,

        /// <summary>
        /// Tokens the senders and listeners use by these names.
        /// </summary>
        AddDTOData,
        AddMaterial,
        AddTextMaterial,
        ChangeAspectRatio,
        ClientReset,
        CloseAppWindow,
        CloseTemplateMsg,
        Close_ProWindow,
        CultureChange,
        DnldTemplateSuccess,
        EditTransition,
        EditedState,
        EmptyView,
        ExitApp,
        FristPageSize,
        Message_Token_AddAnimations,
        Message_Token_AddEffects,
        Message_Token_PrepareShowCchElements,
        MusicSetSave,
        PanAndZoomInfoReceived,
        PropertyResizeModel,
        RefreshMenuContext,
        RemoveAllStory,
        ResourceUpdate_UpdateResourceByRscType,
        RootWindow,
        SendPlayerMaxTime,
        StopAllThumbLoading,
        StopImportServerResourceThread,
        ThemeChange,
        UpdatePreviewEditSelectItem,
        UpdateTransitionDependency,
        VideoPositionChange1,
        VideoRemove1,

        /// <summary>
        /// Second names of one message: sender and listener meet on the same value.
        /// </summary>
        DataBindCompleted = ResaveConfigs,
        ElementsReceived1 = ReloadTransElems,
        ElementsReceived2 = ReloadEffectElems,
        ElementsReceived3 = ReloadTextElems,
        ElementsReceived4 = ReloadPanZoomElems,
        ElementsReceived8 = ReloadTemplateElems,
        Import = ImportMediaFromPC_Token,
        MediaDownloadSuccess = Media_Success_Token,
        MediaRoomDeleteFile = Media_Delete_Token,
        Message_Token_ReloadEffectElements = ReloadEffectElems,
        ModuleLoadCompleted = ElemsInitialLoadOver,
        NewProject = CreateProject_Token,
        OpenProject = OpenProject_Token,
        PlayViewMaxTImeChanged = SendPlayerMaxTime,
        Preview = PreviewHelp_Token,
        PreviewMedt = PreviewMaterial_Token,
        PreviewTime = PreviewHelp_Token,
        ReloadElementInfo = ReloadPanZoomElems,
        ReloadText = ReloadTextElems,
        ReloadTransition = ReloadTransElems,
        SaveAsProject = SaveProjectAs_Token,
        SaveProject = SaveProject_Token,
        ShowImportMedia = ImportMediaFromPC_Token,
        SkipCurrentView = MainWindowKeyUp_Token,
        Token_KeyUp = MainWindowKeyUp_Token,
        ViewHelpVideoPreview = PreviewHelp_Token,
        ViewMaterialPreview = PreviewMaterial_Token,
        WindowClosed = ExitApp,
    }
}
