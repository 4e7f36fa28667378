/*
 * Models one clip, or one empty clip slot, on the media strip, together with the per-clip view
 * model it uses as its DataContext. CreateMediaItem fills an item from its AddClipContent, and
 * RefreshStartEndTick turns the content's In and Out text into ticks counted from the material's
 * own In, which sets Maximum, Duration and Width. Empty slots get their length from Maximum
 * through OnMaximumChanged and ignore scale changes. After a clip changes, TrimReleation fits the
 * text and animation items whose ParentID is this item's ID into the clip's span, and returns the
 * executed ItemStateCommands for undo. RenderContent decodes the thumbnail once per path and tiles
 * it across the clip.
 */
using GalaSoft.MvvmLight;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity.Speed;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelneTro.StoryTimeline.TimeLine.Media
{
    /// <summary>
    /// View model of a clip on the media strip.
    /// </summary>
    public class MediaItemViewModule : ObservableObject
    {
        private string speedValue = string.Empty;
        /// <summary>
        /// Starts at 1, so a fresh clip counts as normal speed until UpdateVMSpeedValue sets
        /// another factor.
        /// </summary>
        private double sourceSpeed = 1;
        private bool isPicture;
        /// <summary>
        /// Stays null unless CreateMediaItem finds an existing thumbnail file; while it is null or
        /// empty, RenderContent draws no thumbnail.
        /// </summary>
        private string defaultImage;

        /// <summary>
        /// Engine speed parameter; empty at normal speed.
        /// </summary>
        public string SpeedValue
        {
            get { return speedValue; }
            set { Set(ref speedValue, value); }
        }

        /// <summary>
        /// Speed factor (1 = normal).
        /// </summary>
        public double SourceSpeed
        {
            get { return sourceSpeed; }
            set { Set(ref sourceSpeed, value); }
        }

        public bool IsPicture
        {
            get { return isPicture; }
            set { Set(ref isPicture, value); }
        }

        /// <summary>
        /// Thumbnail file shown on the clip.
        /// </summary>
        public string DefaultImage
        {
            get { return defaultImage; }
            set { Set(ref defaultImage, value); }
        }
    }

    /// <summary>
    /// A clip (or an empty clip slot) on the media strip. Its Tag is the clip's AddClipContent.
    /// </summary>
    public class MediaItem : TimeLineItemControl, IContainElement, ITextEffect
    {
        /// <summary>
        /// Starts false, so a new MediaItem is an empty slot until ContainElement is set, and the
        /// constructor's brush matches the setter's empty-slot brush.
        /// </summary>
        private bool containElement;
        private bool applyEffect;
        private bool applyPanAndZoomEffect;
        private bool applyReverseEffect;
        private bool isCloseAudio;
        /// <summary>
        /// The decoded thumbnail and the DefaultImage path it was decoded from; RenderContent
        /// reloads only when the two differ.
        /// </summary>
        private ImageSource thumb;
        private string thumbPath;

        public MediaItem()
        {
            // Each item gets its own view model. CreateMediaItem uses the cast result without a
            // null check, so it relies on this assignment.
            DataContext = new MediaItemViewModule();
            Background = new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80));
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.Media; }
        }

        /// <summary>
        /// False for an empty clip slot.
        /// </summary>
        public bool ContainElement
        {
            get { return containElement; }
            set
            {
                containElement = value;
                // Swaps between the filled and the empty brush; InvalidateVisual reruns
                // RenderContent, which draws the thumbnail only for filled items.
                Background = value ? new SolidColorBrush(Color.FromRgb(0x3A, 0x6E, 0xA5)) : new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80));
                InvalidateVisual();
            }
        }

        /// <summary>
        /// True for the first empty clip slot of the strip: where a new clip goes when nothing is selected.
        /// </summary>
        public bool DefaultFirst
        {
            get
            {
                // Only an unfilled item sitting directly in a MediaPanel can be the default;
                // detached or filled items answer false.
                var panel = Parent as MediaPanel;
                if (panel == null || ContainElement)
                {
                    return false;
                }
                // Reference check against the first unfilled MediaItem in child order. For
                // example, with children [clip, slot A, slot B], only slot A answers true.
                return panel.Children.OfType<MediaItem>().FirstOrDefault(t => !t.ContainElement) == this;
            }
        }

        public bool IsTextEffect { get; set; }

        public bool IsTitleEffect { get; set; }

        public bool ApplyEffect
        {
            get { return applyEffect; }
            // This setter and the three below re-render the item on every set, even when the value
            // does not change.
            set { applyEffect = value; InvalidateVisual(); }
        }

        public bool ApplyPanAndZoomEffect
        {
            get { return applyPanAndZoomEffect; }
            set { applyPanAndZoomEffect = value; InvalidateVisual(); }
        }

        public bool ApplyReverseEffect
        {
            get { return applyReverseEffect; }
            set { applyReverseEffect = value; InvalidateVisual(); }
        }

        public bool IsCloseAudio
        {
            get { return isCloseAudio; }
            set { isCloseAudio = value; InvalidateVisual(); }
        }

        /// <summary>
        /// An empty slot takes its length from Maximum (the placeholder width).
        /// </summary>
        protected override void OnMaximumChanged(double maximum)
        {
            // Only a slot with no content follows Maximum. For example, a maximum of 50 gives
            // Duration 50, EndTick 50 and the pixel width of 50 frames, but never less than 1
            // pixel. Filled clips get their range from RefreshStartEndTick instead.
            if (!ContainElement && Tag == null)
            {
                Duration = maximum;
                EndTick = maximum;
                Width = Math.Max(TimeConverter.ConvertToDistance(maximum, UnitSize), 1);
            }
        }

        protected override void OnUnitSizeChanged()
        {
            // Empty slots skip the base resize, so their width changes only through
            // OnMaximumChanged.
            if (ContainElement)
            {
                base.OnUnitSizeChanged();
            }
        }

        /// <summary>
        /// Builds the strip item of a clip from its content.
        /// </summary>
        public static MediaItem CreateMediaItem(AddClipContent clipContent, double unitSize, bool isTextEffect)
        {
            MediaItem item = new MediaItem();
            // UnitSize is set before the range is read, so that the Width computed in
            // RefreshStartEndTick uses the strip's scale.
            item.UnitSize = unitSize;
            item.Tag = clipContent;
            item.ContainElement = true;
            item.IsTextEffect = isTextEffect;
            var data = clipContent.RawModel;
            if (data != null)
            {
                item.Title = data.DisplayName;
                // Compared with the literal category text "Title"; any other category leaves
                // IsTitleEffect false.
                item.IsTitleEffect = data.Category == "Title";
                var vm = item.DataContext as MediaItemViewModule;
                vm.IsPicture = data.Category == SelneTro.Models.MediaType.Pictures;
                // The path is taken only if the file exists, so RenderContent is never asked to
                // decode a missing thumbnail.
                if (!string.IsNullOrEmpty(data.ThumImagePath) && File.Exists(data.ThumImagePath))
                {
                    vm.DefaultImage = data.ThumImagePath;
                }
            }
            else
            {
                // Without a RawModel the title comes from the content itself, and IsPicture and
                // DefaultImage keep their defaults.
                item.Title = clipContent.Title;
            }
            item.RefreshStartEndTick();
            item.UpdateUIReverse();
            // True only when EffectIds is non-null and holds at least one id.
            item.ApplyEffect = clipContent.EffectIds != null && clipContent.EffectIds.Count > 0;
            return item;
        }

        /// <summary>
        /// Reads the used source range from the content: StartTick/EndTick are frames from the
        /// material's In, Out is inclusive.
        /// </summary>
        public void RefreshStartEndTick()
        {
            AddClipContent clipContent = Tag as AddClipContent;
            if (clipContent == null)
            {
                return;
            }
            // Ticks are counted from the material's In, or from 0 when there is no RawModel.
            int rawIn = clipContent.RawModel != null ? clipContent.RawModel.In : 0;
            int clipIn;
            int clipOut;
            // If In is not a number the clip starts at the material's In. If Out is not a number,
            // it falls back to clipIn, which gives a one-frame clip.
            if (!int.TryParse(clipContent.In, out clipIn))
            {
                clipIn = rawIn;
            }
            if (!int.TryParse(clipContent.Out, out clipOut))
            {
                clipOut = clipIn;
            }
            // Maximum is the source length after rawIn, but never less than the used range. For
            // example, rawIn 10, FpsLength 100, In "20" and Out "59" give Maximum max(90, 50) =
            // 90, StartTick 10, EndTick 50 and Duration 40.
            if (clipContent.RawModel != null && clipContent.RawModel.FpsLength > 0)
            {
                Maximum = Math.Max(clipContent.RawModel.FpsLength - rawIn, clipOut + 1 - rawIn);
            }
            else
            {
                // Without a known length, Maximum equals EndTick, so the right edge cannot be
                // dragged past the current Out.
                Maximum = clipOut + 1 - rawIn;
            }
            StartTick = clipIn - rawIn;
            // The + 1 is there because Out is inclusive.
            EndTick = clipOut + 1 - rawIn;
            Duration = EndTick - StartTick;
            Width = Math.Max(TimeConverter.ConvertToDistance(Duration, UnitSize), 1);
        }

        /// <summary>
        /// Shows whether the clip plays reversed (its Resource carries the reverse mark).
        /// </summary>
        public void UpdateUIReverse()
        {
            AddClipContent clipContent = Tag as AddClipContent;
            if (clipContent != null && clipContent.Resource != null)
            {
                // The reverse flag is read from the Resource text only when one exists; otherwise
                // the current flag stays.
                ApplyReverseEffect = SpeedUtil.GetIsReverse(clipContent.Resource);
            }
        }

        /// <summary>
        /// Takes a new speed (1 = normal) and reverse state and re-reads the clip's range.
        /// </summary>
        public void UpdateVMSpeedValue(double speed, bool isReverse)
        {
            var vm = DataContext as MediaItemViewModule;
            if (vm != null)
            {
                vm.SourceSpeed = speed;
                // The factor is written with the current culture plus a trailing colon before
                // SpeedUtil builds the engine parameter; for example, speed 2 becomes "2:".
                vm.SpeedValue = SpeedUtil.GetSpeedParam(speed.ToString(CultureInfo.CurrentCulture) + ":");
            }
            ApplyReverseEffect = isReverse;
            // This method does not change In or Out. It only re-reads the content's current range,
            // so Duration and Width follow whatever the content now holds.
            RefreshStartEndTick();
        }

        public override List<IExecuteCommand> UpdateReleationItem(HorizontalAlignment alignment, double distance)
        {
            // The panel is found by walking up the visual tree; an item not yet under a
            // TimeLinePanel reports no changes.
            TimeLinePanel timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(this);
            if (timeLinePanel == null)
            {
                return new List<IExecuteCommand>();
            }
            return TrimReleation(timeLinePanel, alignment, distance);
        }

        /// <summary>
        /// After this clip changed, fits the text and animation items hanging on it into its new
        /// span; returns one undoable step per item it changed.
        /// </summary>
        public List<IExecuteCommand> TrimReleation(TimeLinePanel timeLinePanel, HorizontalAlignment alignment, double distance)
        {
            var commands = new List<IExecuteCommand>();
            // The clip's span is [StartTime, StartTime + Duration) in timeline frames.
            double start = StartTime;
            double end = StartTime + Duration;
            foreach (var panel in timeLinePanel.GetTextPanel())
            {
                foreach (var item in panel.Children.OfType<TimeLineItemControl>().Where(t => t.ParentID == ID).ToList())
                {
                    // Each hanging item is clipped to the overlap with the clip. For example, with
                    // the clip at 100–200, an item at 150–260 becomes 150–200.
                    double itemStart = Math.Max(item.StartTime, start);
                    double itemEnd = Math.Min(item.StartTime + item.Duration, end);
                    // When the overlap is shorter than GetMinFPS(), the item keeps min(its
                    // Duration, GetMinFPS()) frames from itemStart, so it can reach past the
                    // clip's end.
                    if (itemEnd - itemStart < TimeConverter.GetMinFPS())
                    {
                        itemEnd = itemStart + Math.Min(item.Duration, TimeConverter.GetMinFPS());
                    }
                    // Items that already fit produce no command.
                    if (itemStart == item.StartTime && itemEnd - itemStart == item.Duration)
                    {
                        continue;
                    }
                    // StartTick is kept, EndTick follows the new length, and the offset is the
                    // distance from the clip's start that FollowParents later uses to place the
                    // item.
                    var command = new ItemStateCommand(item, itemStart, itemEnd - itemStart, item.StartTick, item.StartTick + itemEnd - itemStart, itemStart - start);
                    // The command is run now and also returned, so the caller can record it for
                    // undo.
                    command.Execute();
                    commands.Add(command);
                }
            }
            return commands;
        }

        protected override void RenderContent(DrawingContext drawingContext, Rect rect)
        {
            var vm = DataContext as MediaItemViewModule;
            // Empty slots and clips without a thumbnail path draw nothing here.
            if (!ContainElement || vm == null || string.IsNullOrEmpty(vm.DefaultImage))
            {
                return;
            }
            if (thumbPath != vm.DefaultImage)
            {
                // The path is recorded before decoding, so a path that fails is not retried on
                // every render; thumb stays null until DefaultImage changes.
                thumbPath = vm.DefaultImage;
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, and the decode is scaled to 48
                    // pixels high.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.DecodePixelHeight = 48;
                    // A relative path throws here and ends in the catch, which leaves no
                    // thumbnail.
                    image.UriSource = new Uri(thumbPath, UriKind.Absolute);
                    image.EndInit();
                    thumb = image;
                }
                catch (Exception)
                {
                    thumb = null;
                }
            }
            if (thumb != null && thumb.Height > 0)
            {
                double h = rect.Height;
                // The tile width keeps the thumbnail's aspect ratio at the rect's height. For
                // example, an 80×48 thumbnail in a 30-high rect gives tiles 50 wide. The last tile
                // starts before rect.Right and may extend past it.
                double w = thumb.Width * h / thumb.Height;
                for (double x = rect.Left; x < rect.Right; x += w)
                {
                    drawingContext.DrawImage(thumb, new Rect(x, rect.Top, w, h));
                }
            }
        }
    }
}
