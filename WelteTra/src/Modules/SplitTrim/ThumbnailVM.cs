/*
 * Holds the thumbnail strip for one clip on a timeline. It keeps the clip's frame count and
 * per-frame pixel length, derives Width from them, and fills an observable collection of open
 * image file streams for the view to show. LoadData cancels a running job and starts a new Task
 * that works out the visible part of the strip from the scroll offset, gets one frame per 60-pixel
 * slot from a cache or a snapshot command, and swaps streams into the collection. LoadSingleData,
 * LoadPicData and GetThumb2 fill the same collection in other ways. View must be set before
 * loading, because every change to the collection is made through its Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;

namespace WelteTra.Modules.SplitTrim
{
    public partial class ThumbnailVM : INotifyPropertyChanged, IDisposable
    {
        #region property
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// A 32-digit hex GUID with no hyphens, created in the constructor and never changed
        /// afterwards.
        /// </summary>
        public string Key { get; private set; }
        public AddClipContent ClipContent { get; set; }
        public string InputFile { get; set; }
        public int FrameNo { get; set; }
        public int TrackIn { get; set; }
        public int TrackOut { get; set; }
        public double InPosition { get; set; }
        public double OutPosition { get; set; }
        /// <summary>
        /// _lock guards the "add the first image only if the list is empty" step in LoadSingleData
        /// and GetThumb2. m_lockobj serializes the bodies of tasks from CreateTask, so a new task
        /// waits until the previous one leaves its loop.
        /// </summary>
        private object _lock = new object();
        private object m_lockobj = new object();
        private double _oneFrameLen;
        private double _width;
        private double _blackLength;
        private string _title;
        private string m_watchDir;
        /// <summary>
        /// Pixel width of one thumbnail slot. It is the divisor for the slot count and for the
        /// frame step in CreateTask.
        /// </summary>
        public readonly int ImageWidth = 60;
        public Task WorkTask = null;
        private string _tokenImg = null;
        /// <summary>
        /// Returns an empty string while ClipContent is null. Otherwise it returns the path set by
        /// LoadSingleData or GetThumb2, which stays null until one of them adds an image.
        /// </summary>
        public string TokenImg{
            get
            {
                if (ClipContent == null)
                    return string.Empty;
                return _tokenImg;
            }
        }
        /// <summary>
        /// LoadData replaces this on each reload. A task keeps the source it was created with, so
        /// cancelling the old source stops only the old task.
        /// </summary>
        public CancellationTokenSource Cts = new CancellationTokenSource();
        /// <summary>
        /// Holds open read streams. Each removal or replacement in this class disposes the stream
        /// first, and each change to the list goes through View.Dispatcher.
        /// </summary>
        public ObservableCollection<Stream> ImgFiles { get; set; }
        public UIElement View { get; set; }
        /// <summary>
        /// Scroll offset of the visible window, in the same pixel units as InPosition, OutPosition
        /// and VisibleWidth.
        /// </summary>
        public double Hoffset { get; set; }
        public double Width
        {
            get { return _width; }
            set
            {
                if (value == _width)
                    return;
                _width = value;
                this.OnPropertyChanged("Width");
            }
        }
        /// <summary>
        /// Width is recomputed as value * FrameNo before the field is stored, so FrameNo must
        /// already be set. For example, 250 frames at 2.4 px gives Width 600. This setter raises no
        /// notification of its own; only Width notifies.
        /// </summary>
        public double OneFrameLen
        {
            get { return _oneFrameLen; }
            set
            {
                //由于长度变化只是因为可视化界面范围内有/无黑底
                this.Width = value * FrameNo;
                if (_oneFrameLen != value)
                    _oneFrameLen = value;
            }
        }
        public double BlackLength
        {
            get
            {
                return _blackLength;
            }
            set
            {
                if (value == _blackLength)
                    return;
                _blackLength = value;
                this.OnPropertyChanged("BlackLength");
            }
        }
        public double VisibleWidth { get; set; }
        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title)
                    return;
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }
        #endregion

        /// <summary>
        /// Sets a placeholder Width of 100, which the public constructor replaces through
        /// OneFrameLen.
        /// </summary>
        protected ThumbnailVM()
        {
            this.Width = 100;
            this.ImgFiles = new ObservableCollection<Stream>();
            this.Key = Guid.NewGuid().ToString("n");
        }
        public ThumbnailVM(int frameNo, double oneFrameLen)
            : this()
        {
            // Replaces the source created by the field initializer.
            Cts = new CancellationTokenSource();
            this.FrameNo = frameNo;
            this.OneFrameLen = oneFrameLen;
        }
        private bool m_isLoadSinglePic = false;
        /// <summary>
        /// Runs on the thread pool and posts the OneFrameLen update to the UI thread without
        /// waiting. The flag limits snapshot attempts to one per instance, even if that attempt
        /// produced no image. ClipContent.In must parse as an int frame number. Each call uses a
        /// new GUID file name, so cache files are never reused here.
        /// </summary>
        public void LoadSingleData(double oneFrameLen)
        {
            Task.Run(() =>
            {
                View.Dispatcher.InvokeAsync(() =>
                {
                    this.OneFrameLen = oneFrameLen;
                });
                if (!m_isLoadSinglePic)
                {
                    m_isLoadSinglePic = true;
                    if (ImgFiles.Count == 0)
                    {
                        int no = int.Parse(ClipContent.In);
                        string fileName = string.Format("{0}_{1}", Guid.NewGuid().ToString(), no);
                        string cachePath = System.IO.Path.Combine(PathUtils.CachePath, "SplitThumbCache");
                        if (!Directory.Exists(cachePath))
                        {
                            Directory.CreateDirectory(cachePath);
                        }
                        string imgPath = System.IO.Path.Combine(cachePath, fileName + ".png");
                        var result = false;
                        if (!string.IsNullOrEmpty(imgPath))
                        {
                            var content = new SnapPicContent()
                            {
                                FileName = ClipContent.RawModel.PreviewPath,
                                OutFile = imgPath,
                                Position = no,
                            };
                            var cmd = CommandBuilder.BuildCommand(MovieCommand.Snap, content);
                            result = SelneTroClient.DefaultContext.PlayControl(cmd);
                            // Checks Count again under the lock, so a stream is opened only if no
                            // other loader has filled the list. Dispatcher.Invoke blocks while the
                            // lock is held, so the add has finished before the next thread checks.
                            lock (_lock)
                            {
                                if (ImgFiles.Count == 0)
                                {
                                    var fs = File.OpenRead(imgPath);
                                    View.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ImgFiles.Add(fs);
                                        // Path.Combine returns imgPath unchanged when imgPath is
                                        // rooted.
                                        this._tokenImg = System.IO.Path.Combine(PathUtils.AppPath, imgPath);
                                    }));
                                }
                            }
                        }

                    }
                }
            });
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="positionNo"></param>
        public void LoadPicData(int width, int height, List<int> positionNo)
        {
            // The width and height parameters are not used; the service is always asked for 120x90
            // images at the given positions.
            Task.Run(() =>
            {
                if (ClipContent == null)
                    return;
                View.Dispatcher.Invoke(() =>
                {
                    // RemoveAt(i) followed by i-- keeps taking index 0, so every stream is
                    // disposed and removed before the new set arrives.
                    for (int i = 0; i < ImgFiles.Count; i++)
                    {
                        ImgFiles[i].Dispose();
                        ImgFiles.RemoveAt(i);
                        i--;
                    }
                });
                GC.Collect();
                var ss = new CutPictureService(SelneTroClient.DefaultContext);
                var imgs = ss.GetPics(
                    ClipContent.ID,
                    ClipContent.Resource,
                    positionNo, 120, 90);
                // If the service returns nothing, the list stays empty after the clear above.
                if (imgs == null || imgs.Count == 0)
                    return;

                // Images are added in key order, whatever order the service returned them in.
                var orderData = imgs.OrderBy(t => t.Key).Select(n => n.Value).ToList();
                View.Dispatcher.Invoke(() =>
                {
                    orderData.ForEach(n => ImgFiles.Add(File.OpenRead(n)));
                });
            });
        }

        /// <summary>
        /// OneFrameLen, and so Width, is set on the calling thread before any task starts.
        /// Cancellation is requested only while the previous task is in the Running state. The new
        /// task can still block on m_lockobj until the old loop sees its token.
        /// </summary>
        public void LoadData(double oneFrameLength)
        {
            OneFrameLen = oneFrameLength;
            if (WorkTask == null)
            {
                WorkTask = CreateTask(Cts);
                this.WorkTask.Start();
            }
            //申请的值已经加载过
            else
            {
                if (this.WorkTask.Status == TaskStatus.Running)
                {
                    Cts.Cancel(true);
                }
                Cts = new CancellationTokenSource();
                this.WorkTask = CreateTask(Cts);
                // CreateTask returns null when building the Task throws, hence the
                // null-conditional Start.
                this.WorkTask?.Start();
            }
        }

        private Task CreateTask(CancellationTokenSource cts)
        {
            Task task;
            try
            {
                task = new Task(() =>
                {
                    GC.Collect();
                    if (cts.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (this.View == null)
                        return;

                    // Everything below runs under m_lockobj, so overlapping reloads compute and
                    // fill the strip one after another.
                    lock (m_lockobj)
                    {
                        //首先计算左侧剩余空间变化所产生的黑底宽度
                        BlackLength = Hoffset <= InPosition
                            ? 0
                            : (Hoffset - InPosition - ImageWidth * 5);
                        // BlackLength is the skipped width left of the window, keeping 5 slots
                        // (300 px) of margin. Example: Hoffset 1000 and InPosition 200 give 1000 -
                        // 200 - 300 = 500. Values below zero are clamped here.
                        if (BlackLength < 0)
                            BlackLength = 0;
                        //计算此次处理的总宽度
                        var visibleWidth = 0.0;
                        // If the clip ends inside the window the whole Width counts; otherwise the
                        // part past the right edge is cut off. Example: Width 1200, OutPosition
                        // 1500, Hoffset 200 and VisibleWidth 800 give 1200 - (1500 - 1000) = 700.
                        if (OutPosition <= Hoffset + VisibleWidth)
                        {
                            visibleWidth = Width;
                        }
                        else
                        {
                            visibleWidth = Width - (OutPosition - (Hoffset + VisibleWidth)); //有效显示区域的总宽度
                        }
                        var preProccessWidth = visibleWidth - BlackLength; //这个宽度会变化时是根据60的长度来判断
                        // count is the ceiling of the width over 60. Example: 700 - 500 = 200, and
                        // 200 / 60 = 3.33, which rounds up to 4 slots. An exact multiple keeps the
                        // whole quotient.
                        var count = preProccessWidth / ImageWidth; //输出图片的张数
                        if (preProccessWidth % ImageWidth != 0)
                            count = (int)count + 1;
                        //从哪一秒开始出图       onceFrame对应60像素，根据缩放 算出的1帧长度
                        var pos = Math.Ceiling(BlackLength / OneFrameLen);
                        // Adds the clip's In frame to the frames skipped under the black region.
                        // Example: ceil(500 / 2.4) = 209, plus In "100", gives frame 309.
                        pos = pos + int.Parse(ClipContent.In);//用于计算相对视频的帧数

                        // Frames covered by one 60 px slot, rounded up. At 2.4 px per frame that
                        // is 25; at 7 px it is ceil(8.57) = 9.
                        var dif = Math.Ceiling(ImageWidth / OneFrameLen);
                        View.Dispatcher.Invoke(new Action(() =>
                        {
                            // Drops streams past the new slot count, so a narrower window loses
                            // its trailing images. The index stays at count while items are
                            // removed.
                            for (int i = (int)count; i < ImgFiles.Count; i++)
                            {
                                ImgFiles[i].Dispose();
                                ImgFiles.RemoveAt(i);
                                i--;
                            }
                        }));
                        GC.Collect();
                        for (int i = 0; i < count; i++)
                        {
                            // Checked before each slot. On cancellation the streams are disposed
                            // on this worker thread, the list is cleared on the UI thread, and the
                            // task ends.
                            if (cts.Token.IsCancellationRequested)
                            {
                                for (int j = 0; j < ImgFiles.Count; j++)
                                {
                                    ImgFiles[j].Dispose();
                                }
                                View.Dispatcher.Invoke(new Action(() =>
                                {
                                    ImgFiles.Clear();
                                    GC.Collect();
                                }));
                                return;
                            }
                            // The cache key is the raw model ID plus the frame index, so
                            // SplitThumbCacheManager can share entries between strips of the same
                            // source.
                            var fileName = string.Format("{0}_{1}", ClipContent.RawModel.ID, (int)pos);
                            var imgPath = SplitThumbCacheManager.GetCache(fileName);
                            // On a miss, a .bmp is snapped from InputFile and registered before
                            // anyone checks that the file was written.
                            if (string.IsNullOrEmpty(imgPath))
                            {
                                imgPath = string.Format(@"{0}\{1}.bmp", SplitThumbCacheManager.CacheFolder, fileName);
                                GetThumbByIndex((int)pos, InputFile, imgPath);
                                SplitThumbCacheManager.Add(fileName, imgPath);
                            }
                            // A missing file removes its cache entry and ends the whole task, so
                            // the slots after this one keep their old streams or stay empty.
                            if (!File.Exists(imgPath))
                            {
                                SplitThumbCacheManager.Remove(fileName);
                                return;
                            }
                            View.Dispatcher.Invoke(new Action(() =>
                            {

                                var myFileStream = File.OpenRead(imgPath);
                                // The new stream is opened on the UI thread. It replaces slot i,
                                // disposing the old stream, or it is appended when the list is
                                // shorter.
                                if (ImgFiles.Count > i)
                                {
                                    Stream f = ImgFiles[i];
                                    f.Dispose();
                                    ImgFiles[i] = myFileStream;
                                }
                                else
                                {
                                    ImgFiles.Add(myFileStream);
                                }
                            }));
                            pos = pos + dif;
                            
                        }
                        GC.Collect();
                    }
                }, cts.Token);
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while building the Task reach this handler; errors inside
                // the running body do not.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
                return null;
            }
            return task;
        }
        private string ToStringHHMMSSMS(TimeSpan obj)
        {
            // Formats as hh:mm:ss.mmm from the Hours component, so whole days are dropped from the
            // output.
            return String.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", obj.Hours, obj.Minutes, obj.Seconds, obj.Milliseconds);
        }

        #region aux
        /// <summary>
        /// Sends a Snap command for one frame. It returns the PlayControl result, or false when
        /// outFile is empty. CreateTask ignores the returned value and checks for the file instead.
        /// </summary>
        private bool GetThumbByIndex(int index, string inputFile, string outFile)
        {
            var r = false;
            if (!string.IsNullOrEmpty(outFile))
            {
                var content = new SnapPicContent()
                {
                    FileName = inputFile,
                    OutFile = outFile,
                    Position = index,
                };
                var cmd = CommandBuilder.BuildCommand(MovieCommand.Snap, content);
                r = SelneTroClient.DefaultContext.PlayControl(cmd);
            }
            return r;

        }
        /// <summary>
        /// Captures the frame with FfmpegUtl at the size string "60*30". When the completion
        /// callback finds the output file, it adds the image and sets the token path under the same
        /// empty-list rule as LoadSingleData. If the file is missing, it logs a warning instead.
        /// </summary>
        private void GetThumb2(int index, string inputFile, string outFile)
        {
            var f = new FfmpegUtl();
            f.CompletedEvent += new Action<string>((s) =>
            {
                if (!File.Exists(outFile))
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.WARN, "Screenshot file does not exist,FrameNo:" + index);
                    return;
                }

                lock (_lock)
                {
                    if (ImgFiles.Count == 0)
                    {
                        var fs = File.OpenRead(outFile);
                        View.Dispatcher.Invoke(new Action(() =>
                        {
                            ImgFiles.Add(fs);
                            this._tokenImg = System.IO.Path.Combine(PathUtils.AppPath, outFile);
                        }));
                    }
                }
            });
            f.GetImgsFromVideo(inputFile, outFile, index, "60*30");
        }
        #endregion
        /// <summary>
        /// Nothing happens unless both ImgFiles and View are set. Streams are disposed on the
        /// calling thread, and the list is cleared on the UI thread.
        /// </summary>
        public void Dispose()
        {
            if (ImgFiles != null && View!=null)
            {
                //释放io流
                for (int i = 0; i < ImgFiles.Count; i++)
                {
                    ImgFiles[i].Dispose();
                }
                View.Dispatcher.Invoke(new Action(() =>
                {
                    ImgFiles.Clear();
                }));
            }
            GC.Collect();
        }
    }
}
