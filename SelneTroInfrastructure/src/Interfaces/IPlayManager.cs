namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Drives playback and preview refresh for one or more play indexes.
    /// </summary>
    public interface IPlayManager
    {
        /// <summary>
        /// 激活播放
        /// </summary>
        bool Active(int playIndex = 0);

        /// <summary>
        /// 取消播放
        /// </summary>
        bool InActive(int playIndex);

        /// <summary>
        /// 当前是否正在播放
        /// </summary>
        /// <returns></returns>
        bool IsPlaying();

        /// <summary>
        /// 暂停播放
        /// </summary>
        void Pause();

        /// <summary>
        /// 设置播放总帧数
        /// </summary>
        /// <param name="totalFrame"></param>
        void SetTotalFrame(int totalFrame);

        /// <summary>
        /// 开始播放更新预览页面
        /// </summary>
        void UpdatePreviewBegin();

        /// <summary>
        /// 更新预览
        /// </summary>
        /// <param name="position"></param>
        void UpdatePreviewPosition(int playIndex);

        /// <summary>
        /// 结束播放更新预览页面
        /// </summary>
        void UpdatePreviewEnd();
    }
}
