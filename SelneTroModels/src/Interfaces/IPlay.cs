/*
 * Contract a playback engine gives the player. It covers a handle, an output size, current and
 * total positions as frame numbers and time strings, a settable PlayStatus, and separate export
 * counters. Status and progress are pushed through two events, the latter carrying
 * PlayProgressInfo. Every control call reports its outcome as a bool.
 */
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using System;

namespace SelneTro.Models.Interfaces
{
    /// <summary>
    /// 预览播放基础接口，播放引擎必须实现此接口
    /// </summary>
    public interface IPlay
    {
        int PlayHandle { get; set; }
        int PlayWidth { get; set; }
        int PlayHeight { get; set; }

        string TotalTimeStr { get; }
        int TotalFrameNo { get; }

        int CurrentFrameNo { get; }
        string CurrentTimeStr { get; }

        PlayStatus Status { get; set; }

        /// <summary>
        /// 预览回调
        /// </summary>
        event EventHandler<PlayStatus> OnPlayStatusChanged;

        event EventHandler<PlayProgressInfo> OnPlayProgressChanged;

        /// <summary>
        /// 导出播放相关字段
        /// </summary>
        int ExportCurrentPos { get; }
        /// <summary>
        /// 总时长
        /// </summary>
        int ExportTotalFrame { get; }

        bool RePlay(int width, int height, int playIndex, bool autoPlay);

        /// <summary>
        /// Play defaults playIndex to 0, while RePlay needs it along with width, height and
        /// autoPlay.
        /// </summary>
        bool Play(int playIndex = 0);

        bool Stop();

        bool Pause();

        bool Next();

        bool Back();

        bool Seek(int position, MovieCommand cmd);

        bool ResizeWin(int newWidth, int newHeight);

        bool SetVolume(double volume);
    }
}
