/*
 * Backs a text-editing panel: it loads a text filter's HTML document onto the shared diagram
 * canvas, exposes the current text formatting as bindable properties, and writes edits back to the
 * timeline as a filter command. The public constructor stores the operation manager and filter id,
 * grabs a background frame on a worker thread, loads the HTML into canvas items and builds the
 * static FontParameter that SendTextAddCommand later reads. Every formatting property forwards to
 * one FontEditManagement instance, whose selection events refresh all bindings. Saving runs
 * through SaveMethod, from SaveCommand or from a boolean message on the Image token, and
 * UnLoadEdit detaches the message handler and events and clears the canvas.
 */
using WelteTra.AppStart;
using WelteTra.Modules.PlayerMainModel;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Enums;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.Unitity.Speed;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WelteTra.Primitives.Controls;
using WelteTra.Components.FontPropertyEdit;
using Image = System.Windows.Controls.Image;
using SelneTro.Feedback;
using SelneTro.Models.Interfaces;

namespace WelteTra.Components
{
    public class FontEditVM : ViewModelBase
    {
        /// <summary>
        /// Static token passed as the recipient key to MessengerHelper.Register and Unregister, so
        /// every instance registers and unregisters under the same key.
        /// </summary>
        private static object fontEditKey = new object();

        /// <summary>
        /// Editing engine that every formatting property reads and writes. It is created at the end
        /// of the private constructor, so it is still null when UnLoadEdit first runs there, which
        /// is why UnLoadEdit checks it before detaching handlers.
        /// </summary>
        private FontEditManagement fontEditManagement;

        /// <summary>
        /// The alignment flags compare the enum's name as text and return false while the engine is
        /// null. Each setter acts only on true, so a false write, such as an option being
        /// unchecked, leaves the alignment as it is.
        /// </summary>
        public bool IsFontAlignLeft
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Left"; }
            set { if (value && fontEditManagement != null) { fontEditManagement.FontAlignment = TextAlignment.Left; } }
        }

