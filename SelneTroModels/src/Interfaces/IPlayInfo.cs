using SelneTro.Models.Model.EnumType;
using System.Windows;
using System.Windows.Input;

namespace SelneTro.Models.Interfaces
{
    /// <summary>
    /// 仅包含预览状态所需的字段信息，既播放器ViewModel必须实现此接口
    /// </summary>
    public interface IPlayInfo
    {
        //播放状态
        PlayStatus PlayStatus { get; set; }
        //能否回退
        bool CanBack { get; set; }
        //能否前进
        bool CanNext { get; set; }
        //能否播放
        bool CanPlay { get; set; }
        //能否停止
        bool CanStop { get; set; }
        //声音音量
        double SoundVolume { get; set; }
        //当前播放进度
        int PlayProgress { get; set; }
        //总时长
        int TotalProgress { get; set; }
        //播放时长(小时:分钟:秒)
        string TotalTimeStr { get; set; }
        //当前过度播放的时刻(小时:分钟:秒)
        string CurrentTimeStr { get; set; }
        //回退
        ICommand CmdBack { get; set; }
        //前进
        ICommand CmdNext { get; set; }
        //播放
        ICommand CmdPlay { get; set; }
        //暂停
        ICommand CmdPause { get; set; }
        //停止
        ICommand CmdStop { get; set; }
        //播放按钮可见性
        Visibility PlayButtonVisibility { get; set; }
        //恢复按钮可见性
        Visibility PauseButtonVisibility { get; set; }
        //播放按钮是否启用
        bool IsPlayEnable { get; set; }
        // 暂停按钮是否启用
        bool IsPauseEnable { get; set; }
    }
}
