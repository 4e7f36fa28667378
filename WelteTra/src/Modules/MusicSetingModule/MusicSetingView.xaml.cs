/*
 * Edit panel for an audio clip's fade-in, fade-out and volume. The clip constructor reads the
 * clip's volumefadein, volumefadeout and volume effects into three sliders, turning frame counts
 * into whole seconds at 25 frames each. Moving a slider clears isSave. SaveInfo turns the sliders
 * back into frame values and a gain string, broadcasts them with the clip on the MusicSetSave
 * token, and sets the flag. OK saves and closes the edit region, while a ToggleWorkArea message
 * saves any unsaved changes.
 */
using WelteTra.AppStart;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.JsonModels;
using System;
using System.Linq;
using System.Windows.Controls;

namespace WelteTra.Modules.MusicSetingModule
{
    /// <summary>
    /// MusicSetingView.xaml 的交互逻辑
    /// </summary>
    public partial class MusicSetingView : UserControl, IView
    {
        private AudioClipContent _audioClipData;
        //保存标记 == 1保存  ==0 不保存
        private int isSave = 0;
        /// <summary>
        /// This form holds no clip, so on a ToggleWorkArea message SaveInfo returns at once. Only
        /// the edit-state reset and view close inside BtnOK_Click take effect, and isSave stays 0.
        /// </summary>
        public MusicSetingView()
        {
            InitializeComponent();

            this.Loaded += MusicSetView_Loaded;
        
     
            //监听工作区数据
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<bool>(this, SelneTro.StoryTimeline.Extensions.TimeLineTokenType.ToggleWorkArea, t =>
            {
                //全屏     
                if (isSave==0)
                    BtnOK_Click(null,null);     
      });
        
        }
        public string ModuleName => "MusicSetingModule";

        public string RegionName
        {
            get
            {
                return RegionNames.EditRegion;
            }
        }

        public void Activate()
        {
        }

        public int MaxTime { get; set; }
        /// <summary>
        /// 淡入时间
        /// </summary>
        public int FadeIn { get; private set; }
        /// <summary>
        /// 淡出时间
        /// </summary>
        public int FadeOut { get; private set; }
        /// <summary>
        /// 最后10帧
        /// </summary>
        public int Out { get; private set; }
        /// <summary>
        /// 音量
        /// </summary>
        public VolumeProperty Volume { get; private set; }

        /// <summary>
        /// Expects ClipData.In and Out as whole frame numbers and RawModel.Duration as h:m:s; text
        /// that does not parse makes int.Parse or double.Parse throw.
        /// </summary>
        public MusicSetingView(AudioClipContent audioClipData)
        {
            InitializeComponent();

            this.Loaded += MusicSetView_Loaded;

            // A true payload closes the region before pending changes are saved; unlike the
            // parameterless form, this handler leaves SystemState.IsEditState alone.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<bool>(this, SelneTro.StoryTimeline.Extensions.TimeLineTokenType.ToggleWorkArea, t =>
            {
                //全屏
                if (t)
                {
                    AppContextManager.Instance.NavService.CloseView(RegionName);
                }
                //保存
                if (isSave==0)
                {
                    SaveInfo();
                }
                

            });

            // Each fade slider is capped at half the clip length in seconds, so the two fades
            // together fit the clip. For example, In 0 and Out 500 frames give 500 / 50 = 10.
            int duration = (int)Math.Floor((double.Parse(audioClipData.ClipData.Out) - double.Parse(audioClipData.ClipData.In))/50);
           
            pBarProOut.Maximum = duration;

            if (pBarProIn.Maximum > duration)
            {
                pBarProIn.Maximum = duration;
            }


            _audioClipData = audioClipData;
            Volume = new VolumeProperty();

            string[] Tim= audioClipData.ClipData.RawModel.Duration.Split(':');
            // Converts Duration h:m:s to total seconds, e.g. 00:01:30 gives 90.
            MaxTime = int.Parse(Tim[0]) * 3600 + int.Parse(Tim[1]) * 60 + int.Parse(Tim[2]);
            int outFrame = int.Parse(audioClipData.ClipData.Out);
            int outSeconds = (int)Math.Floor((double)outFrame / 25);
            TimeSpan timeSpan = new TimeSpan(0, 0, outSeconds);

            /**
             *判断是淡入 淡出还是声音
             */
            AddFilterContent volumefadein = audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volumefadein", StringComparison.OrdinalIgnoreCase));
            if (volumefadein!=null)
            {
                //转化 可能不太准
                int fadeFrames = (int.Parse(volumefadein.Out) - int.Parse(volumefadein.In)) + 1;
                // A fade over frames In to Out inclusive has Out - In + 1 frames. For example, In
                // 0 and Out 49 give 50 frames and a slider value of 2 seconds; partial seconds are
                // dropped.
                pBarProIn.Value = (int)Math.Floor((double)fadeFrames / 25);            
            }

