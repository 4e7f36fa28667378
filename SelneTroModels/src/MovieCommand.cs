/*
 * Names commands for tracks, clips, transitions, filters, preview playback and projects, and
 * IPlay.Seek takes one as its second argument. No member sets a value, so each takes the next
 * integer in declaration order from 0, and no two members share a value. The region lines only
 * fold the source and never restart the count. Adding, removing or moving a member renumbers every
 * member after it.
 */
namespace SelneTro.Models
{
    /// <summary>
    /// 命令集定义
    /// </summary>
    public enum MovieCommand
    {
        #region 轨，片段，过渡，滤镜
        /// <summary>
        /// First member, so ADD_TRACK is 0 and default(MovieCommand) equals it.
        /// </summary>
        ADD_TRACK,
        DELETE_TRACK,
        DELETE_ALL_TRACK,
        ADD_CLIP,
        DELETE_CLIP,
        DELETE_ALL_CLIP,
        ALTER_CLIP,
        ADD_TRANSITION,
        ALTER_TRANSITION,
        DELETE_TRANSITION,
        DELETE_BATCH_TRANSCLIP, //删除无效全部转场

        ADD_BATCH_CLIP,

        ADD_FILTER,
        ALTER_FILTER,
        DELETE_FILTER,
        #endregion

        #region 播放设置
        /// <summary>
        /// PRE_PAUSE is 15, because the fifteen members above take 0 to 14, and OPEN_MOVIE later
        /// lands on 29.
        /// </summary>
        PRE_PAUSE,
        PRE_PLAY,
        PRE_SEEK,
        PRE_VOLUME,
        PRE_FASTORBACK,
        PRE_NEXT_FRAME,
        PRE_LAST_FRAME,
        PRE_GETLASTFRAME, //当前播放进度，最大帧数
        PRE_GETCURRENTPOS,//当前播放进度
        PRE_GETCURRENTTIME,// 当前播放时间-帧数
        PRE_GETFPS,// 获取播放帧率
        PRE_GETTOTALFRAME,//当前视频总时长-帧数
        PRE_GETTOTALTIME,
        PRE_GETTOTALTIME_STR, //当前视频总时长-字符串
        #endregion

        #region 项目相关
        OPEN_MOVIE,
        CLOSE_MOVIE,
        EXPORT_MOVIE,
        PRE_RESET_EXPORT,
        SAVE_MOVIE,
        CANCEL_LAST_ACTION,// 取消上一次操作
        REPEAT_LAST_ACTION, //重做上一次操作
        GET_PORPERTY, //获取视频信息
        SAVE_MLT_FILE,
        ADD_SPLITSCREEN,
        PRE_GETEXPORTTOTALFRAME,// 获取导出视频的总时长
        PRE_GETEXPORTCURRENTPOS,// 获取导出进度
        #endregion

        /// <summary>
        /// From here on the members sit outside any region and continue at 41.
        /// </summary>
        ADD_MULTI_FILTER,
        ALTER_MULTI_FILTER,
        PRE_SEEK_STOP,// int
        SAVE_PROJECT,
        LOAD_PROJECT,
        PRE_STOP,
        PRE_RESIZE_WIN,
        PRE_GETCURRENTTIME_STR,// 当前播放时间-字符串
        PRE_SNAP_PIC,//导出当前预览画面为图片
        PRE_AUDIO_THUMB, //获取音频片段波形
        PRE_ISAUDIOVALID,//检测当前音频是否有效
         
        CLEAR_PROJECT,
        PRE_RESET,
        PRE_CONTINUE,
        GET_MLT_FILE,
        PRE_ISEXPORTSTOP,
        /// <summary>
        /// UNDO_LAST_ACTION is 57, a value of its own apart from CANCEL_LAST_ACTION at 34.
        /// </summary>
        UNDO_LAST_ACTION,
        UPDATE_TEXTFILTER,

        PRE_VIDEO_THUMB, //获取视频缩略图

        #region 全屏预览
        /// <summary>
        /// 进入全屏预览
        /// </summary>
        PRE_FULL_SCREEN,
        #endregion

        /// <summary>
        /// 画中画
        /// </summary>
        ADD_COMPOSE_CLIP,
        ALTER_COMPOSE_CLIP,
        /*针对图片类型的资源切换得从图片切换到视频，反之，亦然*/
        ALTER_SCENE_RESOURSE,
        /*关闭视频预览界面视频*/
        PRE_STOP_CONSUMER,
        PRE_START_CONSUMER,

        #region 是否开启硬解码
        PRE_FULLSCREENBOUND,/*获取全屏显示大小*/
        HW_DECODE_ACCEL_ENABLE,/*开启硬件解码开关*/
        GET_HWACCEL_ABILITY, /*获取是否支持硬解码*/
        #endregion

        /*设置日志路径*/
        PRE_SET_LOGDIRECTORY,

        /// <summary>
        /// Names the callers send as they spell them; the engine reads the name as text.
        /// </summary>
        ADDFilterContent,
        /// <summary>
        /// The text-read names start with ADDFilterContent at 70, so ADD_VIDEO_CLIP is 71.
        /// </summary>
        ADD_VIDEO_CLIP,
        Add,
        AddBackVedioClip,
        AddClip,
        AddFilter,
        AddFilterNotString,
        AddImageTransition,
        AddTrack,
        AddTransition,
        AddVideo,
        AlertClip,
        Alter,
        AlterClip,
        AlterFilterNotString,
        AlterTransition,
        AppendNewClip,
        BatchAddClipUploadInfo,
        BatchDeleteVideo,
        CMD_ADD_FILTER,
        CMD_DELETE_FILTER,
        CloseProject,
        CreatePreview,
        DELETE_AUDIO_CLIP,
        DelClip,
        DelFilter,
        DelTransition,
        Delete,
        DeleteClip,
        DeleteFilter,
        DeleteFilterContent,
        DeleteRange,
        DeleteTransition,
        Filter,
        FilterText,
        GetAudioData,
        GetInfo,
        GetPlayControlFrameIndex,
        GetProperty,
        HWACCEL,
        InsertRange,
        LOG,
        ModifyFilter,
        NEW,
        OpenMovie,
        /// <summary>
        /// Pause (115) and Play (116) are separate values from PRE_PAUSE (15) and PRE_PLAY (16), so
        /// testing for one never matches the other.
        /// </summary>
        Pause,
        Play,
        ReSumeCut,
        RemoveFilter,
        RemoveTrack,
        ReplayControl,
        ResizeWin,
        /// <summary>
        /// SEEK (122) and Seek (125) differ only in case; C# keeps them apart, and each gives back
        /// its own spelling from ToString.
        /// </summary>
        SEEK,
        SaveProject,
        SaveProject_CPP,
        Seek,
        Snap,
        SnapPic,
        StopControl,
        SupendCut,
        TRACK_TRANSITION_REMOVE,
        UPDATE_FILTER_BASE_ATTRIBUTE,
        UPDATE_VIDEO_CLIP,
        UpDateFilter,
        app_TransAdd,
        app_TransDelete,
        /// <summary>
        /// Last member at 136, so the enum holds 137 distinct values.
        /// </summary>
        app_TransDelete_batch,
    }
}
