/*
 * Lets a user pick media files through a Windows file dialog, checks them against the dialog
 * filter, and turns each one into a MaterialModel with size, frame, duration and thumbnail data.
 * Selection runs through GetFilesByCommDialog, which uses a filter string from the GetFilter
 * family, drops paths whose extension the filter does not list, and switches to a helper
 * executable when the common dialog reports an error. Media details come from a separate builder
 * service reached through the IPC container: GetInfo commands return JSON that is parsed into
 * PropertiesInfo, and CreatePreview commands write a thumbnail image to a given path. GIF and AAC
 * files are converted through the FFmpeg wrapper before their details are read. Instance state is
 * the current material list and the rejected paths of the last selection, while the lock and the
 * list of codecs that get no preview are static.
 */
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.StoryTimeline.Manage;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Drawing;
using System.Windows;
using SelneTro.FFmpeg.ITF;
using SelneTro.Communication.ITF;
using SelneTro.Communication;
using Drawbitmap = System.Drawing.Bitmap;
using System.Drawing.Imaging;
using Image = System.Drawing.Image;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Instance state lasts between calls: the material list filled by ReadFilesInfo and the
    /// rejected paths of the last selection, so results from one call are read by the next.
    /// </summary>
    public class FileOprationImpl : IFileOpration
    {
        #region #### Fields ####
        /// <summary>
        /// Helper executables expected beside the application. They are launched only when the
        /// built-in open or save dialog reports an error, and if the file is missing the fallback
        /// returns no result.
        /// </summary>
        private static readonly string OPEN_FILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileOpenDialog.exe");
        private static readonly string SAVE_FILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileSaveDialog.exe");

        /// <summary>
        /// Backing list for materialList, filled by ReadFilesInfo; ReadFilesInfo and Clear both
        /// empty it.
        /// </summary>
        private List<MaterialModel> _materialList = new List<MaterialModel>();
        /// <summary>
        /// Holds the video item being filled in while ReadFilesInfo runs and is set back to null
        /// when the loop ends.
        /// </summary>
        private MaterialModel context = null;
        private ILog m_logger = null;
        private IPCContainer m_ipcContainer = null;
        private IFFmpeg _ffmpeg;
        /// <summary>
        /// Paths from the most recent selection whose extension was not in the dialog filter;
        /// CheckSelectFiles refills it and GetErrorFormatFiles hands it out once.
        /// </summary>
        private List<string> errorFormatFiles = null;
        /// <summary>
        /// Static, so one lock is shared by every instance; it serializes audio data generation and
        /// icon thumbnail creation.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// Extensions are stored lowercase with the leading dot, so every lookup lowers the
        /// extension first or uses an ignore-case comparer.
        /// </summary>
        private static readonly HashSet<string> _VideoTypeList = new HashSet<string>() { ".mp4", ".mov", ".3gp", ".avi", ".rmvb", ".flv", ".mkv", ".mpg", ".vob", ".wmv", ".webm" };
        public static readonly HashSet<string> _ImageTypeList = new HashSet<string>() { ".jpg", ".png", ".bmp", ".ico", ".jpeg", ".gif", ".tif" };
        public static readonly HashSet<string> _AudioTypeList = new HashSet<string>() { ".mp3", ".flac", ".m4a", ".m4r", ".mmf", ".wav", ".wv", ".ape", ".aac", ".amr" };
        #endregion
        #region #### Properties ####

        /// <summary>
        /// General Properties
        /// </summary>
        public List<MaterialModel> materialList { get { return _materialList; } }
        public HashSet<string> VideoTypeList { get { return _VideoTypeList; } }
        public HashSet<string> ImageTypeList { get { return _ImageTypeList; } }
        public HashSet<string> AudioTypeList { get { return _AudioTypeList; } }
        /// <summary>
        /// Codec names for which no mid-point preview is requested; static, and refilled from the
        /// application config by every construction.
        /// </summary>
        private static List<string> noSupportFormat;
        #endregion

        #region #### Construction ####
        /// <summary>
        /// Chains to the parameterless constructor first, so the codec list is loaded from the
        /// config before the services are stored; the rejected-paths list is created here.
        /// </summary>
        public FileOprationImpl(ILog in_logger, IFFmpeg ffmpeg, IPCContainer in_ipcContainer)
            : this()
        {
            m_logger = in_logger;
            _ffmpeg = ffmpeg;
            m_ipcContainer = in_ipcContainer;
            errorFormatFiles = new List<string>();
        }


        #endregion 
        #region #### Functions ####

        /// <summary>
        /// 获取FilterString
        /// </summary>
        /// <returns></returns>
        public string GetFilter()
        {
            // Builds description and pattern pairs joined by '|'. Every pattern list ends in ';',
            // so the merged first pair can be made by plain concatenation, e.g. '*.mp4;' followed
            // by '*.jpg;' gives '*.mp4;*.jpg;'.
            StringBuilder strVideo = CombineStr(VideoTypeList.ToList());
            String sVideo = string.Format("{0}|{1}", "Video Files", strVideo);

            StringBuilder strImage = CombineStr(ImageTypeList.ToList());
            String sImage = string.Format("{0}|{1}", "Image Files", strImage);

            StringBuilder strAudio = CombineStr(AudioTypeList.ToList());
            String sAudio = string.Format("{0}|{1}", "Audio Files", strAudio);

            string sAll = string.Format("{0}|{1}{2}{3}", "All Supported Files", strVideo, strImage, strAudio);

            return string.Format("{0}|{1}|{2}|{3}", sAll, sVideo, sImage, sAudio);
        }

        /// <summary>
        /// Same layout as GetFilter with the audio pair left out, so the merged first entry covers
        /// only video and image patterns.
        /// </summary>
        public string GetFilterWithoutAudio()
        {
            StringBuilder strVideo = CombineStr(VideoTypeList.ToList());
            String sVideo = string.Format("{0}|{1}", "Video Files", strVideo);

            StringBuilder strImage = CombineStr(ImageTypeList.ToList());
            String sImage = string.Format("{0}|{1}", "Image Files", strImage);

            string sAll = string.Format("{0}|{1}{2}", "All Supported Files", strVideo, strImage);

            return string.Format("{0}|{1}|{2}", sAll, sVideo, sImage);
        }

        /// <summary>
        /// GIF is removed from a list copy, so the shared static image set keeps all its entries.
        /// </summary>
        public string GetFilterWithoutAudioAndGif()
        {
            StringBuilder strVideo = CombineStr(VideoTypeList.ToList());
            String sVideo = string.Format("{0}|{1}", "Video Files", strVideo);

            //去掉gif格式
            List<string> imgList = ImageTypeList.ToList();
            imgList.Remove(".gif");
            StringBuilder strImage = CombineStr(imgList);
            String sImage = string.Format("{0}|{1}", "Image Files", strImage);

            string sAll = string.Format("{0}|{1}{2}", "All Supported Files", strVideo, strImage);

            return string.Format("{0}|{1}|{2}", sAll, sVideo, sImage);
        }

        /// <summary>
        /// Removes both GIF and TIF from a list copy before building the pairs; only the copy
        /// changes.
        /// </summary>
        private string GetFilterWithoutAudioAndGifAndTif()
        {
            StringBuilder strVideo = CombineStr(VideoTypeList.ToList());
            String sVideo = string.Format("{0}|{1}", "Video Files", strVideo);

            //去掉gif格式
            List<string> imgList = ImageTypeList.ToList();
            imgList.Remove(".gif");
            imgList.Remove(".tif");
            StringBuilder strImage = CombineStr(imgList);
            String sImage = string.Format("{0}|{1}", "Image Files", strImage);

            string sAll = string.Format("{0}|{1}{2}", "All Supported Files", strVideo, strImage);

            return string.Format("{0}|{1}|{2}", sAll, sVideo, sImage);
        }

        /// <summary>
        /// 获取源字符串的组合串
        /// </summary>
        /// <param name="source">源字符串集合</param>
        /// <returns>组合字符串</returns>
        private StringBuilder CombineStr(List<string> source)
        {
            // Turns each extension into a wildcard pattern with a trailing ';', e.g. '.mp3' and
            // '.wav' become '*.mp3;*.wav;'. An empty list gives an empty builder.
            StringBuilder sbResult = new StringBuilder();
            source.ForEach(a =>
            {
                sbResult.Append("*");
                sbResult.Append(a);
                sbResult.Append(";");
            });

            return sbResult;
        }

        public List<string> GetFiles(bool isMultiselect = true)
        {
            // Uses the full filter with all three media groups.
            return GetFilesByCommDialog(GetFilter(), isMultiselect);
        }
        public List<string> GetErrorFormatFiles()
        {
            // Returns a copy and then empties the stored list, so each rejected path is reported
            // once per selection.
            List<string> files = new List<string>(errorFormatFiles);
            errorFormatFiles.Clear();
            return files;
        }
        public List<string> GetOnlyAudioFiles(bool isMultiselect = true)
        {
            // The audio-only filter has a single description and pattern pair.
            StringBuilder strAudio = CombineStr(AudioTypeList.ToList());
            String sAudio = string.Format("{0}|{1}", "Audio Files", strAudio);

            return GetFilesByCommDialog(sAudio, isMultiselect);
        }
        /// <summary>
        /// 并去掉音频
        /// </summary>
        /// <param name="isMultiselect"></param>
        /// <returns></returns>
        public List<string> GetFilesWithoutAudio(bool isMultiselect = true)
        {
            return GetFilesByCommDialog(GetFilterWithoutAudio(), isMultiselect);
        }
        /// <summary>
        /// 并去掉音频,gif格式
        /// </summary>
        /// <param name="isMultiselect"></param>
        /// <returns></returns>
        public List<string> GetFilesWithoutAudioAndGif(bool isMultiselect = true)
        {
            return GetFilesByCommDialog(GetFilterWithoutAudioAndGif(), isMultiselect);
        }

        public List<string> GetFilesWithoutAudioAndGifAndTif(bool isMultiselect = true)
        {
            GetFilterWithoutAudioAndGifAndTif();
            return GetFilesByCommDialog(GetFilterWithoutAudioAndGifAndTif(), isMultiselect);
        }

        /// <summary>
        /// 检查所选文件的格式
        /// </summary>
        /// <param name="fileList"></param>
        /// <param name="nameFilter"></param>
        /// <returns></returns>
        private List<string> CheckSelectFiles(List<string> fileList, string nameFilter)
        {
            // Each call resets the rejected list, so it only ever describes the latest selection.
            List<string> liResult = new List<string>();
            errorFormatFiles.Clear();
            if (string.IsNullOrEmpty(nameFilter))
            {
                // With no filter there is nothing to check against, so the input comes back as is,
                // null included.
                return fileList;
            }
            // Descriptions and patterns alternate, so only odd indexes hold patterns. For 'Audio
            // Files|*.mp3;*.wav;', index 1 splits into '*.mp3', '*.wav' and an empty entry; the
            // empty one is dropped and the stars trimmed, leaving '.mp3' and '.wav'.
            string[] arrFilter = nameFilter.Split('|');
            List<string> listFormats = new List<string>();
            for (int i = 1; i < arrFilter.Length; i += 2)
            {
                IEnumerable<string> liFormat = arrFilter[i].Split(';').Where(t => !string.IsNullOrEmpty(t)).Select(t => t.TrimStart('*'));
                listFormats.AddRange(liFormat);
            }
            // A filter that yields no patterns, or only the all-files pattern, accepts every path
            // unchanged.
            if (listFormats.Count == 0 || (listFormats.Count == 1 && listFormats[0] == ".*"))
            { 
                return fileList;
            }
            // A null or empty selection, as after a cancelled dialog, falls through and returns an
            // empty list rather than null.
            if (fileList != null && fileList.Count != 0)
            {
                foreach (string filePath in fileList)
                {
                    if (string.IsNullOrEmpty(filePath))
                    {
                        continue;
                    }
                    // The check uses the lowercased extension, so 'CLIP.MP4' matches '.mp4'; a
                    // path with no extension gives an empty string and is rejected.
                    string format = System.IO.Path.GetExtension(filePath).ToLower();
                    if (listFormats.Contains(format))
                    {
                        liResult.Add(filePath);
                    }
                    else
                    {
                        errorFormatFiles.Add(filePath);
                    }
                }
            }

            return liResult;
        }

        /// <summary>
        /// Com提供的打开文件对话框打开文件
        /// </summary>
        /// <param name="nameFilter"></param>
        /// <returns></returns>
        public List<string> GetFilesByCommDialog(string nameFilter, bool isMultiselect)
        {
            // Stays null if the user cancels; the filter check below then turns it into an empty
            // list whenever a filter is given.
            List<string> files = null;

            OpenFileDialog ofd = new OpenFileDialog();
            if (!string.IsNullOrEmpty(nameFilter))
            {
                ofd.Filter = nameFilter;
            }
            // With these flags the dialog itself refuses invalid names and paths to missing files.
            ofd.ValidateNames = true;
            ofd.CheckPathExists = true;
            ofd.CheckFileExists = true;
            ofd.Multiselect = isMultiselect;
            // ShowDialog returns a nullable bool, and a null result counts as cancelled.
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                files = ofd.FileNames.ToList();
            }

            files = CheckSelectFiles(files, nameFilter);


            // A nonzero extended error code is taken as a failure of the common dialog, and the
            // selection is taken from the helper process instead; its paths replace the earlier
            // result without going through the extension check.
            int errorCode = UnsafeMethodNative.CommDlgExtendedError();

            // 当C#自带的文件选择框不能正常打开时，需要重新打开自带w32的打开窗口(GetOpenFileName)
            if (errorCode != 0)
            {
                m_logger.Log(LogType.Info, string.Format("Open Process Dialog,Error Code:{0}", errorCode));

                files = GetFilesByProcessDialog(nameFilter, isMultiselect);
            }

            // StrCmpLogicalW compares runs of digits by value, so 'clip2.mp4' sorts before
            // 'clip10.mp4'.
            if (files != null && files.Count > 0)
            {
                // 按文件名排序
                files.Sort(UnsafeMethodNative.StrCmpLogicalW);
            }

            return files;
        }

        /// <summary>
        /// 打开独立的exe提供的文件选择框打开文件
        /// </summary>
        /// <param name="nameFilter"></param>
        /// <returns></returns>
        private List<string> GetFilesByProcessDialog(string nameFilter, bool isMultiselect)
        {
            // Returns null when the helper is missing or prints nothing.
            List<string> files = null;

            // 打开独立的exe的视频选择窗口
            if (File.Exists(OPEN_FILE_PATH))
            {
                Process process = new Process();
                // Arguments carry the current process name, a label, the filter and the
                // multiselect flag, each quoted so spaces in the filter stay within one argument.
                ProcessStartInfo psi = new ProcessStartInfo(OPEN_FILE_PATH);


                // 参数：processName label nameFilter isMultiselect
                psi.Arguments = string.Format("\"{0}\" \"Import Media\" \"{1}\" {2}\"\"", 
                    Process.GetCurrentProcess().ProcessName, nameFilter, isMultiselect);

                // No shell and no window, so standard output can be redirected and read here.
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;

                process.StartInfo = psi;
                process.Start();

                // The helper prints the chosen paths to stdout, one per line. The output is read
                // before waiting for exit, so a long multi-file list cannot fill the pipe.
                string sOutput = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                if (!string.IsNullOrEmpty(sOutput))
                {
                    // Splitting on the platform newline with empty entries removed drops the
                    // trailing line break, so 'a.mp4\r\nb.mp4\r\n' yields two paths.
                    files = sOutput.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            return files;
        }

        /// <summary>
        /// Com提供的保存文件对话框打开文件
        /// </summary>
        /// <param name="initialDirectory"></param>
        /// <param name="nameFilter"></param>
        /// <param name="exportName"></param>
        /// <param name="defaultExt"></param>
        /// <returns></returns>
        public string SaveFileByCommDialog(string initialDirectory, string nameFilter, string title, string exportName = null, string defaultExt = null)
        {
            // Stays empty when the user cancels or the helper is unavailable.
            string filePath = string.Empty;

            SaveFileDialog sfd = new SaveFileDialog();
            // Reset clears earlier settings; each optional value below is applied only when
            // non-empty, so the dialog defaults stay in place otherwise.
            sfd.Reset();
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                sfd.InitialDirectory = initialDirectory;
            }
            if (!string.IsNullOrEmpty(nameFilter))
            {
                sfd.Filter = nameFilter;
            }
            if (!string.IsNullOrEmpty(exportName))
            {
                sfd.FileName = exportName;
            }
            if (!string.IsNullOrEmpty(defaultExt))
            {
                sfd.DefaultExt = defaultExt;
            }
            if (!string.IsNullOrEmpty(title))
            {
                sfd.Title = title;
            }

            if (sfd.ShowDialog().GetValueOrDefault())
            {
                filePath = sfd.FileName;
            }

            // As with the open dialog, a nonzero extended error sends the same values to the
            // helper process, whose answer replaces the path.
            int errorCode = UnsafeMethodNative.CommDlgExtendedError();

            if (errorCode != 0)
            {
                m_logger.Log(LogType.Info, string.Format("Open Process Dialog,Error Code:{0}", errorCode));

                filePath = SaveFileByProcessDialog(initialDirectory, nameFilter, title, exportName, defaultExt);
            }

            return filePath;
        }

        /// <summary>
        /// 打开独立的exe的保存文件对话框打开文件
        /// </summary>
        /// <param name="initialDirectory"></param>
        /// <param name="nameFilter"></param>
        /// <param name="exportName"></param>
        /// <param name="defaultExt"></param>
        /// <returns></returns>
        private string SaveFileByProcessDialog(string initialDirectory, string nameFilter, string title, string exportName = null, string defaultExt = null)
        {
            string filePath = string.Empty;

            if (File.Exists(SAVE_FILE_PATH))
            {
                Process process = new Process();
                ProcessStartInfo psi = new ProcessStartInfo(SAVE_FILE_PATH);

                // 参数：processName filter title initialDirectory exportName defaultExt
                List<string> listArgu = new List<string>();
                // Each argument is a quoted 'key:value' token; the first four are always sent,
                // even with an empty value, while exportName and defaultExt appear only when
                // given.
                listArgu.Add("\"processName:" + Process.GetCurrentProcess().ProcessName + "\"");
                listArgu.Add("\"filter:" + nameFilter + "\"");
                listArgu.Add("\"title:" + title + "\"");
                listArgu.Add("\"initialDirectory:" + initialDirectory + "\"");
                if (!string.IsNullOrEmpty(exportName))
                {
                    listArgu.Add("\"exportName:" + exportName + "\"");
                }
                if (!string.IsNullOrEmpty(defaultExt))
                {
                    listArgu.Add("\"defaultExt:" + defaultExt + "\"");
                }
                psi.Arguments = string.Join(" ", listArgu);

                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;

                process.StartInfo = psi;
                process.Start();

                // The helper prints the chosen path, and TrimEnd strips the trailing newline;
                // reading before WaitForExit keeps a full pipe from blocking the helper.
                filePath = process.StandardOutput.ReadToEnd()?.TrimEnd();

                process.WaitForExit();
            }

            return filePath;
        }

        #region 根据所选文件判断媒体类型
        /// <summary>
        /// 读取文件地址
        /// </summary>
        /// <returns></returns>
        public List<MaterialModel> GetFilesPath()
        {
            // Entries are made only for paths that still exist; thumbnail and media details are
            // left for ReadFilesInfo.
            List<MaterialModel> MaterialList = new List<MaterialModel>();
            // A cancelled dialog gives an empty list here, so the result is empty rather than
            // null.
            List<string> filePath = GetFilesByCommDialog(this.GetFilter(), true);
            if (filePath != null)
            {
                foreach (var path in filePath)
                {
                    if (File.Exists(path))
                    {
                        MaterialList.Add(new MaterialModel()
                        {
                            EffectName = Path.GetFileName(path),
                            PreviewPath = path,
                            ThumImagePath = "",
                        });
                    }
                }
            }
            return MaterialList;
        }

        /// <summary>
        /// 获取更多文件信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public void ReadFilesInfo(List<string> paths = null)
        {
            // Emptying here drops earlier entries without disposing their ItemImage; Clear is the
            // method that disposes them.
            materialList.Clear();
            List<MaterialModel> temp = new List<MaterialModel>();
            // With no paths the user is asked through the dialog; otherwise only existing paths
            // are kept, and the display name is the text after the last backslash.
            if (paths == null)
            {
                temp = GetFilesPath();
            }
            else
            {

                foreach (var path in paths)
                {
                    if (File.Exists(path))
                    {
                        temp.Add(new MaterialModel()
                        {
                            EffectName = path.Split('\\').Last(),
                            PreviewPath = path,
                            ThumImagePath = ""
                        });
                    }
                }

            }
            // Items are classified by extension. A video or audio item whose details cannot be
            // read is skipped, while an image that throws, or a file with an unlisted extension,
            // is still added with only the fields set so far.
            foreach (var item in temp)
            {
                string extension = Path.GetExtension(item.PreviewPath);
                if (VideoTypeList.Contains(extension.ToLower()))
                {
                    // The thumbnail goes to the temp cache as the file name plus '.png', e.g.
                    // 'a.mp4' gives 'a.mp4.png'; passing this path makes GetProperties request a
                    // preview at position 0 before reading the details.
                    string bitmapPath = Path.Combine(PathUtils.TempFilesCachPath, item.EffectName + ".png");
                    PropertiesInfo metaInfo = GetProperties(item.PreviewPath, bitmapPath);
                    if (metaInfo == null) continue;

                    item.Width = metaInfo.Video.Width;
                    item.Height = metaInfo.Video.Height;
                    item.Fps = metaInfo.Video.FrameRate;
                    item.FpsLength = metaInfo.Video.Length;
                    item.Duration = metaInfo.Video.Time;
                    item._Type = MaterialType.immediate;
                    item.Category = MediaType.Videos;
                    // BarFile only records whether the file has an audio stream: 'NoEmpty' when it
                    // does, empty otherwise.
                    item.BarFile = metaInfo?.Audio != null ? "NoEmpty" : string.Empty;
                    context = item;
                    // A video is listed only when its thumbnail was actually written.
                    if (!File.Exists(bitmapPath)) continue;

                    // The bitmap is copied into memory and disposed before the file is deleted,
                    // because a Bitmap opened from a path keeps that file locked while it lives.
                    MemoryStream ms = new MemoryStream();
                    Drawbitmap bmp = new Drawbitmap(bitmapPath);
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    bmp.Dispose();
                    // The stream stays open with the image: GDI+ reads from it whenever the image is
                    // drawn or saved later.
                    item.ItemImage = Image.FromStream(ms);
                    item.ItemImage.Tag = item.ID;
                    // The temporary PNG can be removed once its pixels are held in the memory
                    // stream.
                    File.Delete(bitmapPath);
                }
                else if (ImageTypeList.Contains(extension.ToLower()))
                {
                    try
                    {
                        Image bmp = null;
                        // ICO files are read through their associated icon; the bitmap handle is
                        // copied into a managed Image and then released with DeleteObject.
                        if (string.Compare(extension, ".ico", true) == 0)
                        {
                            // 文件图标
                            IntPtr hBitmap = System.Drawing.Icon.ExtractAssociatedIcon(item.PreviewPath).ToBitmap().GetHbitmap();
                            bmp = System.Drawing.Image.FromHbitmap(hBitmap);
                            ImageSourceUtil.DeleteObject(hBitmap);
                        }
                        else
                        {
                            bmp = Image.FromFile(item.PreviewPath);
                        }

                        if (bmp != null)
                        {
                            // The image only shows that the file opens; it is released at once so
                            // that the file is not held.
                            bmp.Dispose();
                            item._Type = MaterialType.immediate;
                            item.ThumImagePath = item.PreviewPath;
                            item.Category = MediaType.Pictures;
                            // Defaults give a still image 125 frames at 25 fps, five seconds. When
                            // the service reports video data, as for a GIF, the length is five
                            // times the reported rate, and since GetProperties forces that rate to
                            // 25 it is again 125.
                            item.FpsLength = 125;
                            item.Fps = 25;
                            // No output path is passed, so no preview is requested and only the
                            // details are fetched.
                            SelneTro.Models.Model.PropertiesInfo metaInfo = GetProperties(item.PreviewPath, null);
                            if (metaInfo != null && metaInfo.Video != null)
                            {
                                item.Fps = metaInfo.Video.FrameRate;
                                item.FpsLength = (int)(5d * metaInfo.Video.FrameRate);
                            }
                            if (metaInfo.Picture != null)
                            {
                                item.Width = metaInfo.Picture.Width;
                                item.Height = metaInfo.Picture.Height;
                            }
                            item.BarFile = metaInfo?.Audio != null ? "NoEmpty" : string.Empty;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (AudioTypeList.Contains(extension.ToLower()))
                {
                    // Audio needs no thumbnail file, so the output path is null; a fixed icon path
                    // relative to the working folder serves as thumbnail.
                    SelneTro.Models.Model.PropertiesInfo metaInfo = GetProperties(item.PreviewPath, null);
                    if (metaInfo == null) continue;
                    item.FpsLength = metaInfo.Audio.Length;
                    item.Duration = metaInfo.Audio.Time;
                    item.ThumImagePath = "Images\\defult\\music-icon.png";
                    item._Type = MaterialType.noChanged;
                    item.Category = MediaType.Music;
                }
                materialList.Add(item);
            }
            context = null;
        }
        #endregion
        #region 获取文件属性信息

        //获得属性信息
        public PropertiesInfo GetProperties(string filePath, string outFile)
        {
            // Maps the extension to the type sent to the builder service: listed video is Video,
            // listed image is Picture except GIF, which is sent as Video, listed audio is Audio,
            // and anything else returns null without contacting the service.
            FileType type = FileType.Null;
            CommandModel model = null;
            string sOutput = null;
            string extension = Path.GetExtension(filePath);
            if (VideoTypeList.Contains(extension.ToLower()))
            {
                type = FileType.Video;
                if (!string.IsNullOrEmpty(outFile))
                {
                    // Generate preview thumbnail
                    SnapPicContent content = new SnapPicContent()
                    {
                        FileName = filePath,
                        OutFile = outFile,
                        Position = 0,
                        Profile = "hdv_720_25p"
                    };
                    // The preview is made at position 0 before the details are requested; its
                    // reply is not checked, so callers test for the output file themselves.
                    model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);
                    m_ipcContainer.Send(EPort.ePortLocalBuilder, model, 60000);
                }
            }
            else if (ImageTypeList.Contains(extension.ToLower()))
            {
                type = FileType.Picture;
                if (string.Compare(extension, ".gif", true) == 0)
                {
                    type = FileType.Video;
                }
            }
            else if (AudioTypeList.Contains(extension.ToLower()))
                type = FileType.Audio;

            if (type == FileType.Null) return null;

            Property get = new Property()
            {
                FileName = filePath,
                FileType = type.ToString()
            };
            // The GetInfo reply is JSON text; an empty reply means no details and yields null.
            model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);
            sOutput = m_ipcContainer.Send(EPort.ePortLocalBuilder, model, 60000);
            if (string.IsNullOrEmpty(sOutput)) return null;
            PropertiesInfo info = sOutput.FromJSON<PropertiesInfo>();
            // 将视频文件的 FrameRate 设置成25帧，解决录制，导出视频十几秒不增加进度的问题
            if (info.Video != null)
            {
                info.Video.FrameRate = 25;
            }
            return info;
        }

        //获得导出效果的属性信息
        public PropertiesInfo GetProperties(EPort in_ePort, string filePath, string outFile)
        {
            // Same flow as the other GetProperties overload, but both the preview and the info
            // request go to the port chosen by the caller.
            FileType type = FileType.Null;
            CommandModel model = null;
            string sOutput = null;
            string extension = Path.GetExtension(filePath);
            if (VideoTypeList.Contains(extension.ToLower()))
            {
                type = FileType.Video;
                if (!string.IsNullOrEmpty(outFile))
                {
                    // Generate preview thumbnail
                    SnapPicContent content = new SnapPicContent()
                    {
                        FileName = filePath,
                        OutFile = outFile,
                        Position = 0,
                        Profile = "hdv_720_25p"
                    };
                    model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);
                    m_ipcContainer.Send(in_ePort, model, 60000).ToBoolean();
                }
            }
            else if (ImageTypeList.Contains(extension.ToLower()))
            {
                type = FileType.Picture;
                if (string.Compare(extension, ".gif", true) == 0)
                {
                    type = FileType.Video;
                }
            }
            else if (AudioTypeList.Contains(extension.ToLower()))
                type = FileType.Audio;

            if (type == FileType.Null) return null;

            Property get = new Property()
            {
                FileName = filePath,
                FileType = type.ToString()
            };
            model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);
            sOutput = m_ipcContainer.Send(in_ePort, model, 60000);
            if (string.IsNullOrEmpty(sOutput)) return null;
            PropertiesInfo info = sOutput.FromJSON<PropertiesInfo>();
            // 将视频文件的 FrameRate 设置成25帧，解决录制，导出视频十几秒不增加进度的问题
            if (info.Video != null)
            {
                info.Video.FrameRate = 25;
            }
            return info;
        }


        /// <summary>
        /// 生成视频文件的属性信息
        /// </summary>
        /// <param name="filePath">视频文件路径</param>
        /// <param name="outFile">存储图片的文件路径</param>
        /// <returns>视频的属性信息</returns>
        private PropertiesInfo GetVideoProperties(string filePath, string outFile, out double frameRate)
        {
            // Requests the details first and the preview second, because the preview position and
            // the codec check both need the details. frameRate returns the rate the service
            // reported, before it is overwritten with 25.
            string sOutput = "";
            FileType type = FileType.Video;
            frameRate = 0;
            CommandModel model = null;

            Property get = new Property()
            {
                FileName = filePath,
                FileType = type.ToString()
            };
            model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);

            m_logger.Log(LogType.Info, "get video property " + sOutput);

            // Uses the AME builder port, while GetProperties uses the local builder.
            sOutput = m_ipcContainer.Send(EPort.ePortAMEBuilder, model, 60000);
            if (string.IsNullOrEmpty(sOutput)) return null;
            PropertiesInfo info = sOutput.FromJSON<PropertiesInfo>();
            if (info.Video != null)
            {
                frameRate = info.Video.FrameRate;
                // 将视频文件的 FrameRate 设置成25帧，解决录制，导出视频十几秒不增加进度的问题
                info.Video.FrameRate = 25;

                // No preview is requested for codecs named in the config 'format' list; otherwise
                // the frame at half the reported length is used, e.g. a length of 250 gives
                // position 125.
                if (!string.IsNullOrEmpty(outFile) && !noSupportFormat.Contains(info.Video.CodecName))
                {
                    // Generate preview thumbnail
                    SnapPicContent content = new SnapPicContent()
                    {
                        FileName = filePath,
                        OutFile = outFile,
                        Position = info.Video.Length / 2,
                        Profile = "hdv_720_25p"
                    };
                    model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);
                    m_ipcContainer.Send(EPort.ePortAMEBuilder, model, 60000);
                }
            }

            return info;
        }

        /// <summary>
        /// Same as the private overload except that the reported frame rate is not returned.
        /// </summary>
        public PropertiesInfo GetVideoProperties(string filePath, string outFile, int position = 0)
        {
            string sOutput = "";
            FileType type = FileType.Video;
            CommandModel model = null;

            Property get = new Property()
            {
                FileName = filePath,
                FileType = type.ToString()
            };
            model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);

            m_logger.Log(LogType.Info, "get video property " + sOutput);

            sOutput = m_ipcContainer.Send(EPort.ePortAMEBuilder, model, 60000);
            if (string.IsNullOrEmpty(sOutput)) return null;
            PropertiesInfo info = sOutput.FromJSON<PropertiesInfo>();
            if (info.Video != null)
            {
                // 将视频文件的 FrameRate 设置成25帧，解决录制，导出视频十几秒不增加进度的问题
                info.Video.FrameRate = 25;

                if (!string.IsNullOrEmpty(outFile) && !noSupportFormat.Contains(info.Video.CodecName))
                {
                    // Generate preview thumbnail
                    SnapPicContent content = new SnapPicContent()
                    {
                        FileName = filePath,
                        OutFile = outFile,
                        Position = info.Video.Length / 2,
                        Profile = "hdv_720_25p"
                    };
                    model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);
                    m_ipcContainer.Send(EPort.ePortAMEBuilder, model, 60000);
                }
            }

            return info;
        }

        //获得音频文件的原始数据
        public bool GetAudioImageData(string audioFile, string audioDataFile)
        {
            // Returns early when the data file already exists, so repeated calls reuse earlier
            // output.
            if (File.Exists(audioDataFile))
            {
                return true;
            }

            // The file check is repeated inside the lock because another thread may have made the
            // file while this one waited; the lock also keeps starts and stops of the audio
            // service from overlapping.
            lock (lockObj)
            {
                if (File.Exists(audioDataFile))
                {
                    return true;
                }
                // The audio builder is started for this one request and stopped in the finally
                // block whatever the outcome.
                if (!m_ipcContainer.Start(EPort.ePortAudioBuilder))
                {
                    m_logger.Log(LogType.Warn, "Open Audio Server error.");
                    return false;
                }

                Property get = new Property()
                {
                    FileName = audioFile,
                    OutFile = audioDataFile
                };
                CommandModel model = m_ipcContainer.BuildCommand(MovieCommand.GetAudioData, get, true);

                try
                {
                    bool ret = m_ipcContainer.Send(EPort.ePortAudioBuilder, model, 60000).ToBoolean();
                    // 无文件生成，重新获取
                    if (!File.Exists(audioDataFile))
                    {
                        m_logger.Log(LogType.Error, "audio data file is not existed,get audio data more");

                        ret = m_ipcContainer.Send(EPort.ePortAudioBuilder, model, 60000).ToBoolean();
                    }
                    return ret;
                }
                catch (Exception ex)
                {
                    // An exception is logged and the method falls through to return false, after
                    // the service has been stopped.
                    m_logger.Log(LogType.Exception, "get audio data err", ex);
                }
                finally
                {
                    m_ipcContainer.Stop(EPort.ePortAudioBuilder);
                }
            }

            return false;
        }

        /// <summary>
        /// 生成图片文件的属性信息
        /// </summary>
        /// <param name="filePath">图片文件路径</param>
        /// <returns>图片的属性信息</returns>
        public PropertiesInfo GetImageProperties(string filePath)
        {
            CommandModel model = null;
            string sOutput = "";
            FileType type = FileType.Picture;
            // GIF files are described to the service as Video, as in GetProperties.
            if (string.Compare(Path.GetExtension(filePath), ".gif", true) == 0)
            {
                type = FileType.Video;
            }

            PropertiesInfo info = null;
            bool isNormal = true;
            // Size is read locally through GDI+ first; the builder service is asked only when the
            // file cannot be opened as a bitmap, so a readable image is never sent to the service.
            try
            {
                // The using block releases the file as soon as the size is read.
                using (Drawbitmap bitMap = new Drawbitmap(filePath))
                {
                    info = new PropertiesInfo();
                    info.Picture = new PictureProperty();
                    info.Picture.Width = bitMap.Width;
                    info.Picture.Height = bitMap.Height;
                }
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Warn, "create " + filePath + " bitmap fail", ex);
                isNormal = false;
            }

            if (!isNormal)
            {
                Property get = new Property()
                {
                    FileName = filePath,
                    FileType = type.ToString()
                };
                model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);

                m_logger.Log(LogType.Info, "get picture property " + sOutput);

                // Here the reply decides: empty output returns null, and a reported picture with
                // zero width or height returns null; a reply without picture data is returned as
                // parsed.
                sOutput = m_ipcContainer.Send(EPort.ePortLocalBuilder, model, 60000);
                if (string.IsNullOrEmpty(sOutput)) return null;
                info = sOutput.FromJSON<PropertiesInfo>();
                if (info?.Video != null)
                {
                    // 将视频文件的 FrameRate 设置成25帧，解决录制，导出视频十几秒不增加进度的问题
                    info.Video.FrameRate = 25;
                }

                // 如果图片太大导致出现无图片分辨率的情况
                if (info?.Picture != null)
                {
                    if (info.Picture.Width == 0 || info.Picture.Height == 0)
                    {
                        return null;
                    }
                }
            }
            return info;
        }

        //获得音频信息
        public PropertiesInfo GetAudioProperties(string filePath)
        {
            CommandModel model = null;
            string sOutput = "";
            FileType type = FileType.Audio;
            Property get = new Property()
            {
                FileName = filePath,
                FileType = type.ToString()
            };
            model = m_ipcContainer.BuildCommand(MovieCommand.GetInfo, get);

            m_logger.Log(LogType.Info, "get music property " + sOutput);
            sOutput = m_ipcContainer.Send(EPort.ePortLocalBuilder, model, 60000);
            if (string.IsNullOrEmpty(sOutput)) return null;
            return sOutput.FromJSON<PropertiesInfo>();
        }
        #endregion

        /// <summary>
        /// 获取当前时间内的视频的一帧画面
        /// </summary>
        /// <param name="filePath">视频文件路径</param>
        /// <param name="outFile">图片文件生成的路径</param>
        /// <param name="currentPos">当前时间</param>
        public void GetCurrentPicture(string filePath, string outFile, int currentPos)
        {
            // Passing zero for both sizes leaves the size unset on the request.
            GetCurrentPicture(filePath, outFile, currentPos, 0, 0);
        }

        /// <summary>
        /// 获取当前时间内的视频的一帧画面
        /// </summary>
        /// <param name="fileImport"></param>
        /// <param name="outFile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public void GetCurrentPicture(string filePath, string outFile, int currentPos, int width, int height)
        {
            CommandModel model = null;

            SnapPicContent content = new SnapPicContent()
            {
                FileName = filePath,
                OutFile = outFile,
                Position = currentPos,
                Profile = "hdv_720_25p"
            };
            // Size is applied only when both values are nonzero and is sent as text: 320 and 180
            // become '320' and '180', while 320 with 0 sets neither.
            if (width != 0 && height != 0)
            {
                content.Width = string.Format("{0}", width);
                content.Height = string.Format("{0}", height);
            }

            model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);

            // The reply is not inspected; callers check whether the output file was written.
            m_ipcContainer.Send(EPort.ePortLocalBuilder, model, 60000);
        }

        /// <summary>
        /// 获取当前时间内的视频的一帧画面
        /// </summary>
        /// <param name="fileImport"></param>
        /// <param name="outFile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public void GetCurrentPicture(EPort in_ePort, string filePath, string outFile, int currentPos)
        {
            // Same preview request sent to the port chosen by the caller, with no size set.
            SnapPicContent content = new SnapPicContent()
            {
                FileName = filePath,
                OutFile = outFile,
                Position = currentPos,
                Profile = "hdv_720_25p"
            };

            CommandModel model = m_ipcContainer.BuildCommand(MovieCommand.CreatePreview, content, true);

            m_ipcContainer.Send(in_ePort, model, 60000);
        }
        #endregion


        #region #### OPERATIONS ####

        public MaterialModel GetModelByFileImport(string filePath, IThumb ThumbService, int position = 0)
        {
            // PreviewPath starts as the source but may be replaced by a converted or generated
            // file below, while SourceFileAddress and the file size keep referring to the
            // original.
            MaterialModel materialModel = new MaterialModel()
            {
                SourceFileAddress = filePath,
                DisplayName = Path.GetFileNameWithoutExtension(filePath),
                PreviewPath = filePath,
                ThumImagePath = ""
            };
            // The ID is the MD5 of the source path, so importing the same path twice gives the
            // same ID.
            materialModel.ID = MD5Utl.GetMD5String(materialModel.SourceFileAddress);
            string extension = Path.GetExtension(materialModel.PreviewPath);
            // GIF and AAC files are converted first, and the extension variable is switched to the
            // target type so the branches below handle the converted file.
            switch (extension.ToLower())
            {
                case ".gif":
                    string videoCacheDir = PathUtils.VideoConvertCachePath;
                    if (!Directory.Exists(videoCacheDir))
                        Directory.CreateDirectory(videoCacheDir);

                    // 动态图片可以生成mov的动态效果
                    if (SelneTro.Common.Utls.ImageSourceUtil.GetFramesOfGif(materialModel.PreviewPath) > 1)
                    {
                        // 动态的gif
                        string targetResult = Path.Combine(videoCacheDir, string.Format("{0}.mov", Guid.NewGuid()));
                        // More than one frame counts as animation and is converted to a 25 fps MOV
                        // named by a new GUID in the video conversion cache.
                        string cmdString = "-i \"" + materialModel.PreviewPath + "\" -r 25 \"" + targetResult + "\"";
                        _ffmpeg.RunCommand(cmdString, Output);
                        materialModel.PreviewPath = targetResult;
                        // '.webm' is in the video list, so this routes the converted file to the
                        // video branch below.
                        extension = ".webm";
                        materialModel.Category = "Videos";
                    }
                    else
                    {
                        // 静态的gif
                        string targetResult = Path.Combine(videoCacheDir, string.Format("{0}.jpg", Guid.NewGuid()));
                        // A single-frame GIF is saved as a JPG and then handled by the image
                        // branch.
                        SelneTro.Common.Utls.ImageSourceUtil.ConvertGifToJpg(materialModel.PreviewPath, targetResult);
                        materialModel.PreviewPath = targetResult;
                        extension = ".jpg";
                        materialModel.Category = MediaType.Pictures;
                    }
                    break;
                case ".aac":
                    string musicCacheDir = PathUtils.MusicConvertCachePath;
                    if (!Directory.Exists(musicCacheDir))
                        Directory.CreateDirectory(musicCacheDir);
                    string targetFile = Path.Combine(musicCacheDir, string.Format("{0}.mp3", Guid.NewGuid()));
                    // AAC is re-encoded to an MP3 with a GUID name in the music conversion cache;
                    // the console output goes to the empty Output handler.
                    string strCmd = "-i \"" + materialModel.PreviewPath + "\" -b 1500 -ar 8000 -ac 2 -ab 32 -f mp3 \"" + targetFile + "\"";
                    _ffmpeg.RunCommand(strCmd, Output);
                    materialModel.PreviewPath = targetFile;
                    extension = ".mp3";
                    materialModel.Category = MediaType.Music;
                    break;
            }
            // An extension in none of the three lists skips all branches and returns a model with
            // only the basic and file fields set.
            if (VideoTypeList.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                // Thumbnails get a GUID name in the thumbnail cache so separate imports do not
                // overwrite each other's files.
                string outFile = Path.Combine(PathUtils.ThumbCachePath, string.Format("{0}.png", Guid.NewGuid()));
                double frameRate = 0;
                PropertiesInfo properties = GetVideoProperties(materialModel.PreviewPath, outFile, out frameRate);
                // Import fails with null when the details are missing or the preview was not
                // written, which includes videos whose codec is listed in the config 'format'
                // setting.
                if (properties == null || !File.Exists(outFile)) return null;
                materialModel.Width = properties.Video.Width;
                materialModel.Height = properties.Video.Height;
                // FrameRate keeps the rate the service reported, while Fps holds the forced value
                // of 25.
                materialModel.FrameRate = frameRate;
                materialModel.Fps = properties.Video.FrameRate;
                materialModel.FpsLength = properties.Video.Length;
                materialModel.Duration = properties.Video.Time;
                materialModel._Type = MaterialType.immediate;
                materialModel.Category = MediaType.Videos;
                materialModel.ThumImagePath = outFile;
                materialModel.Category = "Videos";
                materialModel.BarFile = properties?.Audio != null ? "NoEmpty" : string.Empty;
            }
            else if (ImageTypeList.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                string thumbImagePath = null;
                // For ICO files the preview becomes a generated PNG, and the details below are
                // then read from that new path.
                var picturePath = this.GetPicturePreviewPath(materialModel.PreviewPath, ThumbService, out thumbImagePath);
                materialModel.PreviewPath = picturePath;
                materialModel._Type = MaterialType.immediate;
                materialModel.ThumImagePath = thumbImagePath;
                materialModel.Category = MediaType.Pictures;
                materialModel.FpsLength = 125;
                materialModel.Fps = 25;

                PropertiesInfo properties = GetImageProperties(materialModel.PreviewPath);

                // An image whose details cannot be read fails the whole import.
                if (properties == null) return null;

                if (properties.Picture != null)
                {
                    materialModel.Width = properties.Picture.Width;
                    materialModel.Height = properties.Picture.Height;
                }
                materialModel.Category = "Pictures";
            }
            else if (AudioTypeList.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                PropertiesInfo properties = GetAudioProperties(materialModel.PreviewPath);
                if (properties == null) return null;
                materialModel.FpsLength = properties.Audio.Length;
                materialModel.Duration = properties.Audio.Time;
                materialModel.BarFile = properties.Audio != null ? "NoEmpty" : string.Empty;
                // Here the music icon path is anchored at the application folder, while
                // ReadFilesInfo uses a relative one.
                materialModel.ThumImagePath = Path.Combine(PathUtils.AppPath, "images/defult/music-icon.png");
                materialModel._Type = MaterialType.noChanged;
                materialModel.Category = MediaType.Music;
                materialModel.Category = "Music";
            }

            // File size and name come from the original path, while FileFormat follows the
            // preview, so an animated GIF reports '.mov'.
            FileInfo info = new FileInfo(filePath);
            // Size is in kilobytes rounded up: 1500 bytes is about 1.46 KB and becomes 2.
            materialModel.FileSize = Math.Ceiling((info.Length * 1.0 / 1024));
            materialModel.FileFormat = Path.GetExtension(materialModel.PreviewPath);
            materialModel.FileName = info.Name;
            return materialModel;
        }


        /// <summary>
        /// Tries the associated icon first and then a plain image load; failures are swallowed, and
        /// null comes back when both fail or the loaded image is not a Bitmap.
        /// </summary>
        private Drawbitmap LoadIconFromFile(string icoFile)
        {
            System.Drawing.Bitmap bitmap = null;
            try
            {
                bitmap = System.Drawing.Icon.ExtractAssociatedIcon(icoFile).ToBitmap();
            }
            catch
            { }
            if (bitmap == null)
            {
                try
                {
                    bitmap = System.Drawing.Image.FromFile(icoFile) as System.Drawing.Bitmap;
                }
                catch
                { }
            }
            return bitmap;
        }

        /// <summary>
        /// Returns the path of a new PNG thumbnail in the cache, or null after logging when the
        /// icon cannot be loaded.
        /// </summary>
        private string IconToThumbnailImage(string icoFile)
        {
            Drawbitmap bitmap = LoadIconFromFile(icoFile);

            if (bitmap == null)
            {
                m_logger.Log(LogType.Warn, "GetPicturePreviewPath Fail:" + icoFile);
                return null;
            }

            // Runs under the shared static lock, the same one that serializes audio data
            // generation.
            lock (lockObj)
            {
                // The icon is scaled to a 160x90 PNG in the thumbnail cache. The GDI handle from
                // GetHbitmap is freed once the copy is made.
                IntPtr hBitmap = bitmap.GetHbitmap();
                using (Image img1 = System.Drawing.Image.FromHbitmap(hBitmap).GetThumbnailImage(
                    160, 90, null, new IntPtr()))
                {
                    ImageSourceUtil.DeleteObject(hBitmap);
                    string thumbPath = Path.Combine(PathUtils.ThumbCachePath, string.Format("{0}.png", Guid.NewGuid()));
                    img1.Save(thumbPath);
                    return thumbPath;
                }
            }
        }

        /// <summary>
        /// Returns the path to use as preview and gives the thumbnail path through the out
        /// parameter.
        /// </summary>
        public string GetPicturePreviewPath(string filePath, IThumb ThumbService, out string thumbImagePath)
        {
            var fileExtension = Path.GetExtension(filePath);
            // 本地库中默认图片
            var finalFilePath = filePath;
            string thumbFile = null;

            // ICO: the generated PNG becomes both preview and thumbnail, and if generation fails
            // the original path is kept for both. Other images keep the original preview and use
            // the thumb service's BMP output as thumbnail when it returns a path.
            if (fileExtension.ToLower() == ".ico")
            {
                string icoThumbPath = IconToThumbnailImage(filePath);
                if (!string.IsNullOrEmpty(icoThumbPath))
                {
                    finalFilePath = icoThumbPath;
                }
            }
            else
            {
                // 不是ico图标文件
                string thumbPath = ThumbService.GetThumb(filePath, ImageFormat.Bmp);
                if (!string.IsNullOrEmpty(thumbPath))
                {
                    thumbFile = thumbPath;
                }
            }

            // 无论前面是否执行，给thubImagePath赋值
            thumbImagePath = thumbFile ?? finalFilePath;

            // E.g. for 'a.png' with a thumb at 't.bmp' the preview is 'a.png' and the thumbnail
            // 't.bmp'; with no thumb both are 'a.png'.
            return finalFilePath;
        }

        /// <summary>
        /// Handler passed to FFmpeg runs; it ignores every line of output.
        /// </summary>
        private void Output(object sendProcess, DataReceivedEventArgs output)
        { }

        public void Clear()
        {
            // An empty list returns at once; otherwise each item's image is disposed before the
            // list is emptied.
            if (materialList == null || materialList.Count == 0) return;
            materialList.ForEach(a =>
            {
                if (a.ItemImage != null)
                {
                    a.ItemImage.Dispose();
                }
            });
            materialList.Clear();
        }
        #endregion
        /// <summary>
        /// 转换为 UTF8 的文本串
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string ToUTF8(string content)
        {
            // Encodes the text with the system default code page and decodes those bytes as UTF-8;
            // text made only of ASCII characters comes back unchanged.
            return System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Default.GetBytes(content));
        }

        public FileOprationImpl()
        {
            // Replaces the static codec list from the 'format' appSetting of the executable's
            // config, split on ';', so 'codecA;codecB' gives two names and a trailing ';' also
            // adds an empty one. Without the key the list stays empty and every video gets a
            // preview.
            noSupportFormat = new List<string>();
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (cfa.AppSettings.Settings.AllKeys.Contains("format"))
            {
                string formats = cfa.AppSettings.Settings["format"].Value;
                if (!string.IsNullOrEmpty(formats))
                {
                    string[] arrFormat = formats.Split(';');
                    noSupportFormat.AddRange(arrFormat);
                }
            }
        }
    }
}
