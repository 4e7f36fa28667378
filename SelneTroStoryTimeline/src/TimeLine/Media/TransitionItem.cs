using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelneTro.StoryTimeline.TimeLine.Media
{
    /// <summary>
    /// The transition slot between two clips of the media strip (odd child index). Empty slots
    /// have no time and no width; a filled one's Tag is its AddTransitionContent.
    /// </summary>
    public class TransitionItem : TimeLineItemControl, IContainElement
    {
        private bool containElement;
        private string imagePath;
        private ImageSource image;
        private readonly List<IExecuteCommand> commands = new List<IExecuteCommand>();

        public TransitionItem()
        {
            Background = Brushes.Transparent;
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.Transition; }
        }

        public bool ContainElement
        {
            get { return containElement; }
            set
            {
                containElement = value;
                Background = value ? new SolidColorBrush(Color.FromRgb(0xD0, 0x8A, 0x2E)) : Brushes.Transparent;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// An empty slot keeps no width.
        /// </summary>
        protected override void OnUnitSizeChanged()
        {
            if (ContainElement)
            {
                base.OnUnitSizeChanged();
            }
        }

        /// <summary>
        /// The clip before the slot.
        /// </summary>
        public Guid LeftParentID { get; set; }

        /// <summary>
        /// The clip after the slot.
        /// </summary>
        public Guid RightParentID { get; set; }

        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                image = null;
                if (!string.IsNullOrEmpty(value) && File.Exists(value))
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.DecodePixelHeight = 48;
                        bitmap.UriSource = new Uri(value, UriKind.Absolute);
                        bitmap.EndInit();
                        image = bitmap;
                    }
                    catch (Exception)
                    {
                        image = null;
                    }
                }
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Keeps the steps that fitting this transition made on the linked items of its clips.
        /// </summary>
        public void AddCommand(List<IExecuteCommand> commandList)
        {
            if (commandList != null)
            {
                commands.AddRange(commandList);
            }
        }

        public void ClearCommand()
        {
            commands.Clear();
        }

        /// <summary>
        /// Takes new transition data; the length is In + Out frames.
        /// </summary>
        public void UpdateTransitonData(AddTransitionContent content)
        {
            if (content == null)
            {
                return;
            }
            Tag = content;
            if (content.RawModel != null)
            {
                Title = content.RawModel.DisplayName;
                DataContext = content.RawModel;
            }
            int inv;
            int outv;
            int.TryParse(content.In, out inv);
            int.TryParse(content.Out, out outv);
            Maximum = inv + outv;
            Duration = inv + outv;
        }

        /// <summary>
        /// Fills an empty slot with a transition.
        /// </summary>
        public static void CreateTransition(TransitionItem item, AddTransitionContent content, string thumbPath)
        {
            item.UpdateTransitonData(content);
            item.ImagePath = thumbPath;
            item.ContainElement = true;
        }

        /// <summary>
        /// Puts another transition in a filled slot; the clips keep their lengths.
        /// </summary>
        public static void ReplaceTransition(TransitionItem item, AddTransitionContent content, string thumbPath)
        {
            item.Tag = content;
            if (content != null && content.RawModel != null)
            {
                item.Title = content.RawModel.DisplayName;
                item.DataContext = content.RawModel;
            }
            item.ImagePath = thumbPath;
        }

        protected override void RenderContent(DrawingContext drawingContext, Rect rect)
        {
            if (ContainElement && image != null && image.Height > 0)
            {
                double h = rect.Height;
                double w = Math.Min(image.Width * h / image.Height, rect.Width);
                drawingContext.DrawImage(image, new Rect(rect.Left, rect.Top, w, h));
            }
        }
    }
}
