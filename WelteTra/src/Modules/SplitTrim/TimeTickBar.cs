/*
 * TimeTickBar draws a timeline ruler over a TickBar. It fills the whole control with BgColor, then
 * draws one tick for every index from TickStartIndex to TickEndIndex, TickFrequency pixels apart.
 * Every fifth index gets a long tick, and some long ticks get a timecode label. TickFrequency
 * decides how many labels appear. None of these properties is registered to affect rendering, so
 * changing them does not redraw the ruler by itself.
 */
using SelneTro.Models.Ext;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WelteTra.Modules.SplitTrim {
    public class TimeTickBar : TickBar {

        public static readonly DependencyProperty BgColorProperty =
            DependencyProperty.Register("BgColor", typeof(Brush), typeof(TimeTickBar), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(99, 99, 99))));

        /// <summary>
        /// OneBoxFrame scales a tick index into time. A label shows i * OneBoxFrame / 25 seconds.
        /// </summary>
        public static readonly DependencyProperty OneBoxFrameProperty =
            DependencyProperty.Register("OneBoxFrame", typeof(int), typeof(TimeTickBar), new PropertyMetadata(0));

        public int OneBoxFrame {
            get => (int)GetValue(OneBoxFrameProperty);
            set => SetValue(OneBoxFrameProperty, value);
        }

        public int TickStartIndex { get; set; }

        public int TickEndIndex { get; set; }

        public int TickCount { get; set; }

        public Brush BgColor {
            get => (Brush)GetValue(BgColorProperty);
            set => SetValue(BgColorProperty, value);
        }

        public TimeTickBar() : base() {

        }
        protected override void OnRender(DrawingContext dc) {
            try {
                // With TickCount at zero, the plain TickBar rendering is used instead.
                if (TickCount == 0) {
                    base.OnRender(dc);
                    return;
                }
                BeginInit();
                Brush foreground = Fill;
                var valuePen = new Pen(foreground, 0.1);
                dc.DrawRectangle(BgColor, new Pen(BgColor, 1), new Rect(RenderSize));
                FormattedText text = null;
                var timeStamp = "";
                // i is a double, so the time division is not truncated. For i = 20 and OneBoxFrame
                // = 5, the label shows 100 / 25 = 4 seconds. The x position is TickFrequency * i
                // cut to whole pixels, so 12.5 * 3 gives 37.
                for (double i = TickStartIndex; i <= TickEndIndex; i++) {
                    // Long ticks run from y 10 to 30, short ticks from 20 to 30, and labels sit at
                    // y 1.
                    if (i % 5 == 0) {
                        dc.DrawLine(valuePen,
                            new Point((int)(TickFrequency * i), 10),
                            new Point((int)(TickFrequency * i), 30));

                        // Label spacing follows zoom. Below 11 px per tick, only every 20th index
                        // is labelled, so TickFrequency 10 puts labels 200 px apart. From 11 up to
                        // 15 px, every 10th index is labelled. At 15 px or more, every long tick
                        // is labelled.
                        if (TickFrequency < 11) {
                            if (i % 20 == 0) {
                                timeStamp = TimeSpan.FromSeconds(i * OneBoxFrame / 25).ToStringHHMMSSFrame();
                                // The culture (en-us), font (Verdana) and size (8) are fixed, so
                                // labels look the same whatever the system settings.
                                text = new FormattedText(timeStamp, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 8, foreground);
                                dc.DrawText(text, new Point((int)(TickFrequency * i), 1));
                            }
                        } else if (TickFrequency < 15) {
                            if (i % 10 == 0) {
                                timeStamp = TimeSpan.FromSeconds(i * OneBoxFrame / 25).ToStringHHMMSSFrame();
                                text = new FormattedText(timeStamp, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 8, foreground);
                                dc.DrawText(text, new Point((int)(TickFrequency * i), 1));
                            }
                        } else {
                            timeStamp = TimeSpan.FromSeconds(i * OneBoxFrame / 25).ToStringHHMMSSFrame();
                            text = new FormattedText(timeStamp, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 8, foreground);
                            dc.DrawText(text, new Point((int)(TickFrequency * i), 1));
                        }
                    } else {
                        dc.DrawLine(valuePen,
                                new Point((int)(TickFrequency * i), 20),
                                new Point((int)(TickFrequency * i), 30));
                    }
                }

                EndInit();
            } catch (Exception ex) {
                // The exception is only written to the console. Drawing stops where it failed, and
                // EndInit is skipped.
                Console.WriteLine("Draw scale exception：" + ex.Message);
            }
        }
    }
}
