/*
 * Keeps one selected FontCanvasItem and forwards font property reads and writes and text edits to
 * it, returning fixed defaults when nothing is selected. It re-raises the item's
 * SelectionTextChanged as its own TextSelectionChanged. It also loads an HTML file into canvas
 * items and saves canvas items as two HTML files in the temp cache folder, named from fileID.
 * editFlage controls whether saving writes anything, and it makes LoadHtmlDocument save the
 * previous document before it switches fileID.
 */
using WelteTra.Primitives;
using WelteTra.Primitives.Controls;
using WelteTra.Primitives.MarkupConverter;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// 文字動畫編輯管理
    /// </summary>
    internal class FontEditManagement
    {
        #region Field
        /// <summary>
        /// The item that every property and edit method forwards to; null means no selection.
        /// Change it only through SetSelectionItem so the event subscription follows it.
        /// </summary>
        private FontCanvasItem selectionItem;

        /// <summary>
        /// LoadHtmlDocument sets it to true, and SetEditing can also change it. While it is false,
        /// SaveHtmlDocument returns false without writing any file.
        /// </summary>
        private bool editFlage = false;

        /// <summary>
        /// Base name of the cache files that the save methods write. It is empty until the first
        /// LoadHtmlDocument call.
        /// </summary>
        private string fileID = string.Empty;
        #endregion

        #region property
        /// <summary>
        /// 選中項
        /// </summary>
        public FontCanvasItem SelectItem
        {
            get { return selectionItem; }
        }

        /// <summary>
        /// 字體
        /// </summary>
        public string FontFamily
        {
            // With no selection the null-conditional chain returns null without calling the item;
            // otherwise the stored value is returned as a string.
            get { return SelectItem?.GetPropertyValue(FontProperty.FontFamily).ToString(); }
            set { SelectItem?.SetPropertyValue(FontProperty.FontFamily, value); }
        }

        /// <summary>
        /// 字體大小
        /// </summary>
        public string FontSize
        {
            get { return SelectItem?.GetPropertyValue(FontProperty.FontSize).ToString(); }
            set { SelectItem?.SetPropertyValue(FontProperty.FontSize, value); }
        }

        /// <summary>
        /// 行間距
        /// </summary>
        public double FontLineSpacing
        {
            get
            {
                // NaN marks the "no selection" case, so callers can tell it apart from a real
                // spacing of 0.
                return SelectItem != null ? (double)SelectItem.GetPropertyValue(FontProperty.FontLineSpacing) : Double.NaN;
            }
            set
            {
                SelectItem?.SetPropertyValue(FontProperty.FontLineSpacing, value);
            }
        }

        /// <summary>
        /// 加粗
        /// </summary>
        public bool FontIsBold
        {
            get
            {
                return SelectItem != null ? (bool)SelectItem.GetPropertyValue(FontProperty.FontIsBold) : false; ;
            }
            set
            {
                // The bool is not stored as it is: true becomes FontWeights.Bold and false becomes
                // FontWeights.Normal.
                SelectItem?.SetPropertyValue(FontProperty.FontIsBold, value ? FontWeights.Bold : FontWeights.Normal);
            }
        }

        /// <summary>
        /// 加斜
        /// </summary>
        public bool FontIsItalic
        {
            get
            {
                return SelectItem != null ? (bool)SelectItem.GetPropertyValue(FontProperty.FontIsItalic) : false;
            }
            set
            {
                // As with bold, the flag is turned into FontStyles.Italic or FontStyles.Normal
                // before it is stored.
                SelectItem?.SetPropertyValue(FontProperty.FontIsItalic, value ? FontStyles.Italic : FontStyles.Normal);
            }
        }

        /// <summary>
        /// 文字對齊
        /// </summary>
        public TextAlignment FontAlignment
        {
            get
            {
                // Left is the default that is reported when nothing is selected.
                return SelectItem != null ? (TextAlignment)SelectItem.GetPropertyValue(FontProperty.FontAlignment) : TextAlignment.Left;
            }
            set
            {
                SelectItem?.SetPropertyValue(FontProperty.FontAlignment, value);
            }
        }

        /// <summary>
        /// 前景
        /// </summary>
        public System.Windows.Media.Brush Foreground
        {
            get
            {
                // The "as" cast returns null if the stored value is not a Brush. With no
                // selection, a new transparent brush is created on every read.
                return SelectItem != null ? SelectItem.GetPropertyValue(FontProperty.Foreground) as Brush : new SolidColorBrush(Colors.Transparent);
            }
            set
            {
                SelectItem?.SetPropertyValue(FontProperty.Foreground, value);
            }
        }

        /// <summary>
        /// 背景
        /// </summary>
        public System.Windows.Media.Brush Background
        {
            get
            {
                return SelectItem != null ? SelectItem.GetPropertyValue(FontProperty.Background) as Brush : new SolidColorBrush(Colors.Transparent);
            }
            set
            {
                SelectItem?.SetPropertyValue(FontProperty.Background, value);
            }
        }

        public string FontContent
        {
            get { return SelectItem?.TextContent; }
        }
        #endregion

        #region Event
        /// <summary>
        /// Selection Item Changed
        /// </summary>
        public event EventHandler SelectionItemChanged;

        /// <summary>
        /// Text Selection Changed
        /// </summary>
        public event EventHandler TextSelectionChanged;
        #endregion

        #region Method
        #region EventMethod
        /// <summary>
        /// Set selctionItem
        /// </summary>
        internal void SetSelectionItem(FontCanvasItem fontCanvasItem)
        {
            // The handler is removed from the old item first, so a replaced item stops raising
            // TextSelectionChanged here. Setting the same item twice also does not attach the
            // handler twice.
            if (selectionItem != null)
            {
                selectionItem.SelectionTextChanged -= SelectionItem_SelectionTextChanged;
            }

            selectionItem = fontCanvasItem;

            if (selectionItem != null)
                selectionItem.SelectionTextChanged += SelectionItem_SelectionTextChanged;

            // Passing null clears the selection; focus only moves when an item is given.
            fontCanvasItem?.Focus();
            // Raised on every call, even when the item is null or is the same item as before.
            this.SelectionItemChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Selection Item Text changed
        /// </summary>
        private void SelectionItem_SelectionTextChanged(object sender, EventArgs e)
        {
            // The original item is passed on as the sender, not this manager.
            this.TextSelectionChanged?.Invoke(sender, e);
        }
        #endregion
        /// <summary>
        /// Load Text document(Html)
        /// </summary>
        /// <returns>TextCollection</returns>
        public IEnumerable<CanvasItem> LoadHtmlDocument(string htmlDocumentPath, string fileID, IEnumerable<CanvasItem> currentItems, bool isReset = false)
        {
            // A missing file throws before any state changes, so fileID and editFlage keep their
            // old values.
            if (!File.Exists(htmlDocumentPath))
                throw new InvalidOperationException("File is not Exists");

            IEnumerable<CanvasItem> canvasItems = null;

            //save last item 
            if (editFlage && !isReset)
                SaveHtmlDocument(currentItems, Path.Combine(PathUtils.TempFilesCachPath, this.fileID + ".HTML"));

            // This is assigned only after the auto-save above, so the previous document is saved
            // under its own ID. If currentItems is null or empty, that save throws and the load
            // stops here. isReset skips the save entirely.
            this.fileID = fileID;
            this.editFlage = true;

            using (var htmlStreamReader = new StreamReader(htmlDocumentPath))
            {
                var htmlContent = htmlStreamReader.ReadToEnd();

                // Whitespace-only content also throws. At this point fileID has already switched
                // and editing is already on.
                if (string.IsNullOrWhiteSpace(htmlContent))
                    throw new ArgumentNullException("htmlContent is not null or Empty");

                IHtmlToXamlConverter converter = new HtmlToXamlConverter();

                canvasItems = converter.ConverterTo(htmlContent);
            }

            return canvasItems;
        }

        public bool GetEditing()
        {
            return this.editFlage;
        }
        public void SetEditing(bool falg)
        {
            this.editFlage = falg;
        }
        /// <summary>
        /// 保存Text文檔（Html）
        /// </summary>
        public bool SaveHtmlDocument(IEnumerable<CanvasItem> items, string htmlDocumentPath)
        {
            // The empty check runs before the editing check, so an empty collection throws even
            // while editing is off. Count() enumerates the whole sequence.
            if (items == null || items.Count() == 0)
                throw new ArgumentNullException("CanvasItem Collection is not null or Empty");

            //判断是否需要保存
            if (!GetEditing())
                return false;

            //save to sencern
            XamlToHtmlByDocument converter = new XamlToHtmlByDocument(htmlDocumentPath, items);
            // htmlDocumentPath goes only to the converter. The output files are always named from
            // fileID in PathUtils.TempFilesCachPath. The first pass uses 1 and produces the
            // landscape file; an empty result throws before anything is written.
            var content = converter.ConverterTo(1);

            if (string.IsNullOrEmpty(content))
                throw new InvalidOperationException("Converter To smallhtml");

            //for save landscape
            using (var htmlStreamWriter = new FileStream(Path.Combine(PathUtils.TempFilesCachPath, fileID + ".HTML"), FileMode.Create))
            {
                // FileMode.Create overwrites any earlier save of the same fileID.
                using (var htmlStreamWrite = new StreamWriter(htmlStreamWriter))
                {
                    htmlStreamWrite.Write(content);
                }
            }

            //for save fullscreen
            var contentfull = converter.ConverterTo(2.4);

            // The second pass uses 2.4 for the fullscreen file. If this result is empty, the
            // method throws, and the landscape file written above stays on disk.
            if (string.IsNullOrEmpty(contentfull))
                throw new InvalidOperationException("Converter To fullhtml");

            // The "_fullscreen" suffix keeps this file next to the landscape file of the same ID.
            using (var htmlStreamWriter = new FileStream(Path.Combine(PathUtils.TempFilesCachPath, fileID + "_fullscreen.HTML"), FileMode.Create))
            {
                using (var htmlStreamWrite = new StreamWriter(htmlStreamWriter))
                {
                    htmlStreamWrite.Write(contentfull);
                }
            }
            return true;
        }

        /// <summary>
        /// It follows the same steps as the overload above, but with XamlToHtmlConverter, which
        /// takes the items on each call.
        /// </summary>
        [Obsolete]
        public bool SaveHtmlDocument(IEnumerable<CanvasItem> items)
        {
            try
            {
                if (items == null || items.Count() == 0)
                    throw new ArgumentNullException("CanvasItem Collection is not null or Empty");

                //判斷是否需要保存
                if (!GetEditing())
                    return false;

                //save to sencern
                XamlToHtmlConverter converter = new XamlToHtmlConverter();

                var content = converter.ConverterTo(items, 1);

                if (string.IsNullOrEmpty(content))
                    throw new InvalidOperationException("Converter To smallhtml");

                //for save landscape
                using (var htmlStreamWriter = new FileStream(Path.Combine(PathUtils.TempFilesCachPath, fileID + ".HTML"), FileMode.Create))
                {
                    using (var htmlStreamWrite = new StreamWriter(htmlStreamWriter))
                    {
                        htmlStreamWrite.Write(content);
                    }
                }

                //for save fullscreen
                var contentfull = converter.ConverterTo(items, 2.4);

                if (string.IsNullOrEmpty(contentfull))
                    throw new InvalidOperationException("Converter To fullhtml");

                using (var htmlStreamWriter = new FileStream(Path.Combine(PathUtils.TempFilesCachPath, fileID + "_fullscreen.HTML"), FileMode.Create))
                {
                    using (var htmlStreamWrite = new StreamWriter(htmlStreamWriter))
                    {
                        htmlStreamWrite.Write(contentfull);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every exception, including the empty-collection check, is logged and reported as
                // false instead of being passed to the caller.
                SolreVioLoger.Instance.Log(LogType.Exception, ex.Message, ex);

                return false;
            }
        }

        /// <summary>
        /// 設置選中文字
        /// </summary>
        public void SetSelectionText(int startLineIndex, int charAtStartLine, int endLineIndex, int charAtEndLine)
        {
            // Positions are given as a line index plus a character offset within that line.
            // Nothing happens when there is no selection.
            SelectItem?.SetSelection(startLineIndex, charAtStartLine, endLineIndex, charAtEndLine);
        }

        /// <summary>
        /// add text
        /// </summary>
        public void AddText(int startLineIndex, int caretPointAtLine, string value)
        {
            SelectItem?.AddText(startLineIndex, caretPointAtLine, value);
        }

        public void RemoveText(int startLineIndex, int charAtStartLine, int endLineIndex, int charAtEndLine)
        {
            // It reads the field directly instead of SelectItem, with the same effect; without a
            // selection nothing is removed.
            selectionItem?.RemovedText(startLineIndex, charAtStartLine, endLineIndex, charAtEndLine);
        }
        #endregion
    }
}
