/*
 * Exposes the text-style settings of a FontEditManagement instance as bindable properties, and
 * supplies the option lists that the view's pickers draw from. The constructor first builds the
 * command and the option lists, then stores the manager and subscribes to its two selection
 * events. Every style property reads from and writes to the manager, so the view model holds no
 * style state of its own. When either event fires, the handlers raise change notifications for the
 * style properties and the content, so bound controls read the manager again. Color properties
 * convert between brush strings and list positions, and opacity is kept as the foreground alpha
 * channel, separate from the chosen hue.
 */
namespace WelteTra.Components.FontPropertyEdit
{
    #region namespace
    using SelneTro.Common.Base;
    using SelneTro.Common.Log4Net;
    using SelneTro.Models;
    using CustomerListBoxModel = SelneTro.Models.CustomerListBoxModel;
    using SelneTro.Models.Base;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    #endregion

    /// <summary>
    /// 文本工具视图模型
    /// </summary>
    internal class FontStyleVM : ViewModelBase
    {
        /// <summary>
        /// 唯一标识文本视图
        /// </summary>
        private static object fontEditKey = new object();

        /// <summary>
        /// 字号的备选数值
        /// </summary>
        private int[] _Size_comboBoxEditData = new int[] { 8, 10, 12, 14, 16, 18, 20, 22, 24, 28, 32, 36, 40, 44, 48, 56, 62, 64, 68, 72, 80 };

        /// <summary>
        /// 行距的备选数据数组
        /// </summary>
        private string[] _Line_comboBoxEditData = new string[] { "1", "1.5", "2", "2.5", "3" };

        /// <summary>
        /// 字间距的备选数据数组
        /// </summary>
        private int[] _Letter_comboBoxEditData = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20, 25, 30, 35, 40, 50 };

        /// <summary>
        /// 编辑控件模型
        /// </summary>
        private FontEditManagement fontEditManagement;

