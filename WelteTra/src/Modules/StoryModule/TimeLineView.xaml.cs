/*
 * Hosts the timeline control with its view model and shows a delayed help preview for the speed
 * menu. Hovering the menu queues the menu's screen corner in an EventQueue. After the delay,
 * PreviewHandler sends a PreviewTime message only if the mouse is still over the menu. Leaving or
 * pressing the menu clears the queue and sends a hide message. Wheel events are rerouted to the
 * scroll viewer, whose vertical offset is copied into the control.
 */
using GalaSoft.MvvmLight.Messaging;
using WelteTra.AppStart;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace WelteTra.Modules.StoryModule
{
    public partial class TimeLineView : UserControl, IView
    {
        private readonly int m_delay = 1000;
        private EventQueue m_previewEventQueue;
        public string ModuleName { get => "TimeLineModule"; }
        public string RegionName { get => RegionNames.TimeLineRegion; }
        /// <summary>
        /// Written by the UI mouse handlers and read in PreviewHandler, which marshals its send
        /// through the Dispatcher, hence volatile.
        /// </summary>
        private volatile bool m_isMouseOver = false;
        private bool isFirst = true;
        public TimeLineView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this)&& isFirst)
            {
                this.DataContext = new TimeLineVM();
            }

            timeLineControl.RegisterCommand(typeof(TimeLineView));

            this.Loaded += TimeLineView_Loaded;
            m_previewEventQueue = new EventQueue(PreviewHandler, m_delay);
        }

        private void TimeLineView_Loaded(object sender, RoutedEventArgs e)
        {
            // isFirst keeps later Loaded events from resolving the play and dialog services again.
            if (!DesignerProperties.GetIsInDesignMode(this)&&isFirst)
            {
                timeLineControl.PlayManage = AppContextManager.Instance.Resolve<IPlay>();
                
                timeLineControl.DialogService = AppContextManager.Instance.Resolve<IDialogService>();

                isFirst = false;
            }

            speedMnu.MouseEnter += SpeedMnu_MouseEnter;
            speedMnu.MouseLeave += SpeedMnu_MouseLeave;
            speedMnu.PreviewMouseDown += SpeedMnu_MouseDown;
        }

        private void PreviewHandler(object sender, object arg2)
        {
            if (m_isMouseOver)
            {
                var agrs = arg2 as Tuple<Point, Visibility, HelpVideoEnum>;
                if (agrs == null)
                {
                    return;
                }

                // The send runs on the UI thread through Dispatcher.Invoke; an argument that is
                // not the expected tuple is dropped.
                this.Dispatcher.Invoke(() => Messenger.Default.Send(Tuple.Create(agrs.Item1, agrs.Item2, agrs.Item3), MessageTokenType.PreviewTime));
            }
        }

        private void SpeedMnu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_previewEventQueue.Clear();
            m_isMouseOver = false;
            Messenger.Default.Send(Tuple.Create(new Point(), Visibility.Collapsed, HelpVideoEnum.SpeedVideo), MessageTokenType.PreviewTime);
        }

        private void SpeedMnu_MouseLeave(object sender, MouseEventArgs e)
        {
            m_previewEventQueue.Clear();
            m_isMouseOver = false;
            Messenger.Default.Send(Tuple.Create(new Point(), Visibility.Collapsed, HelpVideoEnum.SpeedVideo), MessageTokenType.PreviewTime);
        }

        private void SpeedMnu_MouseEnter(object sender, MouseEventArgs e)
        {
          
            m_isMouseOver = true;
            // The anchor is the menu's bottom-right corner in screen coordinates; for example, a
            // 40x20 menu at screen (100,200) gives (140,220).
            var previewPoint = speedMnu.PointToScreen(new Point(speedMnu.ActualWidth, speedMnu.ActualHeight));
            m_previewEventQueue.OnHandler(e, Tuple.Create(previewPoint, Visibility.Visible,HelpVideoEnum.SpeedVideo));
        }

        public void Activate()
        {
            
        }

        /// <summary>
        /// The preview wheel event is marked handled and re-raised as a plain MouseWheel event on
        /// the scroll viewer, so inner controls do not consume it and the whole timeline scrolls.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = timeLineScrollViewer;
            timeLineScrollViewer.RaiseEvent(eventArg);
            e.Handled = true;
        }

        private void timeLineScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            timeLineControl.SetOffset(timeLineScrollViewer.VerticalOffset);
        }

        private void splitBtn_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marking key-up handled stops it from routing on from the split button.
            e.Handled = true;
        }
    }
}