        public bool IsFontAlignRight
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Right"; }
            set { if (value && fontEditManagement != null) { fontEditManagement.FontAlignment = TextAlignment.Right; } }
        }

        public bool IsFontAlignCenter
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Center"; }
            set { if (value && fontEditManagement != null) { fontEditManagement.FontAlignment = TextAlignment.Center; } }
        }

        /// <summary>
        /// Passes the family name straight through; writes are dropped until the engine exists.
        /// </summary>
        public string FontFamily
        {
            get { return fontEditManagement?.FontFamily; }
            set { if (fontEditManagement != null) fontEditManagement.FontFamily = value; }
        }

        public int FontForegroundIndex
        {
            // Matches the foreground colour against the palette while ignoring alpha. A
            // SolidColorBrush prints as #AARRGGBB, so after lowercasing, Substring(3, 6) keeps
            // RRGGBB and "#ff" is put in front. For example, "#80FF0000" becomes "#ffff0000". The
            // result is -1 when no palette entry matches.
            get
            {
                string fontColorStr = fontEditManagement?.Foreground?.ToString()?.ToLower();
                fontColorStr = "#ff" + fontColorStr.Substring(3, 6);
                return FontForegroundList.FindIndex(t => t.SelectedValue == fontColorStr);
            }
            set
            {
                // A negative index, as a combo box reports with nothing selected, is ignored.
                if (value >= 0 && fontEditManagement != null)
                {
                    //文字透明度
                    string fontColorStr1 = fontEditManagement?.Foreground?.ToString()?.ToLower();
                    // The current foreground is parsed only to read its alpha.
                    var colorFont1 = (Color)ColorConverter.ConvertFromString(fontColorStr1);

                    //文字颜色
                    string fontColorStr = FontForegroundList[value].SelectedValue;
                    var colorFont = (Color)ColorConverter.ConvertFromString(fontColorStr);
                    // The old alpha is copied onto the chosen colour because every palette entry
                    // is fully opaque and the text opacity lives only in this alpha byte. For
                    // example, a current #80xxxxxx and a choice of #ff447bdc give #80447bdc.
                    colorFont.A = colorFont1.A;

                    fontEditManagement.Foreground = new SolidColorBrush(colorFont);
                }
            }
        }

        public int BackgroundIndex
        {
            // Compares the full lowercased brush text, alpha included. A background that matches
            // nothing, or is null, maps to the last entry, which is the transparent item that
            // InitiData appends to BackgroundList.
            get
            {
                string fontBackgroundStr = fontEditManagement?.Background?.ToString().ToLower();
                var index = BackgroundList.FindIndex(t => t.SelectedValue == fontBackgroundStr);
                if (index < 0)
                    index = BackgroundList.Count - 1;
                return index;
            }
            set
            {
                if (value >= 0 && fontEditManagement != null)
                {
                    // Unlike the foreground, the background keeps no earlier alpha. The chosen
                    // entry is used as it is, and the final entry's value is the text of
                    // Colors.Transparent.
                    string fontColorStr = BackgroundList[value].SelectedValue;
                    var colorFont = (Color)ColorConverter.ConvertFromString(fontColorStr);

                    fontEditManagement.Background = new SolidColorBrush(colorFont);
                }
            }
        }

        /// <summary>
        /// Reads false while no engine exists; writes before then are dropped.
        /// </summary>
        public bool FontIsBold
        {
            get { return fontEditManagement?.FontIsBold ?? false; }
            set
            {
                if (fontEditManagement != null)
                {
                    fontEditManagement.FontIsBold = value;
                }
            }
        }

        public bool FontIsItalic
        {
            get { return fontEditManagement?.FontIsItalic ?? false; }
            set
            {
                if (fontEditManagement != null)
                {
                    fontEditManagement.FontIsItalic = value;
                }
            }
        }
        public string FontLineSpacing
        {
            get
            {
                // NaN is how the engine marks automatic line spacing, and it is shown as "auto".
                // Invariant culture keeps "1.5" written with a dot whatever the user's locale.
                var value = fontEditManagement.FontLineSpacing;
                if (Double.IsNaN(value))
                    return "auto";
                else
                    return value.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                if (fontEditManagement != null)
                {
                    // "auto" maps back to NaN, and any other text is parsed with the invariant
                    // culture. Text that is neither "auto" nor a number makes double.Parse throw
                    // out of the setter.
                    double LineSpacing = value == "auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
                    fontEditManagement.FontLineSpacing = LineSpacing;
                }
            }
        }

        public string FontSize
        {
            // Kept as a string so it matches the string values in FontSizeList directly.
            get { return fontEditManagement?.FontSize; }
            set
            {
                if (fontEditManagement != null)
                {
                    fontEditManagement.FontSize = value;
                }
            }
        }

        public double Opacity
        {
            // Turns the foreground alpha into a 0–1 fraction, for example alpha 128 gives 128 /
            // 255 ≈ 0.502.
            get
            {
                string fontColorStr1 = fontEditManagement?.Foreground?.ToString()?.ToLower();
                var colorFont1 = (Color)ColorConverter.ConvertFromString(fontColorStr1);

                return colorFont1.A / 255.0;
            }
            set
            {
                // Expects a fraction from 0 to 1; negative values are ignored. The colour channels
                // stay the same and only alpha is replaced.
                if (value >= 0 && fontEditManagement != null)
                {
                    //文字透明度
                    string fontColorStr1 = fontEditManagement?.Foreground?.ToString()?.ToLower();
                    var colorFont1 = (Color)ColorConverter.ConvertFromString(fontColorStr1);

                    // The cast truncates, so 0.5 gives 127.5 and then 127, and a read after a
                    // write can differ slightly from the value written.
                    colorFont1.A = (byte)(value * 255);

                    Brush fontFillBrush = new SolidColorBrush(colorFont1);
                    fontEditManagement.Foreground = fontFillBrush;
                }
            }
        }

        /// <summary>
        /// Plain text of the edited content. SetSelection, RemoveText and AddText convert flat
        /// character offsets into line and column pairs against this text.
        /// </summary>
        public string FontContent
        {
            get => fontEditManagement?.FontContent;
        }

        /// <summary>
        /// These combo-box sources are filled once by InitiData. In every item the two constructor
        /// arguments are equal, except in the final background entry.
        /// </summary>
        public List<CoustomerComboBoxItem> FontFamiliyList { get; private set; }

        public List<CoustomerComboBoxItem> LetterSpacingList { get; private set; }

        public List<CoustomerComboBoxItem> LineSpacingList { get; private set; }

        public List<CoustomerComboBoxItem> FontSizeList { get; private set; }

        /// <summary>
        /// 49 fully opaque colours in four groups, the last being eight greys from black to white.
        /// BackgroundList starts as a copy of this list.
        /// </summary>
        public List<CoustomerComboBoxItem> FontForegroundList { get; private set; }

        public List<CoustomerComboBoxItem> BackgroundList { get; private set; }

        //字体
        private int[] _Size_comboBoxEditData = new int[] { 8, 10, 12, 14, 16, 18, 20, 22, 24, 28, 32, 36, 40, 44, 48, 56, 62, 64, 68, 72, 80 };
        //行距
        private string[] _Line_comboBoxEditData = new string[] { "1", "1.5", "2", "2.5", "3" };
        //文字间距
        private int[] _Letter_comboBoxEditData = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20, 25, 30, 35, 40, 50 };

        /// <summary>
        /// Cache path of the background frame, written from the worker task that the public
        /// constructor starts.
        /// </summary>
        private string imagePath = string.Empty;
        /// <summary>
        /// Stays empty until the public constructor has reached its HTML load; ReSetCommandExecute
        /// does nothing while it is empty.
        /// </summary>
        private string _EditHTMLPath = string.Empty;
        private string _FilterID = string.Empty;
        /// <summary>
        /// Static, so whichever instance calls SendTextAddCommand uses the parameters of the most
        /// recently opened editor. The public constructor replaces it.
        /// </summary>
        private static FontParameter t_fontParameter = null;
        /// <summary>
        /// Static operation manager, read by GetTextFPS, ReSetCommandExecute and SendTextAddCommand
        /// to find videos and filters in its logs.
        /// </summary>
        private static OptManager t_operator = null;
        /// <summary>
        /// Times the HTML load and each save for the log and console lines.
        /// </summary>
        private Stopwatch watch = new Stopwatch();
        private FontEditVM()
        {
            // UnLoadEdit runs first so that any earlier registration under the shared key is
            // removed and the canvas is emptied before this instance registers and loads.
            UnLoadEdit();
            InitiData();
            InitiCommand();
            // A false message only saves. A true message also ends editing, closes the edit region
            // and tears the editor down.
            MessengerHelper.Register<bool>(fontEditKey, TimeLineTokenType.Image, (t) =>
            {
                SaveMethod();
                if (t)
                {
                    fontEditManagement.SetEditing(false);

                    AppContextManager.Instance.NavService.CloseView(RegionNames.EditRegion);
                    UnLoadEdit();
                }
            });
            // Created after the handler is registered; the handler only reaches it when a message
            // arrives.
            fontEditManagement = new FontEditManagement();
        }

        /// <summary>
        /// is called from edit region
        /// </summary>
        /// <param name="optmanager"></param>
        /// <param name="addClipConten"></param>
        /// <param name="filterId"></param>
        public FontEditVM(OptManager optmanager, AddClipContent addClipConten, string filterId) : this()
        {
            // Any failure below, including the filterId check, is only logged, and the editor
            // stays partly loaded.
            try
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, ">>>>>>>Show Text Edit>>>>>>>>"+DateTime.Now.ToString("yyyy/MM/dd/ hh:mm:ss:fff"));
                if (string.IsNullOrWhiteSpace(filterId))
                    throw new ArgumentNullException(nameof(filterId));
                MaterialModel model = null;

                AddClipContent content = null;
                content = addClipConten;
                // A null clip content makes this line throw into the catch.
                model = content.RawModel;

                // Set before the worker task starts because GetTextFPS, called inside it, reads
                // the videos from this operator.
                t_operator = optmanager;
                _FilterID = filterId;
                watch.Restart();
                // The frame grab runs off the UI thread, and only setting the canvas background
                // goes back through the dispatcher. The task is not awaited, so the HTML load
                // below runs while it works and the background can appear later.
                Task.Factory.StartNew(() =>
                {
                    imagePath = Path.Combine(PathUtils.TempFilesCachPath, filterId + ".jpg");

                    // Frame position inside the source media at which the background snapshot is
                    // taken.
                    var offsetForeach = GetTextFPS(content, _FilterID);
                    this.GetHtmlBgImage(content == null ? 0 : offsetForeach, imagePath, model);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        WelteTra.Modules.PlayerMainModel.DiagramCanvasManagement.Get_Instance.DiagramCanvas.SetBackgroundImg(imagePath);
                    });
                });
                _EditHTMLPath = Path.Combine(PathUtils.TempFilesCachPath, _FilterID + ".HTML");

                // Both events refresh every bound property. UnLoadEdit detaches them again.
                fontEditManagement.SelectionItemChanged += FontEditManagement_SelectionItemChanged;
                fontEditManagement.TextSelectionChanged += FontEditManagement_TextSelectionChanged;

                DiagramCanvasManagement.Get_Instance.SetFontEditManagement(fontEditManagement);
                // The current canvas children are handed to the load, and whatever items it
                // returns are added. The layout is then updated and a default item selected.
                var addItems = fontEditManagement.LoadHtmlDocument(_EditHTMLPath, _FilterID,
                    DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.OfType<CanvasItem>());
                DiagramCanvasManagement.Get_Instance.DiagramCanvas.AddRange(addItems);
                DiagramCanvasManagement.Get_Instance.DiagramCanvas.UpdateItemLayOut();
                DiagramCanvasManagement.Get_Instance.SetDefaultSelectionCanvasItem();

                // Binds the save parameters to this filter and its raw model. SendTextAddCommand
                // reads them.
                t_fontParameter = null;
                t_fontParameter = new FontParameter()
                {
                    _FilterId = _FilterID,
                    _MaterialModel = model,
                };
                watch.Stop();
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"FontEditVM LoadHtml >>>>>>> ID:{_FilterID},Path:{_EditHTMLPath} ms:{watch.ElapsedMilliseconds}");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        public ICommand ReSetCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        /// <summary>
        /// Restores the filter's HTML from its raw model, rebuilds the canvas from it and reselects
        /// the item at the same child position as before. For example, index 2 with three reloaded
        /// items selects the third; with only two, the first is selected instead.
        /// </summary>
        private void ReSetCommandExecute(object obj)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_EditHTMLPath))
                {
                    //click Reset button will invoke this method
                    var selectedItem = DiagramCanvasManagement.Get_Instance.DiagramCanvas.SelectedItem;
                    // IndexOf gives -1 when nothing is selected, which the bounds check below
                    // turns into the first-item fallback.
                    int removeIndex = DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.IndexOf(selectedItem);
                    var filter = t_operator?.OptData?.Logs?._filters?.FirstOrDefault(t => t.ID == _FilterID);

                    if (filter != null && filter.RawModel != null)
                    {
                        try
                        {
                            // If the copy fails, it is logged and the reload still reads whatever
                            // file is at _EditHTMLPath.
                            FileHelper.CopyHtml(filter.RawModel, _FilterID);
                        }
                        catch (Exception ex)
                        {
                            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "text reset copy html fail.", ex);
                        }
                    }

                    DiagramCanvasManagement.Get_Instance.DiagramCanvas.ClearAll();
                    DiagramCanvasManagement.Get_Instance.DiagramCanvas.AddRange(this.fontEditManagement.LoadHtmlDocument(_EditHTMLPath, _FilterID, null, true));
                    DiagramCanvasManagement.Get_Instance.DiagramCanvas.UpdateItemLayOut();

                    // Cast is lazy and FirstOrDefault stops at the first child, so only that child
                    // has to be a FontCanvasItem here.
                    FontCanvasItem font = DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.Cast<FontCanvasItem>().FirstOrDefault();
                    if (DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.Count > 0
                        && DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.Count > removeIndex
                        && removeIndex >= 0)
                    {
                        var target = DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children[removeIndex] as FontCanvasItem;

                        if (target != null)
                            font = target;
                    }
                    DiagramCanvasManagement.Get_Instance.DiagramCanvas.SelectedItem = font;
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Saves first, then ends editing and unloads, and only then announces completion on the
        /// Image token with true.
        /// </summary>
        private void SaveCommandExecute(object obj)
        {
            try
            {
                SaveMethod();
                fontEditManagement.SetEditing(false);

                UnLoadEdit();

                MessengerHelper.Send<bool>(TimeLineTokenType.Image, true);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Both selection events raise change notices for all formatting properties, plus
        /// FontContent, which NotifyPropertyChanged does not include.
        /// </summary>
        private void FontEditManagement_SelectionItemChanged(object sender, EventArgs e)
        {
            try
            {
                NotifyPropertyChanged();
                this.OnPropertyChanged("FontContent");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        private void FontEditManagement_TextSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                NotifyPropertyChanged();
                this.OnPropertyChanged("FontContent");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Font family names left out of FontFamiliyList. The match is exact and case-sensitive.
        /// </summary>
        private List<string> GetNoSuppertFonts()
        {
            var notSupport = new List<string>() {
                 "Bookshelf Symbol 7"
                ,"HoloLens MDL2 Assets"
                ,"Marlett"
                ,"MS Outlook"
                ,"MS Reference Specialty"
                ,"MT Extra"	
                ,"Segoe MDL2 Assets"
                ,"TeamViewer15"		
                ,"Webdings"
                ,"Wingdings"
                ,"Wingdings 2"	
                ,"Wingdings 3"	
                ,"NumberOnly"
            };
            return notSupport;
        }
        private void InitiData()
        {
            try
            {
                // 获取主流字体
                FontFamiliyList = new List<CoustomerComboBoxItem>();
                // InstalledFontCollection lists the families installed on the machine; each family
                // whose name is not in the excluded list is offered with its name as both text and
                // value.
                var fonts = new InstalledFontCollection();
                var families = fonts.Families;
                var notSupport = GetNoSuppertFonts();
                foreach (var item in families)
                {
                    if (notSupport.Exists(t => t == item.Name))
                    {
                        continue;
                    }
                    FontFamiliyList.Add(new CoustomerComboBoxItem(item.Name, item.Name));
                }

                // 获取颜色列表
                FontForegroundList = new List<CoustomerComboBoxItem>(48){
                    new CoustomerComboBoxItem("#ffbbd7f2", "#ffbbd7f2"),
                    new CoustomerComboBoxItem("#ffc8bbf2", "#ffc8bbf2"),
                    new CoustomerComboBoxItem("#fff1bbf2", "#fff1bbf2"),
                    new CoustomerComboBoxItem("#fff19ddd", "#fff19ddd"),
                    new CoustomerComboBoxItem("#fff2bbc9", "#fff2bbc9"),
                    new CoustomerComboBoxItem("#fff2d6bb", "#fff2d6bb"),
                    new CoustomerComboBoxItem("#ffe5f2bb", "#ffe5f2bb"),
                    new CoustomerComboBoxItem("#ffbbf2bb", "#ffbbf2bb"),
                    new CoustomerComboBoxItem("#ffbbf2e4", "#ffbbf2e4"),

                    new CoustomerComboBoxItem("#ff6aace2", "#ff6aace2"),
                    new CoustomerComboBoxItem("#ff826ae2", "#ff826ae2"),
                    new CoustomerComboBoxItem("#ffdc6ae2", "#ffdc6ae2"),
                    new CoustomerComboBoxItem("#ffe26a8e", "#ffe26a8e"),
                    new CoustomerComboBoxItem("#ffe2a06a", "#ffe2a06a"),
                    new CoustomerComboBoxItem("#ffcae26a", "#ffcae26a"),
                    new CoustomerComboBoxItem("#ff70e26a", "#ff70e26a"),
                    new CoustomerComboBoxItem("#ff6ae2be", "#ff6ae2be"),
                    new CoustomerComboBoxItem("#ff447bdc", "#ff447bdc"),
                    new CoustomerComboBoxItem("#ff6544bc", "#ff6544bc"),
                    new CoustomerComboBoxItem("#ffbc44b8", "#ffbc44b8"),
                    new CoustomerComboBoxItem("#ffbc445f", "#ffbc445f"),
                    new CoustomerComboBoxItem("#ffbc8344", "#ffbc8344"),
                    new CoustomerComboBoxItem("#ff9bbc44", "#ff9bbc44"),
                    new CoustomerComboBoxItem("#ff44bc47", "#ff44bc47"),
                    new CoustomerComboBoxItem("#ff44bca1", "#ff44bca1"),

                    new CoustomerComboBoxItem("#ff144791", "#ff144791"),
                    new CoustomerComboBoxItem("#ff3e1491", "#ff3e1491"),
                    new CoustomerComboBoxItem("#ff911485", "#ff911485"),
                    new CoustomerComboBoxItem("#ff911428", "#ff911428"),
                    new CoustomerComboBoxItem("#ff915e14", "#ff915e14"),
                    new CoustomerComboBoxItem("#ff669114", "#ff669114"),
                    new CoustomerComboBoxItem("#ff149120", "#ff149120"),
                    new CoustomerComboBoxItem("#ff14917d", "#ff14917d"),
                    new CoustomerComboBoxItem("#ff112754", "#ff112754"),
                    new CoustomerComboBoxItem("#ff2d1154", "#ff2d1154"),
                    new CoustomerComboBoxItem("#ff541148", "#ff541148"),
                    new CoustomerComboBoxItem("#ff541116", "#ff541116"),
                    new CoustomerComboBoxItem("#ff543e11", "#ff543e11"),
                    new CoustomerComboBoxItem("#ff385411", "#ff385411"),
                    new CoustomerComboBoxItem("#ff11541d", "#ff11541d"),
                    new CoustomerComboBoxItem("#ff11544f", "#ff11544f"),

                    
                    new CoustomerComboBoxItem("#ff000000", "#ff000000"),
                    new CoustomerComboBoxItem("#ff292929", "#ff292929"),
                    new CoustomerComboBoxItem("#ff4c4c4c", "#ff4c4c4c"),
                    new CoustomerComboBoxItem("#ff707070", "#ff707070"),
                    new CoustomerComboBoxItem("#ff949494", "#ff949494"),
                    new CoustomerComboBoxItem("#ffb8b8b8", "#ffb8b8b8"),
                    new CoustomerComboBoxItem("#ffdbdbdb", "#ffdbdbdb"),
                    new CoustomerComboBoxItem("#ffffffff", "#ffffffff"),
                };
                // A new list holding the same palette items, with the transparent entry appended
                // last, where BackgroundIndex's fallback expects it.
                BackgroundList = new List<CoustomerComboBoxItem>(FontForegroundList);
                BackgroundList.Add(new CoustomerComboBoxItem(String.Empty, Colors.Transparent.ToString()));

                // 初始化字体大小列表项值
                FontSizeList = new List<CoustomerComboBoxItem>();
                // The numeric presets become strings that are used as both display and value.
                for (var i = 0; i < _Size_comboBoxEditData.Length; i++)
                {
                    FontSizeList.Add(new CoustomerComboBoxItem(_Size_comboBoxEditData[i].ToString(),
                        _Size_comboBoxEditData[i].ToString()));
                }
                // 初始化文字间距数据项
                LetterSpacingList = new List<CoustomerComboBoxItem>();
                for (var i = 0; i < _Letter_comboBoxEditData.Length; i++)
                {
                    LetterSpacingList.Add(new CoustomerComboBoxItem(_Letter_comboBoxEditData[i].ToString(),
                        _Letter_comboBoxEditData[i].ToString()));
                }
                // 初始化文字行距数据项
                LineSpacingList = new List<CoustomerComboBoxItem>();
                for (var i = 0; i < _Line_comboBoxEditData.Length; i++)
                {
                    // The line-spacing presets are already strings. Their values, such as "1.5",
                    // are what the FontLineSpacing setter parses.
                    LineSpacingList.Add(new CoustomerComboBoxItem(_Line_comboBoxEditData[i].ToString(),
                        _Line_comboBoxEditData[i].ToString()));
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        private void InitiCommand()
        {
            // Both commands route to the execute methods below; no can-execute check is supplied.
            ReSetCommand = new CommandBase(ReSetCommandExecute);
            SaveCommand = new CommandBase(SaveCommandExecute);
        }

        private void SaveMethod()
        {
            try
            {
                watch.Restart();
                // A filter command is sent when the engine reports the save succeeded, or when
                // editing is no longer active even if the save returned false.
                if (fontEditManagement.SaveHtmlDocument(DiagramCanvasManagement.Get_Instance.DiagramCanvas.Children.OfType<CanvasItem>(), _EditHTMLPath)
                    || !fontEditManagement.GetEditing())

                    SendTextAddCommand();
                watch.Stop();
                Console.WriteLine($">>>Save:{watch.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, $"Copy text editing TempFiles/currentPicture.jpg fail", ex);
            }
        }
        /// <summary>
        /// Turns the saved HTML into a modify-filter command for the timeline. It copies the
        /// material's effect properties, points "resource" at the HTML file, and queues a delete
        /// and a modify for the matching filter.
        /// </summary>
        private void SendTextAddCommand()
        {
            try
            {
                // Nothing is sent before a public constructor has run far enough to set the
                // parameters.
                if (t_fontParameter == null)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "add text filter parameter is null");
                    return;
                }
                Dictionary<object, object> dicItem = new Dictionary<object, object>();


                // The entries are copied into a new dictionary, so EffectJson itself is not
                // changed.
                if (t_fontParameter._MaterialModel.EffectJson != null)
                {
                    foreach (var item in t_fontParameter._MaterialModel.EffectJson)
                    {
                        dicItem.Add(item.Key, item.Value);
                    }
                }

                string fileName = Path.Combine(PathUtils.TempFilesCachPath, t_fontParameter._FilterId + ".HTML");
                // Overwrites any "resource" key that came from EffectJson.
                dicItem["resource"] = fileName;
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "FontEditVM SendTextAddCommand: fileName>>" + fileName);
                // If the filter id is not in the operator's logs, nothing is sent and nothing is
                // logged.
                var _filter = t_operator.OptData.Logs._filters.FirstOrDefault(t => t.ID == t_fontParameter._FilterId);
                if (_filter != null)
                {
                    // An empty text type resets the insert offset to zero before the filter is
                    // written back.
                    if (_filter.RawModel.TextType == "")
                    {
                        _filter.InsertSeconds = 0;
                    }
                    _filter.Property = dicItem;

                    DeleteFilterContent _delete = new DeleteFilterContent()
                    {
                        FilterID = _filter.ID,
                        Index = -1,
                        TrackID = _filter.TrackID
                    };

                    var commandModel2 = new CommandModel();

                    // The result of running the command is posted on the VideoParam token from the
                    // UI thread.
                    commandModel2.CallBlackAction = (t) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessengerHelper.Send<bool>(TimeLineTokenType.VideoParam, t);
                        });

                    };
                    // Delete and modify travel together in one command model, in this order, for
                    // the same filter id and track.
                    commandModel2.Add(SelneTro.Models.MovieCommand.DeleteFilter, _delete);
                    commandModel2.Add(SelneTro.Models.MovieCommand.ModifyFilter, _filter);

                    // Marks the project as changed before the command is queued.
                    SingletonBase<ProjectManagerImpl>.Instance.Changed = true;

                    CommandFactory.Instance.AddCommand(commandModel2);
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Asks the playback client to write one frame of the material's preview to imageOutPath.
        /// The call is synchronous and its success flag is returned. A null model gives a null
        /// source file, and exceptions return false.
        /// </summary>
        private bool GetHtmlBgImage(int position, string imageOutPath, MaterialModel model = null)
        {
            try
            {
                var cutModel = new SnapPicContent()
                {
                    FileName = model?.PreviewPath,
                    OutFile = imageOutPath,
                    Position = position,
                    Profile = "hdv_720_25p"
                };

                string command = CommandBuilder.BuildCommand(MovieCommand.SnapPic, cutModel);
                var state = SelneTroClient.CutContext.PlayControl(command);

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"FontEditVM GetHtmlBgImage >>Json:{command}, State:{state}");
                if (!state)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "Font Cut BgImg Fail");
                }

                return state;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                return false;
            }
        }

        /// <summary>
        /// Raises change notices for the ten formatting properties. Opacity and FontContent are not
        /// among them, so a new bindable property has to be added here to follow selection changes.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            try
            {
                OnPropertyChanged("IsFontAlignLeft");
                OnPropertyChanged("IsFontAlignRight");
                OnPropertyChanged("IsFontAlignCenter");
                OnPropertyChanged("FontFamily");
                OnPropertyChanged("FontIsBold");
                OnPropertyChanged("FontIsItalic");
                OnPropertyChanged("FontLineSpacing");
                OnPropertyChanged("FontSize");
                OnPropertyChanged("FontForegroundIndex");
                OnPropertyChanged("BackgroundIndex");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Tears the editor down: it removes the Image registration under the shared key, detaches
        /// the engine's events when the engine exists, and empties the canvas. Each failure is
        /// logged.
        /// </summary>
        private void UnLoadEdit()
        {
            try
            {
                MessengerHelper.Unregister<bool>(fontEditKey, TimeLineTokenType.Image, null);

                if (fontEditManagement != null)
                {
                    fontEditManagement.SelectionItemChanged -= FontEditManagement_SelectionItemChanged;
                    fontEditManagement.TextSelectionChanged -= FontEditManagement_TextSelectionChanged;
                }
                DiagramCanvasManagement.Get_Instance.DiagramCanvas.ClearAll();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Works out the source-media frame shown for this filter. reValue starts at the clip's In.
        /// The lengths of earlier videos are summed inclusively, as Out − In + 1. If the clip holds
        /// this filter, reValue becomes filter In − preceding + clip In. For example, earlier
        /// videos 0–99 and 0–49 give 150, and filter In 200 with clip In 30 gives 80. Speed then
        /// scales it, so 2 gives 160. Reversed with FpsLength 500, the result is 499 − 160 = 339.
        /// On failure, the last value reached is returned.
        /// </summary>
        private int GetTextFPS(AddClipContent content, string filterID)
        {
            var reValue = 0;
            try
            {
                reValue = int.Parse(content.In);

                var precedingFrames = 0;
                for (int i = 0; i < content.Index; i++)
                {
                    var video = t_operator.OptData.Logs._videos[i];
                    precedingFrames += (int.Parse(video.Out) - int.Parse(video.In)) + 1;
                }

                var findInfo = content.EffectIds.Find(t => t.ID == _FilterID);
                if (findInfo != null)
                {
                    reValue = int.Parse(findInfo.In) - precedingFrames + int.Parse(content.In);
                }

                var speedValue = SpeedUtil.GetSpeedValue(content.Resource);
                var isReverce = SpeedUtil.GetIsReverse(content.Resource);
                var sourceFrame = reValue * speedValue;
                if (isReverce)
                    reValue = (int)((content.RawModel.FpsLength - 1) - sourceFrame);
                else
                    reValue = (int)sourceFrame;

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);

            }
            return reValue;
        }
        public void SetSelection(int startOffset, int selectionLength)
        {
            try
            {
                int startOffsetLine = FontContent.GetLineIndexFromCharacterIndex(startOffset);
                int startOffsetIndex = startOffset - FontContent.GetCharacterIndexFromLineIndex(startOffsetLine);

                int endOffsetLine = FontContent.GetLineIndexFromCharacterIndex(startOffset + selectionLength);
                int endOffsetIndex = startOffset + selectionLength - FontContent.GetCharacterIndexFromLineIndex(endOffsetLine);

                fontEditManagement?.SetSelectionText(startOffsetLine, startOffsetIndex, endOffsetLine, endOffsetIndex);
                NotifyPropertyChanged();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }
        /// <summary>
        /// Converts the start and end of the removed range into line and column pairs against
        /// FontContent. Unlike SetSelection, it raises no change notices.
        /// </summary>
        public void RemoveText(int offset, int removedLength)
        {
            try
            {
                int endOffsetLine = FontContent.GetLineIndexFromCharacterIndex(offset);
                int endOffsetIndex = offset - FontContent.GetCharacterIndexFromLineIndex(endOffsetLine);

                int maxOffsetLine = FontContent.GetLineIndexFromCharacterIndex(offset + removedLength);
                int maxOffsetIndex = offset + removedLength - FontContent.GetCharacterIndexFromLineIndex(maxOffsetLine);

                fontEditManagement.RemoveText(endOffsetLine, endOffsetIndex, maxOffsetLine, maxOffsetIndex);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }
        /// <summary>
        /// textContent is the text after the insert, and the inserted piece is cut from it at
        /// offset. Its position is located in FontContent. A range outside textContent throws and
        /// is logged.
        /// </summary>
        public void AddText(int offset, int addLength, string textContent)
        {
            try
            {
                string addText = textContent.Substring(offset, addLength);

                int addOffsetLine = FontContent.GetLineIndexFromCharacterIndex(offset);
                int addOffsetIndex = offset - FontContent.GetCharacterIndexFromLineIndex(addOffsetLine);

                fontEditManagement.AddText(addOffsetLine, addOffsetIndex, addText);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// 用来生成svg在编辑页中的效果展示
        /// </summary>
        public void GenerateSVGItem( )
        {
            // Runs only when a rendered png for this filter exists in the cache. It then adds a
            // canvas-sized item that cannot be selected or edited, holding an 800 by 450 image
            // stretched to fill it.
            var svgImagePath = Path.Combine(PathUtils.TempFilesCachPath, _FilterID + "_svg.png");
            if (File.Exists(svgImagePath))
            {
                var svgItem = new CanvasItem()
                {
                    Width = DiagramCanvasManagement.Get_Instance.DiagramCanvas.Width,
                    Height = DiagramCanvasManagement.Get_Instance.DiagramCanvas.Height,
                    SelectEnable = false,
                    Editable = false
                };
                var svgItemImg = new Image() { Width = 800, Height = 450, Stretch = System.Windows.Media.Stretch.Fill };
                svgItemImg.Source = GetImage(svgImagePath);
                svgItem.Content = svgItemImg;
                DiagramCanvasManagement.Get_Instance.DiagramCanvas.AddItem(svgItem);
            }
        }

        /// <summary>
        /// Reads the whole file into memory. OnLoad caching decodes it during EndInit, so the
        /// stream can be disposed afterwards and the file is not held open. Freeze makes the bitmap
        /// usable from other threads.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage GetImage(string imagePath)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            using (Stream ms = new MemoryStream(System.IO.File.ReadAllBytes(imagePath)))
            {
                bitmap.StreamSource = ms;
                bitmap.EndInit();
                bitmap.Freeze();
            }
            return bitmap;
        }
    }
}