        /// <summary>
        /// The three alignment flags act like a radio group over the manager's single FontAlignment
        /// value. Each getter matches the enum's name, so at most one of them reads true at a time.
        /// </summary>
        public bool IsFontAlignLeft
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Left"; }
            // Only a true assignment changes the alignment. False is ignored, so clearing one flag
            // never changes the alignment; it changes only when another flag is set.
            set
            {
                if (value && fontEditManagement != null)
                {
                    fontEditManagement.FontAlignment = TextAlignment.Left;
                }
            }
        }
        /// <summary>
        /// Same pattern as IsFontAlignLeft, for TextAlignment.Right.
        /// </summary>
        public bool IsFontAlignRight
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Right"; }
            set
            {
                if (value && fontEditManagement != null)
                {
                    fontEditManagement.FontAlignment = TextAlignment.Right;
                }
            }
        }
        /// <summary>
        /// Same pattern as IsFontAlignLeft, for TextAlignment.Center.
        /// </summary>
        public bool IsFontAlignCenter
        {
            get { return fontEditManagement?.FontAlignment.ToString() == "Center"; }
            set
            {
                if (value && fontEditManagement != null)
                {
                    fontEditManagement.FontAlignment = TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Passes the family name straight through, and reads null when there is no manager. The
        /// picker's names come from FontFamiliyList.
        /// </summary>
        public String FontFamily
        {
            get { return fontEditManagement?.FontFamily; }
            set { if (fontEditManagement != null) fontEditManagement.FontFamily = value; }
        }

        /// <summary>
        /// Maps the foreground brush to a position in FontForegroundList, ignoring alpha, so a
        /// faded color still selects its swatch.
        /// </summary>
        public int FontForegroundIndex
        {
            get
            {
                // A missing manager or brush falls back to opaque white, which matches the last
                // entry (index 48). Lowercasing matters because the list values are lowercase and
                // the match is an exact string compare.
                var foreground = fontEditManagement?.Foreground?.ToString()?.ToLower() ?? "#ffffffff";
                //颜色格式处理
                foreground = "#ff" + foreground.Substring(3, 6);
                // The substring keeps the six color digits after "#" and the two alpha digits, and
                // forces alpha to ff. For example, "#80000000" becomes "#ff000000", which is index
                // 41. A color not in the list yields -1.
                return FontForegroundList.FindIndex(t => t.SelectedValue == foreground);
            }
            set
            {
                // Negative indexes, such as -1 when nothing is selected, are ignored. The current
                // alpha is copied onto the new color, so picking a hue keeps the opacity set
                // through Opacity; for example, alpha 0x80 with swatch "#ff112754" gives
                // "#80112754".
                if (value >= 0 && fontEditManagement != null)
                {
                    //提取透明度
                    var color = fontEditManagement?.Foreground?.ToString()?.ToLower();
                    var aph = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                    //替换为相同透明度的颜色
                    var newcolor = FontForegroundList[value].SelectedValue;
                    var newaph = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(newcolor);
                    newaph.A = aph.A;
                    fontEditManagement.Foreground = new SolidColorBrush(newaph);
                }
            }
        }

        /// <summary>
        /// Maps the background brush to a position in BackgroundList. Unlike the foreground lookup,
        /// the full string, alpha included, must match.
        /// </summary>
        public int BackgroundIndex
        {
            get
            {
                var background = fontEditManagement?.Background?.ToString().ToLower();
                var selectindex = BackgroundList.FindIndex(t => t.SelectedValue == background);
                // Any background not found, including a null brush or no manager, selects the last
                // entry (index 49), which is the transparent entry added in InitiData.
                if (selectindex < 0) selectindex = BackgroundList.Count - 1;
                return selectindex;
            }
            set
            {
                // Negative indexes are ignored. The chosen entry, including the final transparent
                // one, is parsed and applied as a new solid brush with its own alpha.
                if (value >= 0 && fontEditManagement != null)
                {
                    var color = BackgroundList[value].SelectedValue;
                    var aph = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                    fontEditManagement.Background = new SolidColorBrush(aph);
                }
            }
        }

        /// <summary>
        /// Bold and italic pass straight through. They read false when there is no manager, and
        /// writes are dropped then.
        /// </summary>
        public bool FontIsBold
        {
            get
            {
                return fontEditManagement?.FontIsBold ?? false;
            }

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
            get
            {
                return fontEditManagement?.FontIsItalic ?? false;
            }

            set
            {
                if (fontEditManagement != null)
                {
                    fontEditManagement.FontIsItalic = value;
                }
            }
        }

        /// <summary>
        /// Line spacing as text. NaN in the manager stands for automatic spacing and is shown as
        /// "auto".
        /// </summary>
        public String FontLineSpacing
        {
            get
            {
                // Unlike the other getters, this one has no null check. It relies on the
                // constructor, which cannot complete with a null manager because it subscribes to
                // the manager's events.
                var soucelinespacing = fontEditManagement.FontLineSpacing;
                // Invariant formatting gives "1.5" for 1.5 under any culture, so the text matches
                // the LineSpacingList entries.
                if (Double.IsNaN(soucelinespacing)) return "auto";
                else return soucelinespacing.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                if (fontEditManagement != null)
                {
                    // Double.Parse uses the invariant culture, so "1.5" from LineSpacingList is
                    // read the same under any regional settings. Any other
                    // non-numeric text throws.
                    double number = value == "auto" ? Double.NaN : Double.Parse(value, CultureInfo.InvariantCulture);
                    fontEditManagement.FontLineSpacing = number;
                }
            }
        }

        /// <summary>
        /// Size is kept as text on both sides, matching the string values in FontSizeList such as
        /// "12".
        /// </summary>
        public String FontSize
        {
            get { return fontEditManagement?.FontSize; }
            set
            {
                if (fontEditManagement != null)
                {
                    fontEditManagement.FontSize = value;
                }
            }
        }
        /// <summary>
        /// 透明度
        /// </summary>
        public Double Opacity
        {
            // Opacity is the foreground alpha scaled to 0..1; for example, alpha 128 gives 128/255
            // ≈ 0.502.
            get
            {
                var color = fontEditManagement?.Foreground?.ToString()?.ToLower();
                var aph = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                return (double)aph.A / 255;
            }
            // Negative values are ignored, and only the alpha byte changes while the hue is kept.
            // The scale assumes values in 0..1. The cast truncates, so 0.5 gives 127, not 128, and
            // reading back yields about 0.498.
            set
            {
                if (value >= 0 && fontEditManagement != null)
                {
                    var color = fontEditManagement?.Foreground?.ToString()?.ToLower();
                    var aph = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                    aph.A = (Byte)(value * 255);
                    var newbrush = new SolidColorBrush(aph);
                    fontEditManagement.Foreground = newbrush;
                }
            }
        }

        /// <summary>
        /// 文本内容
        /// </summary>
        public String FontContent
        {
            // Read-only. The selection handlers raise its change, so the view shows the content of
            // the newly selected item.
            get => fontEditManagement?.FontContent;
        }

        /// <summary>
        /// 字体的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> FontFamiliyList { get; private set; }
        /// <summary>
        /// 字间距的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> LetterSpacingList { get; private set; }
        /// <summary>
        /// 行距的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> LineSpacingList { get; private set; }
        /// <summary>
        /// 字号的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> FontSizeList { get; private set; }
        /// <summary>
        /// 字体颜色的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> FontForegroundList { get; private set; }
        /// <summary>
        /// 字体背景的备选数据
        /// </summary>
        public List<CustomerListBoxModel.CoustomerComboBoxItem> BackgroundList { get; private set; }

        /// <summary>
        /// Bound command that clears the text of the manager's selected item through
        /// ExecuteDeleteCommand.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public FontStyleVM(FontEditManagement fontEditManagement)
        {
            // The lists are built before the manager is stored, and the subscriptions come last.
            // So no handler can run before the view model has both its lists and its manager.
            InitCommand();
            InitiData();
            this.fontEditManagement = fontEditManagement;
            // A null manager throws here, so a constructed instance always holds a manager.
            fontEditManagement.SelectionItemChanged += FontEditManagement_SelectionItemChanged;
            fontEditManagement.TextSelectionChanged += FontEditManagement_TextSelectionChanged;
        }
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            // CommandBase wraps the method; the command parameter is not used by it.
            DeleteCommand = new CommandBase(ExecuteDeleteCommand);
        }
        /// <summary>
        /// 清空文本控件的文本
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteDeleteCommand(object param)
        {
            // If no item is selected, SelectItem is null and the call throws
            // NullReferenceException. That, and any failure inside ClearText, is logged rather
            // than passed to the view.
            try
            {
                //清空数据
                fontEditManagement.SelectItem.ClearText();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// 编辑器控件的选中被改另
        /// </summary>
        private void FontEditManagement_SelectionItemChanged(object sender, EventArgs e)
        {
            // Runs when the manager selects a different item. Every style property may now differ,
            // so all of them are announced again along with the content.
            try
            {
                NotifyPropertyChanged();
                OnPropertyChanged("FontContent");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Same refresh as FontEditManagement_SelectionItemChanged, for the manager's
        /// text-selection event.
        /// </summary>
        private void FontEditManagement_TextSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                NotifyPropertyChanged();
                OnPropertyChanged("FontContent");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Family names left out of the font picker. InitiData skips an installed family only when
        /// its name matches one of these exactly, case included.
        /// </summary>
        private List<String> GetNoSuppertFonts()
        {
            return new List<string>()
            {
                "Bookshelf Symbol 7" ,
                "HoloLens MDL2 Assets" ,
                "Marlett" ,
                "MS Outlook" ,
                "MS Reference Specialty" ,
                "MT Extra" ,
                "Segoe MDL2 Assets" ,
                "TeamViewer15" ,
                "Webdings" ,
                "Wingdings" ,
                "Wingdings 2" ,
                "Wingdings 3" ,
                "NumberOnly"
            };

        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitiData()
        {
            // All lists are built in one try block. An exception part-way is logged, not rethrown,
            // and leaves every list after that point null.
            try
            {
                FontFamiliyList = new List<CustomerListBoxModel.CoustomerComboBoxItem>();
                // Enumerates the font families installed on the machine through System.Drawing, so
                // the picker reflects the local system.
                InstalledFontCollection mysFonts = new InstalledFontCollection();
                
                System.Drawing.FontFamily[] fs = mysFonts.Families;
                var noSuppertFonts = GetNoSuppertFonts();
                foreach (System.Drawing.FontFamily font in fs)
                {
                    if(noSuppertFonts.Exists(t=>t == font.Name))
                    {
                        continue;
                    }
                    // Display text and value are both the family name, which is what the
                    // FontFamily property receives when a font is picked.
                    FontFamiliyList.Add(new CustomerListBoxModel.CoustomerComboBoxItem(font.Name, font.Name));
                }

                // 49 opaque colors, all lowercase "#ffrrggbb", so FontForegroundIndex can match
                // them after lowercasing and forcing alpha to ff. The last entry is white, the
                // fallback for a missing brush.
                FontForegroundList = new List<CustomerListBoxModel.CoustomerComboBoxItem>(48)
                {
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbbd7f2", "#ffbbd7f2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffc8bbf2", "#ffc8bbf2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#fff1bbf2", "#fff1bbf2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#fff19ddd", "#fff19ddd"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#fff2bbc9", "#fff2bbc9"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#fff2d6bb", "#fff2d6bb"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffe5f2bb", "#ffe5f2bb"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbbf2bb", "#ffbbf2bb"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbbf2e4", "#ffbbf2e4"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff6aace2", "#ff6aace2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff826ae2", "#ff826ae2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffdc6ae2", "#ffdc6ae2"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffe26a8e", "#ffe26a8e"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffe2a06a", "#ffe2a06a"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffcae26a", "#ffcae26a"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff70e26a", "#ff70e26a"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff6ae2be", "#ff6ae2be"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff447bdc", "#ff447bdc"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff6544bc", "#ff6544bc"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbc44b8", "#ffbc44b8"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbc445f", "#ffbc445f"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffbc8344", "#ffbc8344"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff9bbc44", "#ff9bbc44"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff44bc47", "#ff44bc47"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff44bca1", "#ff44bca1"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff144791", "#ff144791"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff3e1491", "#ff3e1491"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff911485", "#ff911485"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff911428", "#ff911428"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff915e14", "#ff915e14"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff669114", "#ff669114"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff149120", "#ff149120"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff14917d", "#ff14917d"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff112754", "#ff112754"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff2d1154", "#ff2d1154"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff541148", "#ff541148"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff541116", "#ff541116"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff543e11", "#ff543e11"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff385411", "#ff385411"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff11541d", "#ff11541d"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff11544f", "#ff11544f"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff000000", "#ff000000"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff292929", "#ff292929"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff4c4c4c", "#ff4c4c4c"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff707070", "#ff707070"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ff949494", "#ff949494"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffb8b8b8", "#ffb8b8b8"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffdbdbdb", "#ffdbdbdb"),
                    new CustomerListBoxModel.CoustomerComboBoxItem("#ffffffff", "#ffffffff")
                };

                // The background list copies the foreground entries, so it must be built after
                // them. Indexes 0 to 48 are the same colors in both lists.
                BackgroundList = new List<CustomerListBoxModel.CoustomerComboBoxItem>(FontForegroundList);
                // Adds an entry with empty display text and a transparent value at index 49.
                // BackgroundIndex also falls back to this entry when nothing matches.
                BackgroundList.Add(
                    new CustomerListBoxModel.CoustomerComboBoxItem(string.Empty, Colors.Transparent.ToString())
                );



                // One entry per value in _Size_comboBoxEditData, with text and value both the
                // number as a string, for example "12".
                FontSizeList = new List<CustomerListBoxModel.CoustomerComboBoxItem>();
                for (int i = 0; i < _Size_comboBoxEditData.Length; i++)
                {
                    FontSizeList.Add(new CustomerListBoxModel.CoustomerComboBoxItem(_Size_comboBoxEditData[i].ToString(), _Size_comboBoxEditData[i].ToString()));
                }


                // Letter spacing options from _Letter_comboBoxEditData, 0 to 50, as strings.
                LetterSpacingList = new List<CustomerListBoxModel.CoustomerComboBoxItem>();
                for (int i = 0; i < _Letter_comboBoxEditData.Length; i++)
                {
                    LetterSpacingList.Add(new CustomerListBoxModel.CoustomerComboBoxItem(_Letter_comboBoxEditData[i].ToString(), _Letter_comboBoxEditData[i].ToString()));
                }
                // Line spacing options from _Line_comboBoxEditData. The FontLineSpacing setter
                // parses these strings with the invariant culture.
                LineSpacingList = new List<CustomerListBoxModel.CoustomerComboBoxItem>();
                for (int i = 0; i < _Line_comboBoxEditData.Length; i++)
                {
                    LineSpacingList.Add(new CustomerListBoxModel.CoustomerComboBoxItem(_Line_comboBoxEditData[i].ToString(), _Line_comboBoxEditData[i].ToString()));
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        private String imagePath = String.Empty;
        private String _EditHTMLPath = String.Empty;
        private String _FilterID = String.Empty;

        /// <summary>
        /// 通知属性已经被改变
        /// </summary>
        private void NotifyPropertyChanged()
        {
            try
            {
                // The names are passed as strings, so they must match the property names exactly.
                // A new style property bound in the view must be added here, or its control keeps
                // the old value after a selection change.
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
                // A failure in a PropertyChanged subscriber is logged here, so the remaining
                // notifications in the list are skipped.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

    }
}
