/*
 * Edits an audio clip's end time, fade-in length, fade-out length and volume in a dialog. The clip
 * constructor turns the clip's frame counts, at 25 frames per second, into whole seconds for the
 * time text and the fade sliders, and turns the volume gain into a percentage. BtnOK_Click
 * reverses these conversions and stores the results in Out, FadeIn, FadeOut and Volume.Gain, which
 * other code can read but only this class can set.
 */
using WelteTra.Views;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.JsonModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SelneTro.Common;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WelteTra.Modules.MusicSetModule
{
    /// <summary>
    /// MusicSetView.xaml 的交互逻辑
    /// </summary>
    public partial class MusicSetView : Window
    {

        public int MaxTime { get; set; }
        /// <summary>
        /// FadeIn, FadeOut and Out are frame numbers at 25 per second, written only by BtnOK_Click;
        /// FadeOut is the frame where the fade-out begins, not its length.
        /// </summary>
        public int FadeIn { get; private set; }
        public int FadeOut { get; private set; }
        public int Out { get; private set; } 

        public VolumeProperty Volume { get; private set; }


        public MusicSetView()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Loaded += MusicSetView_Loaded;
        }

        public MusicSetView(AudioClipContent audioClipData)
        {
            InitializeComponent();
            this.Loaded += MusicSetView_Loaded;

            Volume = new VolumeProperty();
            string[] times = audioClipData.ClipData.RawModel.Duration.Split(':');
            // Duration is read as hours, minutes and seconds, so "00:03:25" gives 205; fewer than
            // three parts or a part that is not a whole number throws.
            MaxTime = int.Parse(times[0]) * 3600 + int.Parse(times[1]) * 60 + int.Parse(times[2]);

            // This local Out hides the Out property, which stays 0 here; 250 frames floor to 10
            // seconds and show as 00:00:10.
            int Out = int.Parse(audioClipData.ClipData.Out);
            int outSeconds = (int)Math.Floor(Out 
                / 25d);

            
           TimeSpan ts = new TimeSpan(0, 0, outSeconds);

           
            pktime.Text = ts.ToString();

                var fadeInfilter = audioClipData.Effects.
                                    FirstOrDefault(a => a.Title.Equals("volumefadein", StringComparison.OrdinalIgnoreCase));
            if (fadeInfilter!=null)
            {
                // The fade-in slider takes the filter's end frame in whole seconds, so an Out of
                // 60 shows 2.
                pBarProIn.Value =(int) Math.Floor(int.Parse(fadeInfilter.Out)/25d);
            }

            var fadeOutfilter = audioClipData.Effects.
                                FirstOrDefault(a=>a.Title.Equals("volumefadeout",StringComparison.OrdinalIgnoreCase));
            if (fadeOutfilter!=null)
            {
                // The fade-out slider holds the seconds from the frame after the filter's start to
                // the clip end: Out 250 and In 199 give (250 - 200) / 25 = 2.
                pBarProOut.Value = (int)Math.Floor((Out - (int.Parse(fadeOutfilter.In) + 1)) / 25d);
            }
            


            var volumeFilter = audioClipData.Effects.FirstOrDefault(a => a.Title.Equals("volume", StringComparison.OrdinalIgnoreCase));
           
            if (volumeFilter!=null)
            {
                // A gain of 0.8 shows as 80, with the cast cutting off any fraction; when there is
                // no volume filter the slider falls back to 100.
                int TestGain = (int)(double.Parse(volumeFilter.Property["gain"].ToString())*100);
                pBarProVolume.Value = TestGain;
            }
            else  pBarProVolume.Value = 100;
        }



        /// <summary>
        /// Loaded runs after the constructor; only the parameterless form (no Volume yet) gets a
        /// new Volume and the time text 00:00:00, so a clip's values stay.
        /// </summary>
        private void MusicSetView_Loaded(object sender, RoutedEventArgs e)
        {
            if (Volume != null) return;
            Volume = new VolumeProperty();
            pktime.Text = "00:00:00";
        }

        private void headerRow_MouseMove(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove needs the left button held down, and any exception it raises is
                // ignored, which leaves the window where it is.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception)
            { }
        }





        private void btn_Min_Click(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btn_Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void pBarProVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lblVolume.Content = pBarProVolume.Value;
        }

        private void pBarProOut_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lblout.Content = pBarProOut.Value.ToString() + "s";

        }

        private void pBarProIn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lblin.Content = pBarProIn.Value.ToString()+"s";
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // If the time text does not parse, the method returns and no result property changes.
            if (!DateTime.TryParse(pktime.Text.ToString(),out DateTime date))
            {
                return;
            }
            else
            {
                // Seconds go back to frames, so 00:00:10 gives 250; a fade-out slider of 2 then
                // makes FadeOut 250 - 50 = 200, and a volume of 80 makes Gain "0.8".
                this.Out =  (int)(this.TimeConverter(date) * 25);
                this.FadeIn = (int)(pBarProIn.Value * 25);
                this.FadeOut = this.Out - (int)(pBarProOut.Value * 25);
                this.Volume.Gain = (pBarProVolume.Value / 100).ToString();
            }
        }

        private int TimeConverter(DateTime time)
        {
            // Only the time of day counts and the parsed date is dropped, so 01:02:03 gives 3723.
            int sec = time.Hour * 60 * 60 + time.Minute * 60 + time.Second;
            return sec;
        }

     

        private void pktime_TextChanged(object sender, EventArgs e)
        {

        }
    }


}