            AddFilterContent volumefadeout = audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volumefadeout", StringComparison.OrdinalIgnoreCase));
            if (volumefadeout != null)
            {
                //转化 可能不太准
                int fadeFrames = (int.Parse(volumefadeout.Out) - int.Parse(volumefadeout.In)) + 1;
               pBarProOut.Value = (int)Math.Floor((double)fadeFrames / 25);
               
            }

           AddFilterContent volumedata = audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volume", StringComparison.OrdinalIgnoreCase));
            if (volumedata!=null)
            {
                //转化 可能不太准
                int datum= (int) (double.Parse(volumedata.Property["gain"].ToString())*100);
                // The effect's gain is scaled to a percentage, e.g. 0.8 gives 80; the cast
                // truncates toward zero.
                pBarProVolume.Value = datum;
            }
            else
            {
                // Without a volume effect the slider starts at 100, which saves as a gain of 1.
                pBarProVolume.Value = 100;
            }
           
        }

    
        private void MusicSetView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each Loaded event replaces the VolumeProperty built in the constructor, so SaveInfo
            // writes Gain onto this newer instance.
            Volume = new VolumeProperty();
        }

     

        private void pBarProVolume_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Any slider change marks the settings unsaved, so the next ToggleWorkArea message
            // saves them again.
            isSave = 0;
        }

        private void pBarProOut_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            isSave = 0;
            lblout.Content = pBarProOut.Value.ToString() + "s";
        }

        private void pBarProIn_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            isSave = 0;
            lblin.Content = pBarProIn.Value.ToString()+"s";
        }

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Saving first sends the MusicSetSave message before the edit region is closed.
            SaveInfo();

            //更新系统状态
            SystemState.IsEditState = false;

            AppContextManager.Instance.NavService.CloseView(RegionName);
          

        }

        /// <summary>
        /// 保存设置
        /// </summary>
        private void SaveInfo()
        {
            // The parameterless form has no clip to save.
            if (_audioClipData == null) return;
           
            // The sliders hold seconds, so FadeIn is the fade length in frames, e.g. 2 seconds
            // gives 50.
            FadeIn = (int)(pBarProIn.Value * 25);
            int clipLength = int.Parse(_audioClipData.ClipData.Out) - int.Parse(_audioClipData.ClipData.In);
            // FadeOut is the frame offset from the clip start where the fade-out begins. For
            // example, a 500-frame clip with a 2-second fade gives 500 - 50 = 450.
            FadeOut = clipLength - (int)(pBarProOut.Value * 25);
            // Gain is stored as text formatted with the current culture, e.g. slider 80 becomes
            // 0.8.
            Volume.Gain = (pBarProVolume.Value / 100).ToString();

            // Listeners get the clip, fade-in length, fade-out start and gain as one Tuple.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(Tuple.Create(_audioClipData, FadeIn, FadeOut,
                Volume.Gain), SelneTro.Models.Model.EnumType.MessageTokenType.MusicSetSave);

            // Marks the values saved, so a later ToggleWorkArea message does not resend them until
            // a slider moves.
            isSave = 1;
        }

        private int TimeConverter(DateTime time)
        {
            // Returns seconds since midnight of the time part, e.g. 01:02:03 gives 3723.
            int res = time.Hour * 60 * 60 + time.Minute * 60 + time.Second;
            return res;
        }
        //重设
        private void BtnReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reset works only in the clip form. Unlike the constructor, it zeroes a fade slider
            // whose effect is missing instead of keeping the slider's current value.
            if (_audioClipData == null)
                return;
            int clipLength = int.Parse(_audioClipData.ClipData.Out) - int.Parse(_audioClipData.ClipData.In);

            //淡入淡出    
            AddFilterContent volumefadein = _audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volumefadein", StringComparison.OrdinalIgnoreCase));
            if (volumefadein != null)
            {
                //转化 可能不太准
                int fadeFrames = (int.Parse(volumefadein.Out) - int.Parse(volumefadein.In)) + 1;
                pBarProIn.Value = (int)Math.Floor((double)fadeFrames / 25);
            }
            else
            {
                pBarProIn.Value = 0;
            }
            AddFilterContent volumefadeout = _audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volumefadeout", StringComparison.OrdinalIgnoreCase));
            if (volumefadeout != null)
            {
                //转化 可能不太准
                int fadeFrames = (int.Parse(volumefadeout.Out) - int.Parse(volumefadeout.In)) + 1;
                pBarProOut.Value = (int)Math.Floor((double)fadeFrames / 25);

            }
            else
            {
                pBarProOut.Value = 0;
            }
            //音量
            AddFilterContent volumedata = _audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volume", StringComparison.OrdinalIgnoreCase));
            if (volumedata != null)
            {
                //转化 可能不太准
               int datum = (int)(double.Parse(volumedata.Property["gain"].ToString()) * 100);
                pBarProVolume.Value = datum;
            }
            else
            {
                pBarProVolume.Value = 100;
            }

        }
    }
}
