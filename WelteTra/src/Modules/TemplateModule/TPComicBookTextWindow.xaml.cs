/*
 * Dialog for editing the caption text of a comic-book template clip, with a live preview drawn
 * onto the clip's background picture. The constructor loads two private TTF fonts and builds the
 * picture paths. It then fills the memo from the clip's stored texts and renders once. Each memo
 * change keeps at most two lines and redraws them with GDI+ onto a freshly loaded background, at
 * hard-coded positions and angles chosen by the clip ID. Matching WPF labels measure the same
 * lines and drop an overflowing last character, then the memo is rewritten and the caret restored.
 * OK saves the rendered PNG and copies the lines back into the view model.
 */
#region using

using WelteTra.Modules.TemplateModule.ViewModels;
using WelteTra.SkinManger;
using SelneTro.Common.Utls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using WelteTra.Modules.TemplateModule;
using SelneTro.Common.Base;


#endregion

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// TPComicBookTextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TPComicBookTextWindow : Window
    {
        /// <summary>
        /// Assigned only by the parameterized constructor; its ID picks the layout, BoxModel
        /// supplies the picture paths and file names, and Texts holds the lines that are loaded and
        /// saved.
        /// </summary>
        public ClipViewModel ClipVm { get; private set; }

        string imgUrl = "";

        /// <summary>
        /// Set to 1 on every preview render and reset to 0 only by the cancel button.
        /// </summary>
        public int isUpdateText = 0;

        public TPComicBookTextWindow()
        {
            InitializeComponent();
            // Only the owner is set here; ClipVm stays null, so the render methods need the other
            // constructor.
            this.Owner = Application.Current.MainWindow;
        }

        public TPComicBookTextWindow(ClipViewModel clipVm)
        {
            InitializeComponent();

            InitFontFamily();
            // The measuring labels take the private fonts before any text is measured.
            SetLableFontFamily();

            // The field initializers have already run, so the relative subfolder is appended to
            // the cache path joined directly with the clip's Html value; the same happens for
            // bgPath3d below.
            PlayBgPath3d = System.IO.Path.Combine(PathUtils.CachePath + clipVm.BoxModel.Html, PlayBgPath3d);
            bgPath3d = System.IO.Path.Combine(PathUtils.CachePath + clipVm.BoxModel.Html, bgPath3d);
            SingletonBase<SelneTro.Common.Log4Net.SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Info, "TpComicBookText PlayBgPath3d:" + PlayBgPath3d, null);
            SingletonBase<SelneTro.Common.Log4Net.SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Info, "TpComicBookText bgPath3d:" + bgPath3d, null);
            SingletonBase<SelneTro.Common.Log4Net.SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Info, "TpComicBookText clipVm.OldImgSource:" + clipVm.OldImgSource, null);

            string source = clipVm.OldImgSource;
            if (source != "")
            {
                imgUrl = source;
            }
            else
            {
                imgUrl = clipVm.ImgSource.ToString().Replace("file:///", "");
            }
            t_memoEdit.Font = new Font("ArialMT", 16);

            ClipVm = clipVm;

            // setImg and the render below read ClipVm, so it must be assigned first.
            setImg();
            if (ClipVm.Texts == null)
            {
                InitText();
            }
            if (ClipVm.Texts != null)
            {
                for (int i = 0; i < ClipVm.Texts.Count; i++)
                {
                    // Each line gets a trailing "\r\n", so the split in t_memoEdit_TextChanged
                    // returns one extra empty entry: ["A"] becomes "A\r\n" and then ["A", ""],
                    // which is then treated as two lines with an empty second.
                    t_memoEdit.Text += ClipVm.Texts[i] + "\r\n";
                }
                // Called directly with null arguments so the preview and labels are drawn once for
                // the loaded text.
                t_memoEdit_TextChanged(null, null);
            }

            SetSkin();
            playDockPanel.Visibility = Visibility.Hidden;
            cefplayDockPanel.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Both collections must be filled by InitFontFamily before SetLableFontFamily or SetText
        /// read Families[0], otherwise that index fails.
        /// </summary>
        PrivateFontCollection privateFonts0 = new PrivateFontCollection();
        PrivateFontCollection privateFonts1 = new PrivateFontCollection();
        /// <summary>
        /// Turns a font family name string into a WPF FontFamily for the labels.
        /// </summary>
        System.Windows.Media.FontFamilyConverter con = new System.Windows.Media.FontFamilyConverter();
        public void InitFontFamily()
        {
            privateFonts0.AddFontFile(PathUtils.AppPath + "\\FontFamily\\TREKKER2.TTF");
            privateFonts1.AddFontFile(PathUtils.AppPath + "\\FontFamily\\COMIC.TTF");
        }
        public void SetLableFontFamily()
        {
            // Labels ending in 1 and 1s take the first private font; the others take the second,
            // except lbl3d8s.
            lbl3d1.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts0.Families[0].Name);
            lbl3d1_1.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts0.Families[0].Name);
            lbl3d1s.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts0.Families[0].Name);
            lbl3d1s_1.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts0.Families[0].Name);
            lbl3d2.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d4.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d5.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d5s.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d5.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d8.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts1.Families[0].Name);
            lbl3d8s.FontFamily = (System.Windows.Media.FontFamily)con.ConvertFromString(privateFonts0.Families[0].Name);
        }
        private void t_memoEdit_TextChanged(object sender, EventArgs e)
        {
            // The pattern holds no letters, so IgnoreCase has no effect; the split always returns
            // at least one entry, so text[0] below exists.
            string[] ss = System.Text.RegularExpressions.Regex.Split(t_memoEdit.Text, "\r\n", RegexOptions.IgnoreCase);
            List<string> aa = new List<string>();
            for (int a = 0; a < ss.Length; a++)
            {
                aa.Add(ss[a]);
                // Stops after the second line, so a third line typed into the memo is dropped when
                // ShowLableText rewrites it.
                if (a == 1)
                    break;
            }
            // The picture is drawn before ShowLableText trims the lines, and ShowLableText then
            // shortens this same list in place.
            SetText(aa);
            isUpdateText = 1;
            // Each ID supplies its measuring labels and a line count; IDs not listed here get no
            // label update and also no drawing in SetText.
            if (ClipVm.ID == "Clip0")
            {
                ShowLableText(lbl3d1, lbl3d1_1, aa, lbl3d1s, lbl3d1s_1, 2);
            }
            else if (ClipVm.ID == "Clip1")
            {
                ShowLableText(lbl3d2, null, aa, null, null, 1);
            }
            else if (ClipVm.ID == "Clip3")
            {
                ShowLableText(lbl3d4, null, aa, null, null, 1);
            }
            if (ClipVm.ID == "Clip4")
            {
                ShowLableText(lbl3d5, null, aa, lbl3d5s, null, 2);
            }
            if (ClipVm.ID == "Clip7" || ClipVm.ID == "Clip6")
            {
                ShowLableText(lbl3d8, null, aa, lbl3d8s, null, 2);
            }
        }


        private string bgPath3d = @"3dphoto\pic";


        public void SetText(List<string> text)
        {
            if (ClipVm.ID == "Clip0")
            {
                // Reloading the background on every call erases the previous render, so the text
                // is never drawn twice over old text.
                playPanel.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontContentBgImg));

                Graphics g3d1 = Graphics.FromImage(playPanel.Image);
                SolidBrush solidBrush = new SolidBrush(System.Drawing.Color.FromArgb(221, 50, 16));
                SolidBrush solidBrush1 = new SolidBrush(System.Drawing.Color.FromArgb(48, 52, 49));
                Font font = new Font(privateFonts0.Families[0], 56, GraphicsUnit.Pixel);
                // Rotation is in degrees around the image origin, so the rectangle coordinates are
                // in the rotated space.
                g3d1.RotateTransform(-10);
                g3d1.DrawString(text[0], font, solidBrush1, new System.Drawing.Rectangle(670, 364, 480, 90));    //绘制文字 
                // The same string is drawn first in the dark brush, 5 px left and 4 px lower, then
                // in the red brush, giving a drop shadow.
                g3d1.DrawString(text[0], font, solidBrush, new System.Drawing.Rectangle(675, 360, 480, 90));    //绘制文字 
                if (text.Count == 2)
                {
                    // A new Graphics starts with an identity transform, so the -10 degree rotation
                    // is applied once and not stacked on the first one.
                    g3d1 = Graphics.FromImage(playPanel.Image);
                    font = new Font(privateFonts0.Families[0], 68, GraphicsUnit.Pixel);
                    g3d1.RotateTransform(-10);
                    g3d1.DrawString(text[1], font, solidBrush1, new System.Drawing.Rectangle(800, 434, 230, 90));    //绘制文字 
                    g3d1.DrawString(text[1], font, solidBrush, new System.Drawing.Rectangle(805, 430, 230, 90));    //绘制文字 
                }
                playPanel.Refresh();
            }



            if (ClipVm.ID == "Clip1")
            {
                WriteImgText(text[0], new SolidBrush(System.Drawing.Color.FromArgb(49, 37, 55)), privateFonts1.Families[0], 36, -8, new System.Drawing.Rectangle(165, 230, 420, 50), true);
            }



            if (ClipVm.ID == "Clip3")
            {
                WriteImgText(text[0], new SolidBrush(System.Drawing.Color.FromArgb(53, 25, 2)), privateFonts1.Families[0], 46, 1, new System.Drawing.Rectangle(100, 160, 360, 70), true);
            }


            if (ClipVm.ID == "Clip4")
            {
                playPanel.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontContentBgImg));
                Graphics g3d5 = Graphics.FromImage(playPanel.Image);
                SolidBrush solidBrush6 = new SolidBrush(System.Drawing.Color.FromArgb(53, 25, 2));
                System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
                fontStyle = fontStyle | System.Drawing.FontStyle.Bold;
                Font font6 = new Font(privateFonts1.Families[0], 36, fontStyle, GraphicsUnit.Pixel);
                g3d5.RotateTransform(1);
                g3d5.DrawString(text[0], font6, solidBrush6, new System.Drawing.Rectangle(450, 115, 110, 50));
                playPanel.Refresh();
                if (text.Count == 2)
                {
                    g3d5 = Graphics.FromImage(playPanel.Image);
                    // The second line uses a light colour, 58 px and regular weight; the style
                    // variable is reset but not passed to this Font constructor.
                    solidBrush6 = new SolidBrush(System.Drawing.Color.FromArgb(251, 241, 193));
                    fontStyle = System.Drawing.FontStyle.Regular;
                    font6 = new Font(privateFonts1.Families[0], 58, GraphicsUnit.Pixel);
                    g3d5.RotateTransform(1);
                    g3d5.DrawString(text[1], font6, solidBrush6, new System.Drawing.Rectangle(240, 160, 395, 70));
                    playPanel.Refresh();
                }
            }


            if (ClipVm.ID == "Clip7" || ClipVm.ID == "Clip6")
            {
                playPanel.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontContentBgImg));
                Graphics g3d8 = Graphics.FromImage(playPanel.Image);
                SolidBrush solidBrush9 = new SolidBrush(System.Drawing.Color.FromArgb(28, 28, 29));
                System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
                fontStyle = fontStyle | System.Drawing.FontStyle.Bold;
                Font font9 = new Font(privateFonts1.Families[0], 54, fontStyle, GraphicsUnit.Pixel);
                g3d8.RotateTransform(6);
                g3d8.DrawString(text[0], font9, solidBrush9, new System.Drawing.Rectangle(710, 10, 400, 70));
                playPanel.Refresh();
                if (text.Count == 2)
                {
                    g3d8 = Graphics.FromImage(playPanel.Image);
                    solidBrush9 = new SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255));
                    // The second line switches to the other private font at 72 px bold, in white,
                    // under the same 6 degree rotation.
                    font9 = new Font(privateFonts0.Families[0], 72, fontStyle, GraphicsUnit.Pixel);
                    g3d8.RotateTransform(6);
                    g3d8.DrawString(text[1], font9, solidBrush9, new System.Drawing.Rectangle(690, 95, 610, 90));
                    playPanel.Refresh();
                }
            }
        }

        public List<string> ShowLableText(Label lable1, Label lablebg1, List<string> text, Label lable2, Label lablebg2, int textNum)
        {
            // aa refers to the caller's list, so trimming here also changes the list the caller
            // holds.
            List<string> aa = text;

            // Only one character is removed per call: if "HELLO" is too wide it becomes "HELL"
            // even when the overflow needs more than one.
            if (IsTextTrimmed(lable1, aa[0]))
            {
                aa[0] = aa[0].Substring(0, aa[0].Length - 1);

                if (t_memoEdit.SelectionStart != 0)
                {
                    // The caret is remembered because the memo text is reassigned below; if it
                    // lies past the shortened line, e.g. 5 against "HELL" of length 4, it is moved
                    // back to 4.
                    selectStart = t_memoEdit.SelectionStart;
                    if (selectStart > aa[0].Length)
                    {
                        selectStart = t_memoEdit.SelectionStart - 1;
                    }
                }

            }
            lable1.Content = aa[0];
            if (lablebg1 != null)
            {
                lablebg1.Content = aa[0];
            }

            if (textNum == 2)
            {

                if (aa.Count >= 2)
                {
                    if (IsTextTrimmed(lable2, aa[1]))
                    {
                        aa[1] = aa[1].Substring(0, aa[1].Length - 1);

                        if (t_memoEdit.SelectionStart != 0)
                        {
                            selectStart = t_memoEdit.SelectionStart;
                            // For the second line the caret is compared with the length of both
                            // lines joined by the two-character separator.
                            if (selectStart > (aa[0] + "\r\n" + aa[1]).Length)
                            {
                                selectStart = t_memoEdit.SelectionStart - 1;
                            }
                        }



                    }

                    lable2.Content = aa[1];

                    if (lablebg2 != null)
                    {
                        lablebg2.Content = aa[1];
                    }
                }
                else
                {
                    // With two labels but only one memo line, the labels are cleared only when
                    // that line is empty; a non-empty single line leaves the second label
                    // unchanged.
                    if (aa[0] == "")
                    {
                        lable1.Content = "";
                        if (lablebg1 != null)
                            lablebg1.Content = "";
                        if (lable2 != null)
                        {
                            lable2.Content = "";
                            if (lablebg2 != null)
                                lablebg2.Content = "";
                        }

                    }
                }


            }
            // The memo is rewritten with at most two lines even when only one label is shown, so
            // the second line is kept but not displayed.
            if (aa.Count >= 2)
            {
                t_memoEdit.Text = aa[0] + "\r\n" + aa[1];
            }
            else
            {
                t_memoEdit.Text = aa[0];
            }

            // Reassigning Text can leave the caret at 0; the remembered position is then restored
            // and cleared so it is not applied again.
            if (t_memoEdit.SelectionStart == 0)
            {
                if (selectStart != 0)
                {
                    t_memoEdit.SelectionStart = selectStart;
                    selectStart = 0;
                }

            }


            return aa;
        }

        private void SetSkin()
        {
            // Skin names are compared case-insensitively; any other skin keeps the memo's current
            // colours.
            if (SingletonBase<SkinManger.SkinManger>.Instance.CurrentSkin.Equals("darkskin", StringComparison.OrdinalIgnoreCase))
            {
                t_memoEdit.ForeColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
                t_memoEdit.BackColor = System.Drawing.ColorTranslator.FromHtml("#0f1014");
            }
            else if (SingletonBase<SkinManger.SkinManger>.Instance.CurrentSkin.Equals("lighterskin", StringComparison.OrdinalIgnoreCase))
            {
                t_memoEdit.ForeColor = System.Drawing.ColorTranslator.FromHtml("#545965");
                t_memoEdit.BackColor = System.Drawing.ColorTranslator.FromHtml("#e2e2e2");
            }
        }

        /// <summary>
        /// Relative until the constructor prefixes it with the cache path of the clip.
        /// </summary>
        private string PlayBgPath3d = @"3dphotoalbum\pic";

        public void SaveText()
        {
            // Written to FontBgImg while every render reloads FontContentBgImg, so the source
            // background is not overwritten.
            playPanel.Image.Save(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontBgImg), System.Drawing.Imaging.ImageFormat.Png);
        }

        public void InitText()
        {
            List<string> aa = new List<string>();
            // Default text comes from comma-separated content, e.g. "HELLO,WORLD" gives ["HELLO",
            // "WORLD"].
            string[] ss = System.Text.RegularExpressions.Regex.Split(ClipVm.BoxModel.FontContent, ",", RegexOptions.IgnoreCase);
            for (int a = 0; a < ss.Length; a++)
            {
                aa.Add(ss[a]);
            }
            ClipVm.Texts = aa;


        }
        public void setImg()
        {
            // The WPF background is numbered from 1: Index 0 loads bg_1.png.
            int index = ClipVm.Index + 1;
            playPanel.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontContentBgImg));
            bg3d.Source = GetImage(System.IO.Path.Combine(bgPath3d, string.Format("bg_{0}.png", index)));
        }


        public static ImageSource GetImage(string imagePath)
        {
            return ImageSourceUtil.GetImageSource(imagePath);
        }


        /// <summary>
        /// 絵の上に書込みを行います。
        /// </summary>
        /// <param name="text">書き込む文字列</param>
        /// <param name="solidBrush">書き込む文字列ブラシ</param>
        /// <param name="fontFamily">書き込む文字列のフォント</param>
        /// <param name="fontSize">書き込む文字列のフォントサイズ</param>
        /// <param name="rotateTransform">文字列の書き込み角度</param>
        /// <param name="rec">書き込む文字列の表示エリアレイアウト</param>
        /// <param name="isBlod">書き込む文字列が太字かフラグ</param>
        public void WriteImgText(string text, SolidBrush solidBrush, System.Drawing.FontFamily fontFamily, int fontSize, int rotateTransform, System.Drawing.Rectangle rec, bool isBlod)
        {
            // Like SetText, reloads the clean background first, so only this one string is on the
            // image; DrawString with a rectangle wraps and clips the text inside it.
            playPanel.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(PlayBgPath3d, ClipVm.BoxModel.FontContentBgImg));
            Graphics g3d1 = Graphics.FromImage(playPanel.Image);
            SolidBrush textBrush = solidBrush;
            Font font;
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (isBlod)
            {
                fontStyle = fontStyle | System.Drawing.FontStyle.Bold;
            }
            font = new Font(fontFamily, fontSize, fontStyle, GraphicsUnit.Pixel);
            g3d1.RotateTransform(rotateTransform);
            g3d1.DrawString(text, font, textBrush, rec);    //绘制文字                   
            playPanel.Refresh();
        }

        /// <summary>
        /// 判断要显示的文本框的文本是否超过指定的高
        /// </summary>
        /// <param name="text">要显示的文本</param>
        /// <param name="rowWidth">行宽</param>
        private bool IsTextTrimmed(TextBlock textBlock, string text, double rowWidth)
        {
            Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle,
                textBlock.FontWeight, textBlock.FontStretch);

            // The text is measured with the block's own font settings and the current thread
            // culture.
            FormattedText ft = new FormattedText(
                text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);
            // Measure if the width of the text is bigger that the width of the rectangle.
            //If the width of the text is larger than the width of the container is because the text will be at least in two lines.
            bool isTrimmed = ft.Width > rowWidth * 2;
            return isTrimmed;
        }

        /// <summary>
        /// Caret position kept across the memo rewrite in ShowLableText; 0 means nothing is
        /// pending.
        /// </summary>
        private int selectStart = 0;


        private bool IsTextTrimmed(Label lable, string text)
        {

            Typeface typeface = new Typeface(lable.FontFamily, lable.FontStyle,
                lable.FontWeight, lable.FontStretch);

            FormattedText ft = new FormattedText(
                    text,
                    System.Threading.Thread.CurrentThread.CurrentCulture,
                    lable.FlowDirection,
                    typeface,
                    lable.FontSize,
                    lable.Foreground);
            // Measure if the width of the text is bigger that the width of the rectangle.
            //If the width of the text is larger than the width of the container is because the text will be at least in two lines.
            bool isTrimmed = ft.Width > lable.Width - 2;
            return isTrimmed;

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {


            // The picture is saved before the lines are copied back and the window closes.
            this.SaveText();

            if (ClipVm.Texts == null)
            {
                ClipVm.Texts = new List<string>();
            }
            string[] ss = System.Text.RegularExpressions.Regex.Split(t_memoEdit.Text, "\r\n", RegexOptions.IgnoreCase);
            // The existing list is cleared and refilled rather than replaced, so anything holding
            // the same list sees the new lines.
            ClipVm.Texts.Clear();
            for (int a = 0; a < ss.Length; a++)
            {
                ClipVm.Texts.Add(ss[a]);
            }

            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancel resets the flag so edits rendered during this session are not reported as a
            // text update.
            isUpdateText = 0;
            this.Close();
        }

        private void headerRow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove lets the header row move the window; any exception it throws is
                    // swallowed, so a failed drag does nothing.
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
