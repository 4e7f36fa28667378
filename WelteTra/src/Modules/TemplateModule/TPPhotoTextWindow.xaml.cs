/*
 * Edits the text overlays of a template image and, on confirmation, renders the background plus
 * every text into a PNG. The view model supplies the background image, its pixel size, the list of
 * text infos, the selected text and the output path. While the user types, a hidden measuring
 * TextBlock has its font size stepped between the selected text's minimum and maximum so the text
 * still fits its box. The confirm button rebuilds gridForSave from the view model, scales it up to
 * the background's pixel size, saves the PNG and then copies the text infos into the clip's box
 * model.
 */
using WelteTra.Modules.TemplateModule.ViewModels;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// TPPhotoTextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TPPhotoTextWindow : Window
    {
        public ClipViewModel ClipVm { get; private set; }

        /// <summary>
        /// Set by the second constructor and used as the DataContext, so every handler below
        /// assumes it is non-null.
        /// </summary>
        public TpPhotoTextEditVM ViewModel { get; set; }

        /// <summary>
        /// Becomes 1 whenever a focused edit changes the text, and is reset to 0 by the close
        /// button or when confirming fails.
        /// </summary>
        public int isUpdateText = 0;

        /// <summary>
        /// Ratios and margins are multiplied by this, truncated and divided again, which keeps four
        /// decimal places, e.g. 1/3 becomes 0.3333.
        /// </summary>
        private int roundNum = 10000;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TPPhotoTextWindow()
        {
            InitializeComponent();
            // Ties the window to the application's main window.
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// 构造函数1
        /// </summary>
        /// <param name="viewModel"></param>
        public TPPhotoTextWindow(TpPhotoTextEditVM viewModel)
            : this()
        {
            try
            {
                this.ViewModel = viewModel;
                // The XAML bindings read from this view model.
                this.DataContext = this.ViewModel;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Matching ignores case and any unrecognised value falls back to Center; a null string
        /// throws from ToLower, which aborts the export.
        /// </summary>
        private TextAlignment GetTextAlignment(string textAlignment)
        {
            TextAlignment val = TextAlignment.Center;
            switch (textAlignment.ToLower())
            {
                case "left":
                    val = TextAlignment.Left;
                    break;
                case "center":
                    val = TextAlignment.Center;
                    break;
                case "justify":
                    val = TextAlignment.Justify;
                    break;
                case "right":
                    val = TextAlignment.Right;
                    break;
                default:
                    val = TextAlignment.Center;
                    break;
            }
            return val;
        }

        /// <summary>
        /// 导出当前界面结构
        /// </summary>
        private void ExportImageStructure()
        {

            try
            {
                // Ratio of background pixels to grid units, e.g. a 1080-high image in a 540-high
                // grid gives 2; grid margins are image margins divided by this.
                var scale = ViewModel.ContentBgImgHeight / gridForSave.Height;
                //背景图片
                gridForSave.Children.Clear();
                var img = new Image();
                img.Source = ImageSourceUtil.GetImageSource(ViewModel.ContentBgImg);
                gridForSave.Children.Add(img);

                //获取字幕信息
                foreach (var textInfo in ViewModel.TextInfos)
                {
                    TextBlock txtblkTitle = new TextBlock();
                    txtblkTitle.Text = textInfo.FontContent;
                    // An unparsable colour string throws here, which ends the export and is
                    // rethrown below.
                    txtblkTitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(textInfo.FontColor));
                    txtblkTitle.TextAlignment = GetTextAlignment(textInfo.FontAlignment);
                    txtblkTitle.FontSize = textInfo.CurFontSize;
                    // The style is looked up in this window's resources under the font family
                    // name; a missing key yields null and the default style.
                    txtblkTitle.Style = (Style)this.Resources[textInfo.FontFamily];
                    txtblkTitle.HorizontalAlignment = HorizontalAlignment.Left;
                    txtblkTitle.VerticalAlignment = VerticalAlignment.Top;
                    if (textInfo.IsBold)
                    {
                        txtblkTitle.FontWeight = FontWeights.Bold;
                    }

                    if (textInfo.IsWrap)
                    {
                        txtblkTitle.TextWrapping = TextWrapping.Wrap;
                    }

                    if (textInfo.IsShadow)
                    {
                        // Every shadowed text gets the same fixed colour, blur, depth and
                        // direction.
                        var sd = new DropShadowEffect();
                        sd.Color = (Color)ColorConverter.ConvertFromString("#303431");
                        sd.BlurRadius = 1d;
                        sd.ShadowDepth = 9d;
                        sd.Direction = 220d;
                        txtblkTitle.Effect = sd;
                    }
                   
              
                    txtblkTitle.Width = textInfo.FontWidth;
                    txtblkTitle.Height = textInfo.FontHeight;
                    //边距按比例缩放
                    double left = Math.Truncate(textInfo.MarginLeftForImage/ scale * roundNum)/roundNum;
                    double top = Math.Truncate(textInfo.MarginTopForImage / scale * roundNum) / roundNum;
                    double right =0;
                    var gridW = gridForSave.Width;
                    // When the text box would run past the grid's right edge, e.g. width 960, left
                    // 900, box 100, the overflow of -40 is used as a negative right margin;
                    // otherwise the right margin stays 0.
                    double marginRight = (gridW -(left+textInfo.FontWidth));//视频框宽度-文本框左边距-文本框宽度
                    if (marginRight<0)
                    right = marginRight;
                    txtblkTitle.Margin = new Thickness(left , top , right ,0);
                    TransformGroup transformGroup = new TransformGroup();
                    // Rotation is added first and the scale second, so the text is rotated before
                    // it is shrunk.
                    RotateTransform rotateTransform = new RotateTransform(textInfo.Angle);

                    transformGroup.Children.Add(rotateTransform);

                    // The inverse of scale, e.g. 540 / 1080 = 0.5, anchored at the top-left corner
                    // so the margin position is kept. With the grid later scaled by 2, a text ends
                    // up at its own font size and its image margin in the bitmap.
                    var scaleTrans = new ScaleTransform(Math.Truncate((gridForSave.Height / ViewModel.ContentBgImgHeight) * roundNum) / roundNum, Math.Truncate((gridForSave.Height / ViewModel.ContentBgImgHeight) * roundNum) / roundNum, 0d, 0d);
                    transformGroup.Children.Add(scaleTrans);

                    txtblkTitle.RenderTransform = transformGroup;
                    gridForSave.Children.Add(txtblkTitle);
                }

                SingletonBase<UserOperateDataService>.Instance.GeneralOperate("3DTemplate Text", "3DTemplate Text", false);
                // Forces measure and arrange so the new children have sizes before the grid is
                // rendered.
                gridForSave.UpdateLayout();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                // Rethrown so btnOK_Click logs it again and skips saving.
                throw ex;
            }
        }

        //确定
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "begin Bulid Image", null);
                // Must run before the grid's scale transform is set, because the export reads
                // gridForSave.Height to compute its ratios.
                ExportImageStructure();

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "Bulid Image finished", null);
                ScaleTransform myScaleTransform = new ScaleTransform();
                // Scales the whole grid up to the background's pixel size, e.g. 1000 / 540 =
                // 1.85185… truncated to 1.8518.
                myScaleTransform.ScaleX = Math.Truncate((ViewModel.ContentBgImgHeight / gridForSave.Height)*roundNum)/roundNum;
                myScaleTransform.ScaleY = Math.Truncate((ViewModel.ContentBgImgHeight / gridForSave.Height)*roundNum)/roundNum;
                myScaleTransform.CenterX = 0;
                myScaleTransform.CenterY = 0;
                gridForSave.RenderTransform = myScaleTransform;
                gridForSave.UpdateLayout();
                // FileMode.Create makes the file or overwrites an existing one at the output path.
                using (FileStream stream = new FileStream(ViewModel.BuildImgPath, FileMode.Create))
                {
                    // The bitmap is exactly the background's pixel size at 96 dpi; the width and
                    // height must print as integers, otherwise int.Parse throws and the catch
                    // below handles it.
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap(int.Parse(ViewModel.ContentBgImgWidth.ToString()), int.Parse(ViewModel.ContentBgImgHeight.ToString()), 96, 96, PixelFormats.Pbgra32);
                    renderBitmap.Render(gridForSave);
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                    encoder.Save(stream);
                }

                // Runs only after the PNG is written, so a failure anywhere above leaves the box
                // model's texts untouched.
                ViewModel.ClipVm.BoxModel.Texts.Clear();
                foreach (var item in this.ViewModel.TextInfos)
                {
                    ViewModel.ClipVm.BoxModel.Texts.Add(TextInfoModel.TransformTextInfo(item));
                }
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "save Image finished", null);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                isUpdateText = 0;
            }

            // Reached on success and on failure alike, so the window always closes after
            // confirming.
            this.Close();
        }

        //关闭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isUpdateText = 0;
            this.Close();
        }

        private void headerRow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // DragMove is only called while the left button is down, since it requires a
                // pressed primary button.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The measuring block starts from the newly selected text's stored size, so later
                // fitting works from that value.
                txtblkFontAutoSize.FontSize = ViewModel.CurrentTextInfo.CurFontSize;
           

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        private void t_memoEdit_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-button release handled so it goes no further.
            e.Handled = true;
        }

        private void CutCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string cutstring = t_memoEdit.SelectedText;
            // An empty selection does nothing; if the clipboard call throws, the selected text is
            // kept and the error logged.
            if (!String.IsNullOrEmpty(cutstring))
            {
                try
                {
                    Clipboard.SetDataObject(cutstring);
                    t_memoEdit.SelectedText = String.Empty;
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                }
            }
        }

        private void UndoCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void btnOK1_Click(object sender, RoutedEventArgs e)
        {

            // Shows the selected text's maximum, minimum and current font sizes.
            MessageBox.Show(string.Format("最大字号:{0} 最小字号:{1}  当前字号:{2}", ViewModel.CurrentTextInfo.MaxFontSize, ViewModel.CurrentTextInfo.MinFontSize, ViewModel.CurrentTextInfo.CurFontSize));
        }

        private void t_memoEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Changes not made while the editor has focus, such as binding updates, skip the
                // resizing.
                if (!t_memoEdit.IsFocused)
                    return;

                if (txtblkFontAutoSize.Text == "")
                {
                    // An empty measuring block resets the stored size to the maximum.
                    ViewModel.CurrentTextInfo.CurFontSize = ViewModel.CurrentTextInfo.MaxFontSize;
                }
                var num = 0;
                if (e.Changes.Count > 0)
                {
                    this.isUpdateText = 1;
                    txtblkFontAutoSize.UpdateLayout();

                    // Only the first change in the event is used; num is its net length change, so
                    // an equal-length replacement leaves the size alone.
                    int addnum = e.Changes.ToList().First().AddedLength;// 插入的长度
                    int offset = e.Changes.ToList().First().Offset;//插入的位置
                    int deletenum = e.Changes.ToList().First().RemovedLength;// 删除的长度

                    num = addnum - deletenum;
                    if (num > 0)
                    {
                        // Text grew: the font drops by 2 while the block's actual size exceeds its
                        // set size, never below the minimum. E.g. size 30, min 25: 28, 26, then 24
                        // clamps to 25 and the next pass stops.
                        while (txtblkFontAutoSize.Height < txtblkFontAutoSize.ActualHeight || txtblkFontAutoSize.Width < txtblkFontAutoSize.ActualWidth)
                        {
                            if (txtblkFontAutoSize.FontSize == ViewModel.CurrentTextInfo.MinFontSize)
                            {
                                break;
                            }
                            var i = txtblkFontAutoSize.FontSize - 2;
                            txtblkFontAutoSize.FontSize = i <= ViewModel.CurrentTextInfo.MinFontSize ? ViewModel.CurrentTextInfo.MinFontSize : i;
                            txtblkFontAutoSize.UpdateLayout();
                        }
                    }
                    else if (num < 0)
                    {
                        if (txtblkFontAutoSize.FontSize <= ViewModel.CurrentTextInfo.MaxFontSize)
                        {
                            // Text shrank: the font rises by 1 while the block still keeps its set
                            // width (no wrap) or height (wrap), stopping at the maximum, and the
                            // final -1 backs off the step that no longer fitted. E.g. size 20, max
                            // 22: tries 21, 22, then 23 breaks and ends at 22.
                            do
                            {
                                var i = txtblkFontAutoSize.FontSize + 1;
                                txtblkFontAutoSize.FontSize = i;
                                if (i - 1 == ViewModel.CurrentTextInfo.MaxFontSize)
                                {
                                    break;
                                }
                                txtblkFontAutoSize.UpdateLayout();
                            } while ((!ViewModel.CurrentTextInfo.IsWrap && txtblkFontAutoSize.Width == txtblkFontAutoSize.ActualWidth) || (ViewModel.CurrentTextInfo.IsWrap && txtblkFontAutoSize.Height == txtblkFontAutoSize.ActualHeight));

                            txtblkFontAutoSize.FontSize -= 1;
                        }

                    }

                    // The fitted size is written back so export and later selections use it.
                    ViewModel.CurrentTextInfo.CurFontSize = txtblkFontAutoSize.FontSize;
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, string.Format("MaxFontSize:{0} MinFontSize:{1} CurrentFontSize:{2}", ViewModel.CurrentTextInfo.MaxFontSize, ViewModel.CurrentTextInfo.MinFontSize, ViewModel.CurrentTextInfo.CurFontSize), null);
                }

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

    }
}
