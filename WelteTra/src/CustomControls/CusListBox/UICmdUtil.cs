/*
 * Defines attached ICommand properties that let XAML bind mouse gestures on any element to a
 * command that receives the element's DataContext as its parameter. Assigning a property value
 * runs a change callback, which subscribes one shared static handler to a matching mouse event on
 * that element. When the event fires, the handler reads the command back from the sender, skips it
 * if the command or DataContext is null, calls CanExecute and then Execute, and marks the event
 * handled only when the command ran. The handlers cast the sender to FrameworkElement, so the
 * command runs only on FrameworkElements. CmdDoubleClickDnld has no callback; only the
 * preview-left-button-down handler reads it, on a second click.
 */
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace WelteTra.CustomControls.CusListBox
{
    public class UICmdUtil: DependencyObject
    {
        #region add cmd

        /// <summary>
        /// The command is stored on the element itself. The registered callback does the event
        /// wiring, so the property works only through SetValue or a binding, which raise the
        /// callback when the value changes.
        /// </summary>
        public static readonly DependencyProperty CmdAddProperty = DependencyProperty.RegisterAttached("CmdAdd", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdAddPropertyChanged));

        /// <summary>
        /// 设置目标元素CmdAdd属性值
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public static void SetCmdAdd(UIElement target, ICommand value)
        {
            // Assigning a value that differs from the current one raises CmdAddPropertyChanged,
            // which attaches DoCmdAdd to the element.
            target.SetValue(CmdAddProperty, value);
        }

        /// <summary>
        /// 获取目标元素CmdAdd属性值
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public ICommand GetCmdAdd(UIElement target)
        {
            return (ICommand)target.GetValue(CmdAddProperty);
        }

        /// <summary>
        /// CmdAdd属性值改变则会调用该方法。
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">属性值改变时传入的数据</param>
        private static void CmdAddPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values set on DependencyObjects that are not UIElements are stored but never wired,
            // because only UIElement exposes the mouse events.
            var ui = d as UIElement;
            if (ui == null) return;

            // Removing before adding keeps at most one DoCmdAdd subscription per element. Removing
            // a handler that is not attached does nothing. Without this step, a binding that
            // updated three times would run the command three times per press. Setting the value
            // to null does not detach the handler; DoCmdAdd then finds a null command and returns.
            ui.MouseLeftButtonDown -= DoCmdAdd;
            ui.MouseLeftButtonDown += DoCmdAdd;
        }

        #endregion

        #region download cmd

        public static readonly DependencyProperty CmdDownloadProperty = DependencyProperty.RegisterAttached("CmdDownload", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdDownloadPropertyChanged));

        /// <summary>
        /// 设置目标元素CmdDownload属性值
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public static void SetCmdDownload(UIElement target, ICommand value)
        {
            target.SetValue(CmdDownloadProperty, value);
        }

        /// <summary>
        /// 获取目标元素CmdDownload属性值
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public ICommand GetCmdDownload(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDownloadProperty);
        }

        /// <summary>
        /// Uses the same remove-then-add wiring as CmdAddPropertyChanged, here for DoCmdDownload on
        /// the bubbling MouseLeftButtonDown event.
        /// </summary>
        private static void CmdDownloadPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.MouseLeftButtonDown -= DoCmdDownload;
            ui.MouseLeftButtonDown += DoCmdDownload;
        }

        #endregion

        #region DldAll

        public static readonly DependencyProperty CmdDnldAllProperty = DependencyProperty.RegisterAttached("CmdDnldAll", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdDnldAllPropertyChanged));

        /// <summary>
        /// 设置目标元素CmdDnldAll属性值
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public static void SetCmdDnldAll(UIElement target, ICommand value)
        {
            target.SetValue(CmdDnldAllProperty, value);
        }

        /// <summary>
        /// 获取目标元素CmdDnldAll属性值
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public ICommand GetCmdDnldAll(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDnldAllProperty);
        }

        /// <summary>
        /// Uses the same remove-then-add wiring for DoCmdDnldAll on MouseLeftButtonDown.
        /// </summary>
        private static void CmdDnldAllPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.MouseLeftButtonDown -= DoCmdDnldAll;
            ui.MouseLeftButtonDown += DoCmdDnldAll;
        }
        #endregion

        
        #region Preview left mouse button up
        /// <summary>
        /// The callback hooks the tunneling PreviewMouseLeftButtonUp. This element sees the release
        /// before its descendants and before any bubbling MouseLeftButtonUp handler.
        /// </summary>
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonUpProperty = DependencyProperty.RegisterAttached("CmdPreviewMouseLeftButtonUp", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdMouseClickPropertyChanged));
        public static void SetCmdPreviewMouseLeftButtonUp(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonUpProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonUp(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonUpProperty);
        }

        /// <summary>
        /// Each assignment leaves exactly one DoPreviewMouseLeftButtonUpClick subscription on the
        /// element.
        /// </summary>
        private static void CmdMouseClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.PreviewMouseLeftButtonUp -= DoPreviewMouseLeftButtonUpClick;
            ui.PreviewMouseLeftButtonUp += DoPreviewMouseLeftButtonUpClick;
        }
        #endregion

        #region Import cmd
        public static readonly DependencyProperty CmdImportProperty = DependencyProperty.RegisterAttached("CmdImport", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdImportPropertyChanged));
        public static void SetCmdImport(UIElement target, ICommand value)
        {
            target.SetValue(CmdImportProperty, value);
        }

        public static ICommand GetCmdImport(UIElement target)
        {
            return (ICommand)target.GetValue(CmdImportProperty);
        }

        /// <summary>
        /// Uses the same remove-then-add wiring for DoImportCmd on MouseLeftButtonDown.
        /// </summary>
        private static void CmdImportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.MouseLeftButtonDown -= DoImportCmd;
            ui.MouseLeftButtonDown += DoImportCmd;
        }
        #endregion

        #region CMD MOUSE MOVE

        public static readonly DependencyProperty CmdMouseMoveProperty = DependencyProperty.RegisterAttached("CmdMouseMove", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdMouseMovePropertyChanged));

        public static void SetCmdMouseMove(UIElement target, ICommand value)
        {
            target.SetValue(CmdMouseMoveProperty, value);
        }

        public static ICommand GetCmdMouseMove(UIElement target)
        {
            return (ICommand)target.GetValue(CmdMouseMoveProperty);
        }

        /// <summary>
        /// Subscribes DoMouseMove once per element. The handler then runs on every pointer move
        /// over the element, not only during presses.
        /// </summary>
        private static void CmdMouseMovePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.MouseMove -= DoMouseMove;
            ui.MouseMove += DoMouseMove;
        }

        #endregion


        #region Double Click

        /// <summary>
        /// Default null and no callback, so assigning this property wires nothing. It has an effect
        /// only on elements that also carry CmdPreviewMouseLeftButtonDown.
        /// </summary>
        public static readonly DependencyProperty CmdDoubleClickDnldProperty =
            DependencyProperty.RegisterAttached("CmdDoubleClickDnld", typeof (ICommand), typeof (UICmdUtil), new PropertyMetadata(null));

        public static void SetCmdDoubleClickDnld(UIElement target, ICommand value)
        {
            target.SetValue(CmdDoubleClickDnldProperty, value);
        }

        public static ICommand GetCmdDoubleClickDnld(UIElement target)
        {
            return (ICommand) target.GetValue(CmdDoubleClickDnldProperty);
        }


        #endregion

        /// <summary>
        /// One static delegate serves every element, so the command is read from the sender at
        /// event time rather than captured when it is wired.
        /// </summary>
        private static void DoCmdAdd(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;

            // Reads the property with GetValue directly instead of calling the GetCmdAdd accessor.
            var command = ui.GetValue(CmdAddProperty) as ICommand;
            if (command == null)
            {
                return;
            }
            // A null DataContext cancels the call, so the command never receives a null parameter
            // from this path.
            if (ui.DataContext == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                // Handled is set only when the command executed. When CanExecute is false, the
                // press keeps bubbling to ancestors such as a containing list item.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Follows the same pattern as DoCmdAdd, reading the command from CmdDownloadProperty.
        /// </summary>
        private static void DoCmdDownload(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;

            var command = ui.GetValue(CmdDownloadProperty) as ICommand;
            if (command == null)
            {
                return;
            }
            if (ui.DataContext == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Follows the same pattern as DoCmdAdd, reading the command from CmdDnldAllProperty.
        /// </summary>
        private static void DoCmdDnldAll(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;

            var command = ui.GetValue(CmdDnldAllProperty) as ICommand;
            if (command == null)
            {
                return;
            }
            if (ui.DataContext == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                e.Handled = true;
            }
        }
        
        #region Preview left mouse button down

        /// <summary>
        /// Hooks the tunneling preview event, so this element handles the press before its
        /// descendants and before any bubbling MouseLeftButtonDown handler.
        /// </summary>
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonDownProperty =
            DependencyProperty.RegisterAttached("CmdPreviewMouseLeftButtonDown", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdPreviewMouseLeftButtonDownPropertyChanged));

        public static void SetCmdPreviewMouseLeftButtonDown(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonDownProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonDown(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonDownProperty);
        }

        private static void CmdPreviewMouseLeftButtonDownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ui = d as UIElement;
            if (ui == null) return;

            ui.PreviewMouseLeftButtonDown -= DoPreviewMouseLeftButtonDownClick;
            ui.PreviewMouseLeftButtonDown += DoPreviewMouseLeftButtonDownClick;
        }

        #endregion

        /// <summary>
        /// Checks run in this order: DataContext, then press origin, then command. A press on a
        /// Path, or on an item with no data, never reaches CanExecute.
        /// </summary>
        private static void DoPreviewMouseLeftButtonDownClick(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;
            if (ui.DataContext == null)
            {
                return;
            }

            // When the press originates on a System.Windows.Shapes.Path inside the element, the
            // handler returns without running the command or setting Handled. That press continues
            // to the Path and to other handlers.
            var path = e.OriginalSource as System.Windows.Shapes.Path;
            if (path != null)
            {
                return;
            }

            var command = ui.GetValue(CmdPreviewMouseLeftButtonDownProperty) as ICommand;
            if (command == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                // On a double click, WPF raises two presses with ClickCount 1 and then 2. The
                // primary command therefore executes twice and the double-click command once. The
                // double-click command is tried only when the primary command's CanExecute
                // returned true.
                if (e.ClickCount == 2)
                {
                    var commandD = ui.GetValue(CmdDoubleClickDnldProperty) as ICommand;
                    if (commandD != null && commandD.CanExecute(ui.DataContext))
                    {
                        commandD.Execute(ui.DataContext);
                    }
                }
                // Handling the preview event also suppresses the paired bubbling
                // MouseLeftButtonDown for ordinary handlers along the route. Unless they
                // subscribed with handledEventsToo, they do not see this press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Follows the same pattern as DoCmdAdd, reading the command from CmdImportProperty.
        /// </summary>
        private static void DoImportCmd(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;

            var command = ui.GetValue(CmdImportProperty) as ICommand;
            if (command == null)
            {
                return;
            }
            if (ui.DataContext == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirrors DoPreviewMouseLeftButtonDownClick for the button release, without the
        /// double-click step. It applies the same DataContext and Path filtering before the command
        /// is consulted.
        /// </summary>
        private static void DoPreviewMouseLeftButtonUpClick(object sender, MouseButtonEventArgs e)
        {
            var ui = sender as FrameworkElement;
            if (ui == null) return;
            if (ui.DataContext == null)
            {
                return;
            }

            // Releases that originate on a Path are left unhandled, so the Path and its ancestors
            // still receive them.
            var path = e.OriginalSource as System.Windows.Shapes.Path;
            if (path != null)
            {
                return;
            }

            var command = ui.GetValue(CmdPreviewMouseLeftButtonUpProperty) as ICommand;
            if (command == null)
            {
                return;
            }

            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                e.Handled = true;
            }
        }

        private static void DoMouseMove(object sender, MouseEventArgs e)
        {
            // A move without the left button is marked handled before any other check. Ordinary
            // MouseMove handlers further along the route therefore miss every plain hover over
            // this element.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            var ui = sender as FrameworkElement;

            // The sender is the element that DoMouseMove was attached to, so the command is read
            // from that element.
            var command = ui.GetValue(CmdMouseMoveProperty) as ICommand;
            if (command == null)
            {
                return;
            }
            if (ui.DataContext == null)
            {
                return;
            }
            // The command can execute many times during one drag, once for every MouseMove raised
            // while the left button is held.
            if (command.CanExecute(ui.DataContext))
            {
                command.Execute(ui.DataContext);
                e.Handled = true;
            }
        }
    }
}
