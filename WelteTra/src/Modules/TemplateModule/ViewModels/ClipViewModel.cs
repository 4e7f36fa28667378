/*
 * Backs one clip slot of a template editor: it holds the slot's state (selection, thumbnail,
 * duration text, and the replace, trim and text-edit flags) and runs the import, text-edit and
 * trim commands for it. Imports change the parent view model's ImportVideos list, then send a
 * replace or alter command through SelneTroClient.TemplateContext, refresh the thumbnail and
 * report back through AfterHandler. For slots with editable text, a background task snaps a still
 * of the new material and a rendered 3D background into the cache folder. A static counter shared
 * by all instances makes sure frame capture is suspended while any of these snaps runs and resumed
 * only after the last one ends. SetTpEditVm must be called before any command runs, because every
 * import and edit path reads the parent view model.
 */
using GalaSoft.MvvmLight.Messaging;
using WelteTra.DialogViews;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.Templates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelneTro.Models.Conf;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;
using SelneTro.Bll.CoreServices;
using SystemWindow = System.Windows;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
    public class ClipViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards snapCount. Both are static, so every clip instance counts against the same number
        /// and the same lock.
        /// </summary>
        private static readonly object lockSnapCount = new object();
        /// <summary>
        /// Number of background-image snaps now running across all clips. SupendCut is sent when a
        /// snap starts and ReSumeCut only when this drops back to zero.
        /// </summary>
        static int snapCount = 0;

        public Action<ClipViewModel, ClipViewModel, bool> DropCompleted;
        /// <summary>
        /// The string is "" after a normal import, edit or trim, and "1" when the photo-album text
        /// window reports a text update.
        /// </summary>
        public Action<ClipViewModel, String> AfterHandler;
        public Action<ClipViewModel> CheckedChanged;

        public Action<ClipViewModel> EditTextHandler;

        AddClipContent _contentInfo;
        ContentBase _tpContentInfo;
        int _index;
        object _imgSource;
        bool _hasTextEffect = false;

        bool _checked;

        bool _canReplace;

        bool _canTrim;

        bool _canEditText;

        string _time;

        double _opacity;

        List<string> _texts;

        private bool _isUserImport = false;

        /// <summary>
        /// Base for the 3D background folder. The constructor puts BoxModel.Html in front of it,
        /// and the capture methods then put PathUtils.CachePath in front of that.
        /// </summary>
        public string OldImgSource = "";
        private string Bg3dPath = "\\3dphoto\\pic\\";

        public TemplateEditViewModel TplEidtVm { get; private set; }

        public ClipNode BoxModel { get; private set; }

        public int OffsetFrame { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Setting the same value still raises CheckedChanged, so listeners hear about
                // every selection attempt, but no property notification is raised.
                if (_checked == value)
                {
                    CheckedChanged?.Invoke(this);

                }
				else
				{
					// A checked clip is drawn half transparent. An unchecked one is fully opaque.
					Opacity = value ? 0.5 : 1;

					_checked = value;
					OnPropertyChanged<bool>(() => Checked);

					CheckedChanged?.Invoke(this);
				}
            }
        }

        public bool HasTextEffect
        {
            get { return _hasTextEffect; }
            set
            {
                if (value == _hasTextEffect)
                    return;
                _hasTextEffect = value;
                OnPropertyChanged<bool>(() => HasTextEffect);
            }
        }

        public object Type { get; set; }

        public int Index
        {
            get { return _index; }
            set
            {
                if (value == _index)
                    return;
                _index = value;
                OnPropertyChanged<int>(() => Index);
            }
        }

        public AddClipContent ContentInfo
        {
            get { return _contentInfo; }
            set
            {
                // Null values and the same reference are ignored. A new value raises a
                // notification and loads its thumbnail.
                if (value == default(AddClipContent))
                    return;
                if (value == _contentInfo)
                    return;
                _contentInfo = value;

                OnPropertyChanged<AddClipContent>(() => ContentInfo);

                SetImg(_contentInfo);
            }
        }

        /// <summary>
        /// Sets ImgSource only when the thumbnail file exists. A null RawModel or a null path makes
        /// File.Exists return false, so the current image is kept.
        /// </summary>
        public void SetImg(ContentBase model)
        {
            if (!File.Exists(model.RawModel?.ThumImagePath))
            {
                return;
            }
            ImgSource = new Uri(model.RawModel.ThumImagePath);
        }

        public ContentBase TpContentInfo
        {
            get { return _tpContentInfo; }
            set
            {
                // Same guards as ContentInfo, but no change notification is raised. Only the
                // thumbnail is refreshed.
                if (value == default(ContentBase))
                    return;
                if (value == _tpContentInfo)
                    return;
                _tpContentInfo = value;
                SetImg(_tpContentInfo);
            }
        }

        public object ImgSource
        {
            get { return _imgSource; }
            set
            {
                if (value == _imgSource)
                    return;
                _imgSource = value;
                OnPropertyChanged<object>(() => ImgSource);
            }
        }

        public List<string> Texts
        {
            get { return _texts; }
            set
            {
                // Replacing the list raises no notification, so bound views do not see it.
                if (value == _texts)
                    return;
                _texts = value;
            }
        }

        public ICommand ImportCmd { get; private set; }
        public ICommand EditTextCmd { get; private set; }
        public ICommand TrimCmd { get; private set; }

        public string ID { get; set; }

        public string NullFile { get; set; }

        public IPlay PlayManager { get; set; }

        public bool CanReplace
        {
            get { return _canReplace; }
            set
            {
                if (_canReplace == value)
                    return;
                _canReplace = value;
                OnPropertyChanged<bool>(() => CanReplace);
            }
        }

        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                if (value == _opacity)
                    return;
                _opacity = value;
                OnPropertyChanged<double>(() => Opacity);
            }
        }

        public bool CanTrim
        {
            // Trimming is offered only after the user has imported material into this slot,
            // whatever _canTrim holds.
            get { return _canTrim&&IsUserImport; }
            set
            {
                if (value == _canTrim)
                    return;
                _canTrim = value;
                OnPropertyChanged<bool>(() => CanTrim);
            }
        }

        public bool IsUserImport
        {
            get { return _isUserImport; }
            set
            {
                if (value == _isUserImport)
                    return;
                _isUserImport = value;
                // Raises notifications for CanTrim, whose getter reads this flag, and for
                // HasTextEffect.
                OnPropertyChanged<bool>(() => CanTrim);
                OnPropertyChanged<bool>(() => HasTextEffect);
            }
        }

        public string Time
        {
            // _time holds a frame count as text. It must hold a number before Time is read,
            // because it is parsed on every get.
            get { return ConvertToString(double.Parse(_time)); }
            set
            {
                if (value == _time)
                    return;
                _time = value;
                OnPropertyChanged<string>(() => Time);
            }
        }

        /// <summary>
        /// Converts frames to a short label at 25 frames per second, using the largest unit that
        /// reaches 1. For example, 750 frames is 30 s and gives "30s", 1500 frames gives "1m", and
        /// 90000 frames gives "1h". Values are rounded to one decimal.
        /// </summary>
        public string ConvertToString(double time)
        {
            TimeSpan span = TimeSpan.FromSeconds(time / 25d);
            if (span.TotalHours >= 1)
            {
                var temp = Math.Round(span.TotalHours, 1);
                return string.Format(temp + "h");
            }

            if (span.TotalMinutes >= 1)
            {
                return string.Format(Math.Round(span.TotalMinutes, 1) + "m");
            }
            else
            {
                int seconds = (int)span.TotalSeconds;
                double timeResult = span.TotalSeconds - seconds;

                return string.Format(Math.Round(span.TotalSeconds, 1) + "s");
            }
        }

        public bool CanEditText
        {
            get
            {
                return _canEditText;
            }
            set
            {
                if (value == _canEditText)
                    return;
                _canEditText = value;
                OnPropertyChanged<bool>(() => CanEditText);
            }
        }

        /// <summary>
        /// Copies the node's state into the view model. The parameterless constructor runs first to
        /// set Opacity and create the commands.
        /// </summary>
        public ClipViewModel(ClipNode model)
            : this()
        {
            BoxModel = model;
            HasTextEffect = !string.IsNullOrEmpty(BoxModel.Html);
            Index = BoxModel.Index;
            ID = BoxModel.ID;
            NullFile = model.NullFile;
            CanReplace = BoxModel.CanReplace;
            // Set from CanReplace, but the getter also needs IsUserImport, so trim stays off until
            // material is imported.
            CanTrim = BoxModel.CanReplace;
            Time = BoxModel.Time;
            // Text editing needs non-empty Html as well as the node's own flag.
            CanEditText = HasTextEffect && model.CanEditText;
            // With Html "tplA", the path becomes "tplA\\3dphoto\\pic\\", which is relative to the
            // cache folder.
            Bg3dPath = BoxModel.Html + Bg3dPath;
        }

        protected ClipViewModel()
        {
            Opacity = 1;
            ImportCmd = new CommandBase(CmdImport);

            EditTextCmd = new CommandBase(CmdEditText);
            TrimCmd = new CommandBase(CmdTrim);
        }

        /// <summary>
        /// cmd 导入照片
        /// </summary>
        /// <param name="item"></param>
        private void CmdImportAdpter(MaterialModel item)
        {
            // Pictures map to "image" and "freeimage", and anything else maps to "video" for both
            // the sub-clip type and its service.
            var subCliptype = item.Category == MediaType.Pictures ? "image" : "video";
            var mltServicetype = item.Category == MediaType.Pictures ? "freeimage" : "video";
            // Looks up this slot's sub-clip in the parent's multi-clip content by
            // TpContentInfo.ID. If there is no match, it returns without doing anything or showing
            // a message.
            var subClip = TplEidtVm.AddMultContent.SubClips.FirstOrDefault(a => a.ID == TpContentInfo.ID);
            if (subClip == null)
            {
                return;
            }
            subClip.RawModel = item;
            subClip.Resource = item.PreviewPath;
            subClip.Type = subCliptype;
            subClip.MltService = mltServicetype;
            subClip.Profile.Width = item.Width;
            subClip.Profile.Height = item.Height;
            // The sub-clip's fields are overwritten in place before being wrapped in the alter
            // command.
            AlterMultiClipContent alterMultiClip = new AlterMultiClipContent(TplEidtVm.AddMultContent, 0, new List<AddMultClipContent.SubClip>() { subClip });
            // Copies the new sub-clip's fields into the ImportVideos entry that has this slot's
            // ContentInfo.ID. This happens before the command is sent, so a failed send leaves the
            // local entry already changed.
            TplEidtVm.ImportVideos.Update(source => source.ID == ContentInfo.ID, (s, upVal) =>
            {
                s.In = upVal.In;
                s.Out = upVal.Out;
                s.Index = upVal.Index;
                s.MltService = upVal.MltService;
                s.Resource = upVal.Resource;
                s.Title = upVal.Title;
                s.Type = upVal.Type;
                s.TrackID = upVal.TrackID;
                s.RawModel = upVal.RawModel;
            }, subClip);
            var json = CommandBuilder.BuildCommand(Commands.AlterMultiClipContent, alterMultiClip);
            // If the player rejects the command, the JSON is logged, a dialog is shown and the
            // method stops before the thumbnail, flags and background images are touched.
            if (!SelneTroClient.TemplateContext.SendCommand(json))
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "json return false,json info:" + json);
                SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                {
                    Buttons = ButtonType.OK,
                    DialogMessage = "Failed to import material.",
                });
                return;
            }

            Stopwatch sw = Stopwatch.StartNew();


            SetImg(ContentInfo);

            // Enables CanTrim's getter for this slot.
            IsUserImport = true;


            GC.Collect();

            // Starts the background-image capture without waiting for it. AfterHandler is called
            // right away, before the snapshots exist.
            CutBgImg(TpContentInfo.ID, item.PreviewPath, subCliptype);

            AfterHandler?.Invoke(this, "");
        }

        /// <summary>
        /// Runs on a task. If CanEditText is set, the name is Index+1 (Index 0 gives "1"), and the
        /// clip's still goes to "&lt;name&gt;.png" in the 3D picture folder. Replace and text
        /// editing are turned off while this runs. Pictures are cropped with CaptureImage, and
        /// videos are snapped at StartPosition frames with the 720p 25 fps profile. The
        /// continuation then renders "3d_bg_&lt;name&gt;.xml" at position 0 to
        /// "bg_&lt;name&gt;.png" and turns both flags back on. When CanEditText is off, the name
        /// stays empty and nothing is captured.
        /// </summary>
        public void CutBgImg(String clipId, String sourceFileAddress, String subCliptype, Int32 StartPosition = 2)
        {
            Task.Factory.StartNew(() =>
            {
                // 如果有编辑图片
                string ss = "";
                Int32 pos = 0;
                if (CanEditText)
                {
                    ss = (Index + 1).ToString();
                }

                if (ss != "")
                {
                    CanEditText = false;
                    CanReplace = false;
                    if (subCliptype != "video")
                    {
                        // CaptureImage works out its own size from the source image, so the 10 by
                        // 10 passed here has no effect on the output.
                        CaptureImage(sourceFileAddress, 0, 0, Path.Combine(PathUtils.CachePath + Bg3dPath, ss + ".png"), 10, 10);
                    }
                    else
                    {
                        var pic = new SnapPicContent { FileName = sourceFileAddress, OutFile = PathUtils.CachePath + Bg3dPath + ss + ".png", Position = StartPosition, Profile = "hdv_720_25p" };
                        var s1 = CommandBuilder.BuildCommand(Commands.SnapPic, pic);
                        var res1 = SelneTroClient.CutContext.PlayControl(s1);
                    }
                }

                return Tuple.Create(ss, pos);
            }).ContinueWith(t =>
            {
                if (t.IsCompleted)
                {
                    String ss = t.Result.Item1;
                    Int32 pos = t.Result.Item2;
                    // An empty name means no capture was made in the first step, so the background
                    // render is skipped too.
                    if (ss != "")
                    {
                        // 替換3d背景文件內的圖および拍圖pos位置的背景圖
                        lock (lockSnapCount)
                        {
                            // Every snap adds to the shared counter under the lock. Suspend is
                            // sent on each start, while the count is being raised.
                            ++snapCount;

                            //禁止跑拍图
                            var json = CommandBuilder.BuildCommand(MovieCommand.SupendCut, "");
                            var isSucess = SelneTroClient.TemplateContext.SendCommand(json);
                        }

                        var pic = new SnapPicContent { FileName = Path.Combine(PathUtils.CachePath + BoxModel.Html, "3d_bg_" + ss + ".xml"), OutFile = Path.Combine(PathUtils.CachePath + Bg3dPath, "bg_" + ss + ".png"), Position = pos, Profile = "hdv_720_25p" };
                        var s = CommandBuilder.BuildCommand(Commands.SnapPic, pic);
                        var res = SelneTroClient.CutContext.PlayControl(s);

                        lock (lockSnapCount)
                        {
                            --snapCount;

                            // Capture resumes only when the last overlapping snap from any clip
                            // ends, so one clip finishing early cannot resume it while another is
                            // still rendering.
                            if (snapCount == 0)
                            {
                                var json = CommandBuilder.BuildCommand(MovieCommand.ReSumeCut, "");
                                var isSucess = SelneTroClient.TemplateContext.SendCommand(json);
                            }
                        }

                        CanEditText = true;
                        CanReplace = true;
                    }
                }
            });
        }

        /// <summary>
        /// Does the same two captures as CutBgImg, but synchronously on the caller's thread. The
        /// video still is taken at frame 2, and capture is neither suspended nor resumed around the
        /// background render.
        /// </summary>
        public void InitCutBgImg(String clipId, String sourceFileAddress, String subCliptype)
        {
            // 如果有编辑图片
            string ss = "";
            Int32 pos = 0;
            if (CanEditText)
            {
                ss = (Index + 1).ToString();
            }

            if (ss != "")
            {
                CanEditText = false;
                CanReplace = false;
                if (subCliptype != "video")
                {
                    CaptureImage(sourceFileAddress, 0, 0, Path.Combine(PathUtils.CachePath + Bg3dPath, ss + ".png"), 1280, 720);
                }
                else
                {
                    var pic = new SnapPicContent { FileName = sourceFileAddress, OutFile = Path.Combine(PathUtils.CachePath + Bg3dPath, ss + ".png"), Position = 2, Profile = "hdv_720_25p" };
                    var s1 = CommandBuilder.BuildCommand(Commands.SnapPic, pic);
                    var res1 = SelneTroClient.CutContext.PlayControl(s1);
                }
            }

            // 替換3d背景文件內的圖
            if (ss != "")
            {
                var pic = new SnapPicContent { FileName = Path.Combine(PathUtils.CachePath + BoxModel.Html, "3d_bg_" + ss + ".xml"), OutFile = Path.Combine(PathUtils.CachePath + Bg3dPath, "bg_" + ss + ".png"), Position = pos, Profile = "hdv_720_25p" };

                var s = CommandBuilder.BuildCommand(Commands.SnapPic, pic);
                var res = SelneTroClient.CutContext.PlayControl(s);

                CanEditText = true;
                CanReplace = true;
            }
        }

        /// <summary>
        /// Crops from the top-left corner to an aspect ratio of about 16:9 (1.77) and saves the
        /// result as PNG. The full width is used first, and if that height is taller than the
        /// image, the full height is used instead. For a 1920x1080 image, the height 1920/1.77
        /// rounds to 1085, which is more than 1080, so the crop is 1912x1080. A 1000x1000 image
        /// gives 1000x565.
        /// </summary>
        public void CaptureImage(String fromImagePath, Int32 offsetX, Int32 offsetY, String toImagePath, Int32 width, Int32 height)
        {
            System.Drawing.Image img = System.Drawing.Image.FromFile(fromImagePath);
            width = img.Width;
            height = int.Parse((width / 1.77).ToString("0"));
            if (img.Height < height)
            {
                height = img.Height;
                width = int.Parse((height * 1.77).ToString("0"));
            }
            Bitmap outputImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(outputImage);
            g.DrawImage(img, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height), System.Drawing.GraphicsUnit.Pixel);

            // The output is saved through a GDI HBITMAP. The handle is released with DeleteObject
            // after the save, and all GDI+ objects are disposed.
            IntPtr hBitmap = outputImage.GetHbitmap();
            System.Drawing.Image b = System.Drawing.Image.FromHbitmap(hBitmap);
            b.Save(toImagePath, ImageFormat.Png);
            b.Dispose();
            ImageSourceUtil.DeleteObject(hBitmap);
            g.Dispose();
            outputImage.Dispose();
            img.Dispose();
        }
        /// <summary>
        /// cmd 相册导入照片
        /// </summary>
        /// <param name="path"></param>
        public void CmdImportPhotoalbum(string path)
        {
            if (PlayManager != null)
            {
                if (PlayManager.Status == PlayStatus.Play)
                {
                    PlayManager.Pause();
                }
            }
            Checked = true;
            // The slot length in frames counts both ends. In "0" and Out "124" give 125 frames,
            // which the message reports as 125/25 = 5 seconds, using integer division.
            var length = int.Parse(TpContentInfo.Out) - int.Parse(TpContentInfo.In) + 1;
            ThumbManager thumbbll = new ThumbManager();
            var item = FileOpration.GetModelByFileImport(path, thumbbll);
            if (item == null)
            {
                SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                {
                    Buttons = ButtonType.OK,
                    DialogMessage = "Import file exception."
                });
                return;
            }

            if (item.FpsLength < length)
            {
                string msg = string.Format("Slice duration cannot be less than {0} seconds.", length / 25);
                SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                {
                    Buttons = ButtonType.OK,
                    DialogMessage = msg
                });
                return;
            }
            if (TplEidtVm.ProjectModel.TplType == "photoalbum")
            {
                CmdImportAdpter(item);
            }
        }


        /// <summary>
        ///     图片或视频选择
        /// </summary>
        /// <param name="obj"></param>
        void CmdImport(object obj)
        {
            if (PlayManager != null)
            {
                if (PlayManager.Status == PlayStatus.Play)
                {
                    PlayManager.Pause();
                }
            }
            Checked = true;
            var length = int.Parse(TpContentInfo.Out) - int.Parse(TpContentInfo.In) + 1;
            List<string> files = new List<string>();
            if (TplEidtVm.ProjectModel.TplType== "photoalbum")
            {
                files = FileOpration.GetFilesWithoutAudioAndGifAndTif(false);
            }
            else
            {
                files = FileOpration.GetFilesWithoutAudioAndGif(false); 
            }
            if (files == null || files.Count != 1)
            {
                return;
            }
            ThumbManager thumbbll = new ThumbManager();
            string filename = files.First();
            string Extension = Path.GetExtension(filename);
            // Image files other than GIF are first converted into a PNG thumbnail under
            // "UserImgs". The converted file is used only when a path comes back.
            if (FileOpration.ImageTypeList.Contains(Extension, StringComparer.OrdinalIgnoreCase))
            {
                if (Extension.ToLower() != ".gif")
                {
                    ThumbManager thumbbll1 = new ThumbManager("UserImgs");
                    var id1 = thumbbll1.GetThumbTem(filename, System.Drawing.Imaging.ImageFormat.Png);

                    if (id1 != "")
                    {
                        filename = id1;
                    }
                }
            }

            var item = FileOpration.GetModelByFileImport(filename, thumbbll);
            if (item == null)
            {
                SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                {
                    Buttons = ButtonType.OK,
                    DialogMessage = "Import file exception."
                });
                return;
            }

            // Only videos, and GIFs, must be at least as long as the slot. Still images can fill
            // any length.
            if (!FileOpration.ImageTypeList.Contains(Extension, StringComparer.OrdinalIgnoreCase) || ((Extension.ToLower() == ".gif")))
            {
                if (item.FpsLength < length)
                {
                    string msg = string.Format("Slice duration cannot be less than {0} seconds.", length / 25);
                    SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                    {
                        Buttons = ButtonType.OK,
                        DialogMessage = msg
                    });
                    return;
                }
            }
            if (TplEidtVm.ProjectModel.TplType== "photoalbum")
            {
                CmdImportAdpter(item);
                // Photo-album slots are handed to CmdImportAdpter. Trim is then offered only for
                // videos, and the import is logged.
                CanTrim = item.Category == MediaType.Videos;


                //用户导入素材，记录日志
                UserOperateDataService.Instance.SourceMateriaOperate(OperateCommand.ImportMaterial, item.DisplayName, item.FileFormat, item.FileSize.ToString(), item.Width + "*" + item.Height,
                 item.FpsLength, "Template import material", item);
            }
            else
            {
                // For other templates, a replace-clip command is built. Its Out is the slot span
                // without the +1, so In "0" and Out "124" give "124". The cast expects
                // TpContentInfo to be an AddClipContent.
                var subCliptype = item.Category == MediaType.Pictures ? "freeimage" : "avformat";
                AlertClip model = new AlertClip
                {
                    ID = TpContentInfo.ID,
                    In = "0",
                    Out = (int.Parse(TpContentInfo.Out) - int.Parse(TpContentInfo.In)).ToString(),
                    Index = this.Index,
                    MltService = subCliptype,
                    Resource = item.PreviewPath,
                    Title = item.DisplayName,
                    Type = (TpContentInfo as AddClipContent).Type,
                    TrackID = TpContentInfo.TrackID,
                    RawModel = item,
                    IndexOld = this.Index
                };
                // The ImportVideos entry is updated before the replace command is sent, the same
                // order as in CmdImportAdpter.
                TplEidtVm.ImportVideos.Update(source =>
                     source.ID == ContentInfo.ID, (s, upVal) =>
                     {
                         s.In = upVal.In;
                         s.Out = upVal.Out;
                         s.Index = upVal.Index;
                         s.MltService = upVal.MltService;
                         s.Resource = upVal.Resource;
                         s.Title = upVal.Title;
                         s.Type = upVal.Type;
                         s.TrackID = upVal.TrackID;
                         s.RawModel = upVal.RawModel;
                     }, model);

                var json = CommandBuilder.BuildCommand(Commands.RepalceClip, model);
                if (!SelneTroClient.TemplateContext.SendCommand(json))
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "json return false,json info:" + json);
                    SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions
                    {
                        Buttons = ButtonType.OK,
                        DialogMessage = "Modify slice failed.",
                    });
                    return;
                }

                CanTrim = item.Category == MediaType.Videos;
                SetImg(ContentInfo);

                IsUserImport = true;


                GC.Collect();

                //用户导入素材，记录日志
                UserOperateDataService.Instance.SourceMateriaOperate(OperateCommand.ImportMaterial, item.DisplayName, item.FileFormat, item.FileSize.ToString(), item.Width + "*" + item.Height,
                 item.FpsLength, "Template import material", item);
                AfterHandler?.Invoke(this, "");
            }
        }

        /// <summary>
        /// Frame capture is suspended for the whole text-edit dialog, and the finally block resumes
        /// it even on error or early return. A photo album opens TPPhotoTextWindow. Other templates
        /// open TpTextTrimWindow in mode 1.
        /// </summary>
        void CmdEditText(object obj)
        {
            // 禁止取图
            var json = CommandBuilder.BuildCommand(MovieCommand.SupendCut, "");
            var isSucess = SelneTroClient.TemplateContext.SendCommand(json);

            try
            {
                if (PlayManager != null)
                {
                    if (PlayManager.Status == PlayStatus.Play)
                    {
                        PlayManager.Pause();
                    }
                }
                Checked = true;
                TpTextTrimWindow window = null;
                TPPhotoTextWindow TPPhotoTextWindow = null;
                var dialogResult = default(bool?);
                if (TplEidtVm.ProjectModel.TplType == "photoalbum")
                {
                    var vm = new TpPhotoTextEditVM(this);
                    TPPhotoTextWindow = new TPPhotoTextWindow(vm);
                    dialogResult = TPPhotoTextWindow.ShowDialog();
                }
                else
                {
                    window = new TpTextTrimWindow(1, this);
                    dialogResult = window.ShowDialog();
                }
                if (TplEidtVm.ProjectModel.TplType == "photoalbum")
                {
                    // A photo-album text update calls AfterHandler with "1" whatever the dialog
                    // returned.
                    if (TPPhotoTextWindow.isUpdateText == 1)
                    {
                        AfterHandler?.Invoke(this, "1");
                        return;
                    }
                }
                // Otherwise AfterHandler runs only when the dialog closed with true.
                if (!dialogResult.HasValue || !dialogResult.Value)
                    return;
                AfterHandler?.Invoke(this, "");
            }
            catch (Exception er)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, er.StackTrace, er);
            }
            finally
            {
                //允许取图
                var json2 = CommandBuilder.BuildCommand(MovieCommand.ReSumeCut, "");
                var isSucess2 = SelneTroClient.TemplateContext.SendCommand(json2);
            }
        }

        /// <summary>
        /// Opens TpTextTrimWindow in mode 0 with frame capture suspended, and resumes capture in
        /// the finally block. AfterHandler is called only when the dialog returns true. Exceptions
        /// are logged, not rethrown.
        /// </summary>
        void CmdTrim(object obj)
        {
            if (PlayManager != null)
            {
                if (PlayManager.Status == PlayStatus.Play)
                {
                    PlayManager.Pause();
                }
            }
            Checked = true;

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Information, "start stop template service consumer.");


            var json = CommandBuilder.BuildCommand(MovieCommand.SupendCut, "");
            var isSucess = SelneTroClient.TemplateContext.SendCommand(json);

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Information, string.Format("stop template service consumer {0}.",
                          isSucess


                      ));
            try
            {
                var window = new TpTextTrimWindow(0, this);
                window.ShowDialog();
                if (window.DialogResult.HasValue && window.DialogResult.Value)
                    AfterHandler?.Invoke(this, "");
            }
            catch (Exception er)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, "template trim window exception", er);
            }
            finally
            {
                var json2 = CommandBuilder.BuildCommand(MovieCommand.ReSumeCut, "");
                var isSucess2 = SelneTroClient.TemplateContext.SendCommand(json2);
            }
        }

        /// <summary>
        ///     设置父VM
        /// </summary>
        /// <param name="tpEditVm"></param>
        public void SetTpEditVm(TemplateEditViewModel tpEditVm)
        {
            TplEidtVm = tpEditVm;
            CanTrim = ContentInfo.RawModel.Category == MediaType.Videos;
        }
        /// <summary>
        /// Drops the event handlers and the references to the parent view model, box model, player
        /// and image, so the view model stops holding on to them.
        /// </summary>
        public void Dispose()
        {
            AfterHandler = null;
            BoxModel = null;
            CheckedChanged = null;
            ContentInfo = null;
            DropCompleted = null;
            EditTextHandler = null;
            ImgSource = null;
            PlayManager = null;
            TpContentInfo = null;
            TplEidtVm = null;
        }
    }
}
