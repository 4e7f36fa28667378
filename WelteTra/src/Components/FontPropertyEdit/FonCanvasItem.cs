/*
 * Hosts a caret-aware rich text box on a diagram canvas so text can be edited, styled and resized,
 * while the item's layout is kept as an HTML-style pixel width and height plus percentage top and
 * left. Edits come from the user (text changes while the box has focus) or from callers (AddText,
 * RemovedText, ClearText, SetPropertyValue). Most of these paths end in AutoSize, which measures
 * the formatted text, resizes the inner box and the item, and then records the new size through
 * OnSizeCompleted. Line spacing is stored as a multiple and applied as paragraph padding derived
 * from the largest font size in the document; it is re-applied on Loaded, on font size changes and
 * in UpdateLayoutLocation. UpdateLayoutLocation maps the stored size and percentages back onto the
 * parent canvas by scaling against the 800×450 editor size. A static extension class measures flow
 * documents run by run.
 */
using WelteTra.Primitives.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using System.Xml;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// The rich text box is the item's Content, and the item's Width/Height may differ from the
    /// box's; that ratio is the text scale read by GetTextScale and restored by SetTextScale.
    /// </summary>
    public class FontCanvasItem : CanvasItem
    {
        #region 私有成员
        CaretRichTextBox richTextBox;
        /// <summary>
        /// Static so that one handler serves every instance; OnPaste takes the target box from its
        /// sender argument rather than from an instance field.
        /// </summary>
        static ExecutedRoutedEventHandler ExecutedRoutedEventHandler = new ExecutedRoutedEventHandler(OnPaste);
        /// <summary>
        /// Written by Setlocation and by OnSizeCompleted (only when the parent is a DiagramCanvas),
        /// and copied back to Width/Height in UpdateLayoutLocation.
        /// </summary>
        double htmlWidht, htmlHeight;//基准宽高——100%的宽高
        /// <summary>
        /// Percentages in the range of the parent canvas size; for example, a top of 90 on a canvas
        /// 450 high is stored as 20.
        /// </summary>
        double htmlTopPercent, htmlLeftPercent;//canvasItem的百分比top、left
        string htmlID;
        /// <summary>
        /// Reference editor size: UpdateLayoutLocation scales by canvas size divided by these
        /// values, so a 1600×900 canvas gives a scale of (2, 2).
        /// </summary>
        double basicsWidth = 800;//编辑器宽高
        double basicsHeight = 450;
        /// <summary>
        /// Holds the fixed positioning prefix plus the caller's value, as built by SetInitialStyle.
        /// </summary>
        string initialStyle;//文字的初始样式，用于保存作品用
        double fontLineSpacing = 1;//字体的行间距
        /// <summary>
        /// Set only through SetRetainScript and exposed read-only.
        /// </summary>
        string retainScript;//保存的预留字段
        /// <summary>
        /// 文字框二维放大倍数（编辑文本时会改变，值改回1时的要重算长宽）
        /// </summary>
        double heightScale = 1;
        #endregion
        #region 公共属性
        /// <summary>
        /// 保存初始的style值
        /// </summary>
        public string InitialStyle { get => initialStyle; }
        /// <summary>
        /// 保存Html的原始宽
        /// </summary>
        public double HtmlWidht { get => htmlWidht; }
        /// <summary>
        /// 保存Html的原始高
        /// </summary>
        public double HtmlHeight { get => htmlHeight; }
        /// <summary>
        /// 保存Html的原始百分比topt
        /// </summary>
        public double HtmlTopPercent { get => htmlTopPercent; }
        /// <summary>
        /// 保存Html的原始百分比left
        /// </summary>
        public double HtmlLeftPercent { get => htmlLeftPercent; }
        //保存Html元素的ID
        public string HtmlID { get => htmlID; }
        /// <summary>
        /// 保存flash保存落款的字段
        /// </summary>
        public string RetainScript { get => retainScript; }
        /// <summary>
        /// 当前选择的文字片段
        /// </summary>
        public TextSelection TextSelection
        {
            // Returns the box's live selection object, so later edits to it act directly on the
            // document.
            get => richTextBox.Selection;
        }
        /// <summary>
        /// 文字内容
        /// </summary>
        public string TextContent//部分情况，读取到的文字后面带了换行，会影响到CanvasItem的算宽，将换行去掉算正确的宽
        {
            get
            {
                // TextRange.Text ends each paragraph with a newline, so the whole-document text
                // normally carries one extra newline at the end.
                string strContent = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd).Text;
                if (strContent.EndsWith(System.Environment.NewLine))
                {
                    // Only one trailing NewLine is removed: "ab\r\n" becomes "ab", while
                    // "ab\r\n\r\n" keeps one line break.
                    strContent = strContent.Remove(strContent.Length - System.Environment.NewLine.Length
                                    , System.Environment.NewLine.Length);
                }
                return strContent;
            }
        }
        /// <summary>
        /// 字体行间距（倍数）
        /// </summary>
        public double FontLineSpacing { get => fontLineSpacing; set => fontLineSpacing = value; }
        #endregion
        public FontCanvasItem()
        {
            Editable = true;
            // The transparent background and white foreground let the text draw straight over the
            // canvas, and the transform origin pins any render transform to the top-left corner.
            richTextBox = new CaretRichTextBox
            {
                //设置tab接受
                AcceptsTab = true,
                BorderThickness = new Thickness(0),
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0, 0)
            };
            // MaxHeight stacking lets each line grow to its tallest content, so the gap between
            // lines is set only by the paragraph padding from SetRichtextboxLineHeight.
            richTextBox.Document.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            // Zero page padding makes character rectangles start at the box edge, which
            // GetRichTextBoxRenderHeight uses directly as the height.
            richTextBox.Document.PagePadding = new Thickness(0);
            // The TextChanged and SelectionChanged handlers are attached only while the box has
            // focus. Programmatic edits made without focus therefore don't resize through the
            // event; AddText and RemovedText call AutoSize themselves.
            richTextBox.GotFocus += RichTextBox_GotFocus;
            richTextBox.LostFocus += RichTextBox_LostFocus;
            Content = richTextBox;
            //禁止粘贴图片等非文本内容
            richTextBox.CommandBindings.Add(CommandBinding);
            // Applies the current FontLineSpacing to whatever paragraphs the document holds at the
            // moment the item loads.
            this.Loaded += (sender, e) =>
            {
                //行间距
                this.SetLineHeight(FontLineSpacing);
            };
        }
        CommandBinding CommandBinding = new CommandBinding(ApplicationCommands.Paste,
            ExecutedRoutedEventHandler);
        /// <summary>
        /// Inserts only the clipboard's plain string form. If reading the clipboard throws
        /// ExternalException, or no string form exists, nothing is inserted.
        /// </summary>
        static void OnPaste(object target, ExecutedRoutedEventArgs args)
        {
            if (target is RichTextBox rtb)
            {
                IDataObject dataObject = null;
                try
                {
                    dataObject = Clipboard.GetDataObject();
                }
                catch (ExternalException)
                {
                    dataObject = null;
                }

                if (dataObject != null && dataObject.GetData(typeof(string)) != null)
                {
                    // Setting Selection.Text replaces the selected content with the plain string.
                    // The next call then collapses the selection to a caret at the end of the
                    // inserted text.
                    rtb.Selection.Text = (string)dataObject.GetData(typeof(string));
                    rtb.Selection.Select(rtb.Selection.End, rtb.Selection.End);
                }
            }
        }

        private void RichTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Undoes exactly the two subscriptions made in RichTextBox_GotFocus.
            richTextBox.SelectionChanged -= this.RichTextBox_SelectionChanged;
            this.richTextBox.TextChanged -= this.RichTextBox_TextChanged;
        }

        private void RichTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            richTextBox.SelectionChanged += RichTextBox_SelectionChanged;
            this.richTextBox.TextChanged += this.RichTextBox_TextChanged;
        }
        /// <summary>
        /// 编辑区发生了文本内容改变
        /// </summary>
        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing can change both the longest line and the line count, so width and height are
            // both recomputed.
            this.AutoSize();

        }

        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Re-raises the box's selection change as this item's SelectionTextChanged, with empty
            // arguments.
            SelectionTextChanged?.Invoke(this, new EventArgs());

        }
        /// <summary>
        /// 自动修复文本框的宽度
        /// </summary>
        void AutoAdjustWidth()
        {
            try
            {
                // The box's Width is NaN until it is first assigned, so on the first call the item
                // simply takes the measured width.
                double lastActuralWidth = richTextBox.Width;//控件原始宽
                // On later calls the width change is scaled by the item-to-box ratio. Example: box
                // 200, item 400 (mul 2), new measured width 250; SetWidthWithRotate then receives
                // (250 − 200) × 2 = 100.
                double mul = this.Width / lastActuralWidth;//变化的倍数
                double mWidth = GetRichtextBoxRenderWidth();
                richTextBox.Width = mWidth;
                // Page padding is forced back to zero on every resize, matching the constructor,
                // so no inset is added around the measured text width.
                this.richTextBox.Document.PagePadding = new Thickness(0);
                if (double.IsNaN(lastActuralWidth))
                    this.Width = mWidth;//初始控件时宽为canvasItem的宽
                else
                    SetWidthWithRotate((mWidth - lastActuralWidth) * mul);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        /// <summary>
        /// 自动修复文本框的高度
        /// </summary>
        void AutoAdjustHeight()
        {
            try
            {
                // Same scheme as AutoAdjustWidth: a NaN previous height means first sizing;
                // otherwise the change is scaled by the item-to-box height ratio.
                double lastActuralHeight = richTextBox.Height;
                double mul = this.Height / lastActuralHeight;
                double fontheight = GetRichTextBoxRenderHeight();
                richTextBox.Height = fontheight;
                if (double.IsNaN(lastActuralHeight))
                    this.Height = fontheight;
                else
                    SetHeightWithRotate((fontheight - lastActuralHeight) * mul);

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        /// <summary>
        /// 排版自动调整文本框宽度
        /// </summary>
        private double GetRichtextBoxRenderWidth()
        {
            //统一设置单行宽度
            double extraWidth = 25;
            double formattedWidth = this.richTextBox.Document.GetFormattedTextWidth();
            // Uses the widest paragraph or line plus a fixed 25-unit margin; for example, a widest
            // line of 175 gives 200. Wrapping is not considered, because the measurement sums
            // glyph widths per line.
            return formattedWidth + extraWidth;
        }
        /// <summary>
        /// 排版自动调整文本框高度
        /// </summary>
        private double GetRichTextBoxRenderHeight()
        {
            double height;
            // The rectangle of the document's end position gives the bottom of the last line,
            // relative to the box.
            Rect r = richTextBox.Document.ContentEnd.GetCharacterRect(LogicalDirection.Forward);
            Block lastBlock = richTextBox.Document.Blocks.LastBlock;
            // This is the last block's Padding, not its Margin. SetRichtextboxLineHeight puts the
            // bottom line spacing there, and the end character rectangle does not include it.
            Thickness blockMargin = lastBlock.Padding;
            height = r.Bottom + (double.IsNaN(blockMargin.Bottom) ? 0 : blockMargin.Bottom);
            // Clamped by this item's MinHeight/MaxHeight. Example: r.Bottom 60 plus bottom padding
            // 8 gives 68, which is left unchanged under the defaults of 0 and infinity.
            return Math.Min(MaxHeight, Math.Max(MinHeight, height));

        }
        /// <summary>
        /// 设置行间距
        /// </summary>
        /// <param name="mulLineHeight">行间距（倍数）</param>
        void SetLineHeight(double mulLineHeight)
        {
            try
            {
                SetRichtextboxLineHeight(mulLineHeight);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, "set document line height fail.", ex);
            }

        }
        /// <summary>
        /// The target line height is the multiple times the largest font size in the whole
        /// document, so paragraphs with mixed sizes get equal line pitch. Half of the surplus over
        /// a paragraph's natural height goes to the top padding and half to the bottom.
        /// </summary>
        void SetRichtextboxLineHeight(double mulLineHeight)
        {
            double maxFontsize;
            this.GetParagraphFontSize(richTextBox.Document, out maxFontsize);
            foreach (Block block in richTextBox.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    FontFamily fontFamily;
                    double fontsize;
                    this.GetFont(paragraph, out fontFamily, out fontsize);
                    // The natural line height comes from the family's LineSpacing ratio and the
                    // paragraph's largest inline size.
                    double actualLineHeight = fontFamily.LineSpacing * fontsize;
                    //除了baseline高度的距离
                    double extraHeight = (fontFamily.LineSpacing - fontFamily.Baseline) * fontsize;
                    //所要设置的行间距精确高度
                    double mulHeight = mulLineHeight * maxFontsize;
                    //行间距有足够的高度
                    double lineSpacing = Math.Max((mulHeight - actualLineHeight) / 2, 0);
                    double marginTop = lineSpacing;
                    double marginBottom = lineSpacing;
                    // A smaller font moves its descent portion from the bottom padding to the top.
                    // Example: size 10, LineSpacing 1.2, Baseline 0.9, target 30 gives spacing 9
                    // and extra 3, so the top is 12 and the bottom is 6.
                    if (lineSpacing > 0 && fontsize < maxFontsize)
                    //只需让小字体的下移到大字体的基线位置
                    {
                        //所有字体都加上附加的行距，如果字小于原来的最大字体，则设置大的margin.Bottom
                        marginTop = lineSpacing + extraHeight;
                        marginBottom = Math.Max(lineSpacing - extraHeight, 0);
                    }
                    paragraph.Padding = new Thickness(0, marginTop, 0, marginBottom);
                    // The margin is cleared so that the padding alone sets the spacing, and
                    // GetRichTextBoxRenderHeight reads only the padding.
                    paragraph.Margin = new Thickness(0);

                }
            }
        }
        void GetParagraphFontSize(FlowDocument document, out double fontSize)
        {
            // This value is always overwritten by the running maximum below, so a document with no
            // paragraphs yields 0.
            fontSize = document.FontSize;
            double tempFontSize = 0;
            foreach (Block block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    FontFamily fontFamily;
                    double fontsize = 0;
                    this.GetFont(paragraph, out fontFamily, out fontsize);
                    //获取最大字体
                    if (tempFontSize < fontsize)
                        tempFontSize = fontsize;
                }
            }
            fontSize = tempFontSize;
        }
        /// <summary>
        /// 获取paragraph中的最大fontsize和对应的本地字体
        /// </summary>
        void GetFont(Paragraph graph, out FontFamily family, out double fontsize)
        {
            // The paragraph's own family and size survive only when it has no inlines. Because the
            // running maximum starts at 0, the first inline with a positive size replaces them.
            family = graph.FontFamily;
            fontsize = graph.FontSize;
            double tempFontsize = 0;
            foreach (Inline line in graph.Inlines)
            {
                // A strictly larger size is needed to replace the current one, so ties keep the
                // earlier inline. Example: inline sizes 12, 18, 18 return the second inline's
                // family and 18.
                if (tempFontsize < line.FontSize)
                {
                    family = line.FontFamily;
                    tempFontsize = line.FontSize;
                    fontsize = tempFontsize;
                }
            }
        }
        /// <summary>
        /// Width is adjusted before height, and OnSizeCompleted then stores the resulting
        /// Width/Height in htmlWidht/htmlHeight when the item sits on a DiagramCanvas.
        /// </summary>
        public void AutoSize()
        {
            this.AutoAdjustWidth();
            this.AutoAdjustHeight();
            OnSizeCompleted();
        }
        /// <summary>
        /// 载入xaml
        /// </summary>
        internal void LoadXaml(string sectionXaml)
        {
            try
            {
                // Blank input leaves the current document untouched. Otherwise the UTF-8 bytes are
                // loaded as XAML into a range spanning the whole document, replacing its content.
                if (!string.IsNullOrWhiteSpace(sectionXaml))
                {
                    byte[] arraryBuffer = Encoding.UTF8.GetBytes(sectionXaml);
                    using (MemoryStream stream = new MemoryStream(arraryBuffer))
                    {
                        TextRange textRange1 = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                        // Malformed XAML throws here and is only logged, leaving the document as
                        // it was.
                        textRange1.Load(stream, DataFormats.Xaml);
                    }
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
        }
        /// <summary>
        /// 获取xaml
        /// </summary>
        internal string GetXaml()
        {
            string xamlStr = string.Empty;
            XmlDocument xamlDocument = new XmlDocument();
            try
            {
                TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                using (MemoryStream stream = new MemoryStream())
                {
                    // Saves the whole document in XAML format, then rewinds the stream so the
                    // reader starts at the beginning.
                    textRange.Save(stream, DataFormats.Xaml);
                    stream.Flush();
                    stream.Position = 0;
                    StreamReader reader = new StreamReader(stream);
                    xamlStr = reader.ReadToEnd();
                }
                //获取的xaml文件，在文档版本较高的情况下，带有多个额外参数，所以尝试删除过度
                xamlStr = xamlStr.Replace(@"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""", "");
                xamlDocument.LoadXml(xamlStr);
                XmlNodeList paragraphs = xamlDocument.SelectNodes("//Paragraph");
                foreach (XmlNode paragraphNode in paragraphs)
                {
                    // Each paragraph with no child nodes gets an empty Run, so no empty Paragraph
                    // element is written out.
                    if (paragraphNode.ChildNodes.Count == 0)//处理加载xaml时出现的bug：添加relayout特效时，原来为竖排文字的文本中空白行会变回横排文字
                    {
                        paragraphNode.AppendChild(xamlDocument.CreateElement("Run"));
                    }
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
            // If any step failed, the XmlDocument is still empty and OuterXml returns an empty
            // string.
            return xamlDocument.OuterXml;
        }
        /// <summary>
        /// 设置整个文档的相对宽高（经过了触控的放大倍数的算法）
        /// </summary>
        /// <param name="originalWidth">html坐标系上，文字框宽</param>
        /// <param name="originalHeight">html坐标系上，文字框高</param>
        /// <param name="topPercent">文字框左上坐标点的百分比y</param>
        /// <param name="leftPercent">文字框左上坐标点的百分比x</param>
        /// <param name="rotate">文字框的旋转角度</param>
        internal void Setlocation(double originalWidth, double originalHeight, double topPercent, double leftPercent, double rotate)
        {
            // Stores the HTML-frame values first, then copies them to the item's own size, so the
            // canvas size and the saved size start out equal.
            htmlWidht = originalWidth;
            htmlHeight = originalHeight;
            htmlTopPercent = topPercent;
            htmlLeftPercent = leftPercent;
            this.Rotate = rotate;
            this.Width = htmlWidht;
            this.Height = HtmlHeight;
        }
        internal void SetHtmlID(string value)
        {
            htmlID = value;
        }
        internal void SetTextScale(string scaleStr)
        {
            try
            {
                //缩放
                if (!string.IsNullOrWhiteSpace(scaleStr))
                {
                    // Expects the form "width,height", parsed with the current culture. Example:
                    // with an item of 400×100, "2,1" sets the box to 200×100, which is the inverse
                    // of GetTextScale.
                    double widthScale = double.Parse(scaleStr.Split(',')[0]);
                    // This local variable hides the heightScale field of the same name, so the
                    // field is not changed here.
                    double heightScale = double.Parse(scaleStr.Split(',')[1]);
                    //exportScale：文字框过大，编辑器比Flash编辑器窗口小，计算率的倍数
                    if (widthScale != 0)
                        richTextBox.Width = this.Width / widthScale;
                    if (heightScale != 0)
                        richTextBox.Height = this.Height / heightScale;
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        /// <summary>
        /// 设置旁白保存的预留属性
        /// </summary>
        internal void SetRetainScript(string value)
        {
            retainScript = value;
        }
        /// <summary>
        /// 获取文字框的放大倍数
        /// </summary>
        internal Point GetTextScale()
        {
            Point textScale = new Point(0, 0);
            try
            {
                // If the box size has never been set, its Width is NaN and the ratio comes out NaN
                // instead of throwing. The (0,0) default is returned only when an exception is
                // caught.
                textScale.X = this.Width / richTextBox.Width;
                textScale.Y = this.Height / richTextBox.Height;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

            return textScale;
        }
        /// <summary>
        /// 设置旁白的style属性（不包括文本的transform:scale(..),可添加同步文本框属性字段），师傅要求保存，但我们的没有，只能空缺
        /// </summary>
        internal void SetInitialStyle(string value)
        {
            // The fixed CSS for absolute positioning, no resizing and preserved whitespace always
            // comes before the caller's value.
            initialStyle = "position: absolute;resize: none;white-space: pre;" + value;
        }
        /// <summary>
        /// 设置编辑区中文字的大小
        /// </summary>
        internal void SetRichtextBoxFontSize(double fontsize)
        {
            richTextBox.FontSize = fontsize;
        }
        /// <summary>
        /// 设置编辑区中文字的字体
        /// </summary>
        internal void SetRichtextBoxfontFamily(string fontFamily)
        {
            richTextBox.FontFamily = new FontFamily(fontFamily);
        }
        /// <summary>
        /// 设置选中的文本区域
        /// </summary>
        /// <param name="startLineIndex">区域的开始行</param>
        /// <param name="charAtStartLine">区域在开始行中的字符位置</param>
        /// <param name="endLineIndex">区域的结束行</param>
        /// <param name="charAtEndLine">区域在结束行中的字符位置</param>
        public void SetSelection(int startLineIndex, int charAtStartLine, int endLineIndex, int charAtEndLine)
        {
            try
            {
                //从某个点到某个点选择
                TextPointer start = richTextBox.Document.GetTextPointerAtChartOffset(startLineIndex, charAtStartLine);
                TextPointer end = richTextBox.Document.GetTextPointerAtChartOffset(endLineIndex, charAtEndLine);
                richTextBox.Selection.Select(start, end);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
        }
        /// <summary>
        /// 添加文本
        /// </summary>
        /// <param name="startLineIndex">插入位置所在行</param>
        /// <param name="caretPointAtLine">插入位置在行中的字符位置</param>
        /// <param name="value">添加的文本</param>
        public void AddText(int startLineIndex, int caretPointAtLine, string value)
        {
            try
            {
                TextPointer pointer = richTextBox.Document.GetTextPointerAtChartOffset(startLineIndex, caretPointAtLine);
                if (pointer != null)
                {
                    // A value that is exactly one NewLine becomes a paragraph break instead of
                    // text in a run.
                    if (value == System.Environment.NewLine)
                    {
                        pointer.InsertParagraphBreak();
                    }
                    else
                    {
                        // A null or empty value inserts nothing, but AutoSize still runs below.
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Only Environment.NewLine sequences split the text into lines.
                            string[] p = value.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

                            if (p.Length == 1)
                            {
                                //若没有换行
                                pointer.InsertTextInRun(value);

                            }
                            else//若有换行，只能按行插入，分两次执行
                            {
                                //这里除了要插入当前段落行数之外，还要插入上一次循环的字数
                                for (int i = 0; i < p.Length; ++i)
                                {
                                    AddText(startLineIndex + i, caretPointAtLine, p[i]);
                                    if (i < p.Length - 1)
                                    {
                                        caretPointAtLine += p[i].Length;
                                        AddText(startLineIndex + i, caretPointAtLine, System.Environment.NewLine);
                                        // After a break, the next part starts at column 0 of the
                                        // new paragraph.
                                        caretPointAtLine = 0;
                                    }
                                    
                                }
                            }
                        }
                    }

                    // This also runs inside each recursive call, so multi-line text triggers
                    // several resizes before this final one.
                    this.AutoSize();//添加文本之后，需要自动调整文本框的大小
                }

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        /// <summary>
        /// 区域删除文本
        /// </summary>
        /// <param name="startLineIndex">区域的开始行</param>
        /// <param name="charAtStartLine">区域在开始行中的字符位置</param>
        /// <param name="endLineIndex">区域的结束行</param>
        /// <param name="charAtEndLine">区域在结束行中的字符位置</param>
        public void RemovedText(int startLineIndex, int charAtStartLine, int endLineIndex, int charAtEndLine)
        {
            try
            {
                this.SetSelection(startLineIndex, charAtStartLine, endLineIndex, charAtEndLine);
                //利用退格键删除
                EditingCommands.Backspace.Execute(null, richTextBox);
                this.AutoSize();//删除文本之后，需要自动调整文本框的大小
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        public void ClearText()
        {
            // Only the first paragraph's content is selected and deleted; any other blocks remain.
            if (richTextBox.Document.Blocks.FirstBlock is Paragraph paragraph)
            {
                TextPointer start = paragraph.ContentStart;
                TextPointer end = paragraph.ContentEnd;
                richTextBox.Selection.Select(start, end);
                EditingCommands.Backspace.Execute(null, richTextBox);
                this.AutoSize();
                // Raised directly because the SelectionChanged hook is attached only while the box
                // has focus.
                SelectionTextChanged?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// 设置选中区域中文字属性
        /// </summary>
        /// <param name="fontProperty"></param>
        public void SetPropertyValue(FontProperty fontProperty, object value)
        {
            try
            {
                //设置选区
                TextSelection textselection = richTextBox.Selection;
                //设置文档
                TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                bool flag = true;
                switch (fontProperty)
                {
                    case FontProperty.FontFamily:
                        textselection.ApplyPropertyValue(FlowDocument.FontFamilyProperty, value);
                        if (textselection.IsEmpty)
                            range.ApplyPropertyValue(FlowDocument.FontFamilyProperty, value);
                        break;
                    case FontProperty.FontSize:
                        textselection.ApplyPropertyValue(FlowDocument.FontSizeProperty, value);
                        if (textselection.IsEmpty)
                        {
                            range.ApplyPropertyValue(FlowDocument.FontSizeProperty, value);
                            // The paragraph sizes are updated only when the value's string form
                            // parses as an int. For example, 24.0 gives "24" and passes, while
                            // 24.5 does not.
                            if (int.TryParse(value.ToString(), out int size))//修复从空白区域点击bug：没选择区域的话
                            {
                                //更新paragraph的字号
                                foreach (Block block in richTextBox.Document.Blocks)
                                    if (block is Paragraph)
                                        block.SetValue(Paragraph.FontSizeProperty, (double)size);
                            }
                        }
                        // Spacing depends on the largest font size in the document, so it is
                        // recomputed after any size change.
                        SetLineHeight(FontLineSpacing);
                        break;
                    case FontProperty.FontLineSpacing:
                        // The value must be a boxed double; any other type throws on this cast and
                        // the change is only logged.
                        FontLineSpacing = (double)value;
                        SetLineHeight(FontLineSpacing);
                        break;
                    case FontProperty.FontIsBold:
                        textselection.ApplyPropertyValue(FlowDocument.FontWeightProperty, value);
                        if (textselection.IsEmpty)
                            range.ApplyPropertyValue(FlowDocument.FontWeightProperty, value);
                        break;
                    case FontProperty.FontIsItalic:
                        textselection.ApplyPropertyValue(FlowDocument.FontStyleProperty, value);
                        if (textselection.IsEmpty)
                            range.ApplyPropertyValue(FlowDocument.FontStyleProperty, value);
                        break;
                    case FontProperty.FontAlignment:
                        // Alignment is paragraph-level, so it always goes to the whole document,
                        // whatever the selection.
                        range.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, value);
                        // Alignment and colours do not change the measured text size, so these
                        // cases clear the flag and skip AutoSize.
                        flag = false;
                        break;
                    case FontProperty.Foreground:
                        textselection.ApplyPropertyValue(FlowDocument.ForegroundProperty, value);
                        if (textselection.IsEmpty)
                            range.ApplyPropertyValue(FlowDocument.ForegroundProperty, value);
                        flag = false;
                        break;
                    case FontProperty.Background:
                        textselection.ApplyPropertyValue(FlowDocument.BackgroundProperty, value);
                        if (textselection.IsEmpty)
                            range.ApplyPropertyValue(FlowDocument.BackgroundProperty, value);
                        flag = false;
                        break;
                    // An unknown property changes nothing, but the flag stays true and AutoSize
                    // still runs.
                    default:
                        break;

                }
                if (flag)//不需要设置编辑区的值，所以先将编辑区改变后，重新自动调整大小
                    this.AutoSize();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
        }
        /// <summary>
        /// 获取选中区域中的文本属性
        /// </summary>
        /// <param name="fontProperty"></param>
        public object GetPropertyValue(FontProperty fontProperty)
        {
            object obj = null;
            try
            {
                //基准区域
                TextSelection textselection = richTextBox.Selection;
                // When the selection mixes values, TextSelection.GetPropertyValue returns
                // DependencyProperty.UnsetValue, and the FontFamily, FontSize, alignment and brush
                // cases pass that on as is.
                switch (fontProperty)
                {
                    case FontProperty.FontFamily:
                        obj = textselection.GetPropertyValue(FlowDocument.FontFamilyProperty);
                        break;
                    case FontProperty.FontSize:
                        obj = textselection.GetPropertyValue(FlowDocument.FontSizeProperty);
                        break;
                    case FontProperty.FontLineSpacing:
                        obj = FontLineSpacing;
                        break;
                    case FontProperty.FontIsBold:
                        // For a mixed selection UnsetValue does not print as "Bold", so the result
                        // is false. The same holds for Italic below.
                        obj = textselection.GetPropertyValue(FlowDocument.FontWeightProperty).ToString() == "Bold" ? true : false;
                        break;
                    case FontProperty.FontIsItalic:
                        obj = textselection.GetPropertyValue(FlowDocument.FontStyleProperty).ToString() == "Italic" ? true : false;
                        break;
                    case FontProperty.FontAlignment:
                        //某些情况下获取对齐方式会报错
                        //获取到的对齐方式的内容为：{DependencyProperty.UnsetValue}
                        obj = textselection.GetPropertyValue(FlowDocument.TextAlignmentProperty);
                        break;
                    case FontProperty.Foreground:
                        obj = textselection.GetPropertyValue(FlowDocument.ForegroundProperty);
                        break;
                    case FontProperty.Background:
                        obj = textselection.GetPropertyValue(FlowDocument.BackgroundProperty);
                        break;
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
            // Stays null for an unknown property or when an exception was caught.
            return obj;
        }
        /// <summary>
        /// Raised on selection changes while the box has focus, and by ClearText.
        /// </summary>
        public event EventHandler SelectionTextChanged;
        /// <summary>
        /// Moving事件结束后的事件
        /// </summary>

        protected internal override void OnMoveCompleted()
        {
            try
            {
                // The parent is looked up in the visual tree here, whereas UpdateLayoutLocation
                // uses the logical Parent.
                DiagramCanvas diagram = VisualTreeHelper.GetParent(this) as DiagramCanvas;
                if (diagram != null)
                {
                    // Converts the canvas position to a percentage; for example, top 90 on a
                    // canvas 450 high gives 20. A parent size of 0 yields Infinity or NaN instead
                    // of an exception.
                    this.htmlTopPercent = Canvas.GetTop(this) / diagram.Height * 100;//父控件的高有时会为0
                    this.htmlLeftPercent = Canvas.GetLeft(this) / diagram.Width * 100;
                }
                base.OnMoveCompleted();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
        }
        /// <summary>
        /// Thumb拉大\旋转后的事件
        /// </summary>
        protected internal override void OnSizeCompleted()
        {
            try
            {
                DiagramCanvas diagram = VisualTreeHelper.GetParent(this) as DiagramCanvas;
                if (diagram != null)
                //需要刷新控件时（获取目标canvas的大小属性），获取宽高
                {
                    // Records the current size as the new HTML-frame size, which
                    // UpdateLayoutLocation later restores.
                    htmlWidht = this.Width;
                    htmlHeight = this.Height;
                }
                base.OnSizeCompleted();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }

        }
        protected internal override void UpdateLayoutLocation()
        {
            try
            {
                var canvasThumb = this.Parent as DiagramCanvas;
                if (canvasThumb != null)
                {
                    // Restores the saved size before scaling, so the scale is applied to the
                    // HTML-frame size.
                    this.Width = htmlWidht;
                    this.Height = HtmlHeight;
                    //原缩放倍数为(canvas.width / 800,canvas.height / 450),现为(that.width / 800 / exportScale,that.height/450 / exportScale)
                    heightScale = canvasThumb.Height / basicsHeight;
                    this.SetScale(canvasThumb.Width / basicsWidth, heightScale);
                    Canvas.SetLeft(this, canvasThumb.Width * htmlLeftPercent / 100);
                    Canvas.SetTop(this, canvasThumb.Height * htmlTopPercent / 100);
                }
                // Rotation and line spacing are re-applied even when the parent is not a
                // DiagramCanvas.
                SetRotate(Rotate);
                //行间距
                this.SetLineHeight(FontLineSpacing);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
        }
    }
    /// <summary>
    /// Measures FlowDocument text from individual runs, so mixed fonts and sizes are taken into
    /// account.
    /// </summary>
    public static class FlowDocumentExtensions
    {
        /// <summary>
        /// Gets the text width of all runs and paragraphs.
        /// This considers everythink, such as the format of the text.
        /// </summary>
        /// <param name="doc">The flow document</param>
        /// <returns>The total width of the text, based on its format</returns>
        public static double GetFormattedTextWidth(this FlowDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("flowDocument");
            // Holds one summed width per closed paragraph or line break; the largest of them is
            // the result.
            List<double> liMaxWidth = new List<double>();
            double totalWidth = 0;
            // Elements arrive in the order of their closing tags, so a paragraph's runs are
            // counted before the paragraph itself closes and records the sum.
            foreach (TextElement run in doc.GetRunsAndParagraphs())
            {
                if (run is Run)
                {
                    Run r = (Run)run;

                    var type = new Typeface(r.FontFamily, r.FontStyle, r.FontWeight, r.FontStretch);
                    string text = r.Text;
                    //得用循环，否则TextWidth遇到某些字符（如空格，制表符）直接跳过算宽和高，导致高度变小

                    for (int i = 0; i < text.Length; i++)
                    {
                        char charMeasure = text[i];

                        // Each character is measured on its own, with
                        // WidthIncludingTrailingWhitespace, so spaces and tabs add width. Any
                        // spacing between adjacent characters is not counted. Example: runs "ab"
                        // (10 + 12) and "c" (8) in one paragraph give 30.
                        var ft = new FormattedText(charMeasure.ToString(),
                                                   CultureInfo.InvariantCulture,
                                                   r.FlowDirection,
                                                   type,
                                                   r.FontSize,
                                                   r.Foreground);
                        totalWidth += ft.WidthIncludingTrailingWhitespace;
                    }

                }
                else
                {
                    // A Paragraph or LineBreak ends a line: its sum is stored and the counter
                    // resets for the next line.
                    liMaxWidth.Add(totalWidth);
                    totalWidth = 0;
                }

            }
            return liMaxWidth.Max();
        }

        /// <summary>
        /// Gets the FormattedText object with all formattings applied.
        /// It can be used to get various meassure info or to draw it to a DrawingContext.
        /// </summary>
        /// <param name="doc">The flow document</param>
        /// <returns>The object contains all info to draw the text</returns>
        public static FormattedText GetFormattedText(this FlowDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("flowDocument");

            // Builds a single FormattedText over the whole document's plain text, using the
            // document-level font as the default.
            string text = new TextRange(doc.ContentStart, doc.ContentEnd).Text;

            var type = new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch);
            var ft = new FormattedText(text,
                                       CultureInfo.InvariantCulture,
                                       doc.FlowDirection,
                                       type,
                                       doc.FontSize,
                                       doc.Foreground);

            int position = 0;

            foreach (TextElement run in doc.GetRunsAndParagraphs())
            {
                // Each run's own formatting overrides the defaults over its character span, using
                // a running character position.
                if (run is Run r)
                {
                    int length = r.Text.Length;

                    ft.SetFontFamily(r.FontFamily, position, length);
                    ft.SetFontSize(r.FontSize, position, length);
                    ft.SetFontStretch(r.FontStretch, position, length);
                    ft.SetFontStyle(r.FontStyle, position, length);
                    ft.SetFontWeight(r.FontWeight, position, length);
                    ft.SetForegroundBrush(r.Foreground, position, length);
                    ft.SetTextDecorations(r.TextDecorations, position, length);

                    position += length;
                }
                else
                {
                    // A non-run element advances the position by one NewLine, matching the line
                    // break TextRange.Text puts there. Example: paragraphs "ab" and "cd" put the
                    // second run at position 4.
                    position += Environment.NewLine.Length;
                }
            }
            return ft;
        }
        /// <summary>
        /// 获取文档中的Run、Paragraph和LineBreak元素
        /// </summary>
        private static IEnumerable<TextElement> GetRunsAndParagraphs(this FlowDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("flowDocument");

            // Walks every context position from start to end and stops when the pointer passes
            // ContentEnd or becomes null.
            for (TextPointer position = doc.ContentStart; position != null && position.CompareTo(doc.ContentEnd) <= 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                // An element is yielded when its closing tag follows the pointer, which orders
                // elements by where they end. LineBreak is included because, as an empty inline,
                // it also has an end tag.
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    if (position.Parent is Run run)
                        yield return run;
                    else if (position.Parent is Paragraph para)
                        yield return para;
                    else if (position.Parent is LineBreak lineBreak)
                        yield return lineBreak;
                }
            }

        }
    }
}
