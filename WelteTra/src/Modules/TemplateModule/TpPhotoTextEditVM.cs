/*
 * Prepares the state for editing the text of one 3D photo clip. The constructor builds image paths
 * under the cache folder named by the clip's box HTML and reads the pixel size of the content
 * background. It then copies the box's text entries into an observable list and selects the first
 * one. Errors in the constructor and in the text setup are logged, not thrown, so an instance can
 * be left partly initialized. Dispose empties the list and releases it.
 */
using WelteTra.Modules.TemplateModule.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.Model.Templates;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// 3DPhoto文字编辑页ViewModel
    /// </summary>
    public class TpPhotoTextEditVM : ViewModelBase
    {
        /// <summary>
        /// 该ViewModel对应的元素对象
        /// </summary>
        public ClipViewModel ClipVm { get; private set; }

        /// <summary>
        /// 背景图片路径
        /// </summary>
        private string bgImagePath;
        public string BgImagePath
        {
            get { return bgImagePath; }
            set
            {
                SetProperty(ref bgImagePath, value);
            }
        }

        /// <summary>
        /// 内容背景图片路径
        /// </summary>
        public string ContentBgImg { get; private set; }

        /// <summary>
        /// 合成图片路径
        /// </summary>
        public string BuildImgPath { get; private set; }

        /// <summary>
        /// 所有的文字信息
        /// </summary>
        private ObservableCollection<TextInfoModel> textInfos;
        public ObservableCollection<TextInfoModel> TextInfos
        {
            get { return textInfos; }
            set
            {
                SetProperty(ref textInfos, value);
            }
        }

        /// <summary>
        /// 当前选中的文字信息
        /// </summary>
        private TextInfoModel currentTextInfo;
        public TextInfoModel CurrentTextInfo
        {
            get { return currentTextInfo; }
            set
            {
                SetProperty(ref currentTextInfo, value);
            }
        }

        /// <summary>
        /// 内容背景宽度
        /// </summary>
        public double ContentBgImgWidth { get; private set; }

        /// <summary>
        /// 内容背景高度
        /// </summary>
        public double ContentBgImgHeight { get; private set; }

        public TpPhotoTextEditVM(ClipViewModel clipVM)
        {
            try
            {
                this.textInfos = new ObservableCollection<TextInfoModel>();
                this.ClipVm = clipVM;
                // CachePath and the box HTML are joined by plain string concatenation, not
                // Combine. The background name uses the one-based clip index, so Index 0 gives
                // bg_1.png in 3dphoto\pic.
                this.BgImagePath = System.IO.Path.Combine(
                     System.IO.Path.Combine(PathUtils.CachePath + clipVM.BoxModel.Html, "3dphoto\\pic"),
                     string.Format("bg_{0}.png", ClipVm.Index + 1));
                this.ContentBgImg = System.IO.Path.Combine(PathUtils.CachePath + clipVM.BoxModel.Html, "3dphotoalbum\\pic", ClipVm.BoxModel.FontContentBgImg);
                // This exception is caught below. When it is thrown, the width and height stay 0,
                // BuildImgPath stays null and no texts are loaded.
                if (string.IsNullOrWhiteSpace(this.ContentBgImg) || !System.IO.File.Exists(this.ContentBgImg))
                    throw new ArgumentException("FontContentBgImg Error");
                // The bitmap is opened only to read its pixel width and height.
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ContentBgImg);
                this.ContentBgImgWidth = bitmap.Width;
                this.ContentBgImgHeight = bitmap.Height;
                this.BuildImgPath = System.IO.Path.Combine(PathUtils.CachePath + clipVM.BoxModel.Html, "3dphotoalbum\\pic", ClipVm.BoxModel.FontBgImg);
                InitiaTextInfo();
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 初始化文字信息对象
        /// </summary>
        private void InitiaTextInfo()
        {
            try
            {
                // A missing clip, box or text list, or an empty list, leaves TextInfos empty.
                if (ClipVm?.BoxModel?.Texts != null && ClipVm.BoxModel.Texts.Count > 0)
                {
                    foreach (var item in ClipVm.BoxModel.Texts)
                    {
                        textInfos.Add(TextInfoModel.TransformText(item));
                    }
                }

                if(textInfos.Count>0)
                {
                    // This sets the backing field directly, so no property change notification is
                    // raised for CurrentTextInfo.
                    currentTextInfo = textInfos.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing first raises a reset on the collection for any bound views. After that,
                // TextInfos is null.
                this.TextInfos.Clear();
                this.TextInfos = null;
            }
            // The base dispose runs whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
