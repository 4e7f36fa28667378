using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.DialogViews
{
    /// <summary>
    /// Dialog.xaml 的交互逻辑
    /// </summary>
    public partial class Dialog : Window
    {
        /// <summary>
        ///     Event called to validate the dialog box.
        /// </summary>
        public event EventHandler<CancelEventArgs> ValidateDialog;

        /// <summary>
        ///     Event called to cancel the dialog box.
        /// </summary>
        public event EventHandler<CancelEventArgs> CanCloseDialog;

        #region Properties

        /// <summary>
        ///     Gets or sets a value indicating whether the button panel is visible or not.
        /// </summary>
        public Visibility ButtonPanelVisibility
        {
            get { return (Visibility)GetValue(ButtonPanelVisibilityProperty); }
            set { SetValue(ButtonPanelVisibilityProperty, value); }
        }

        /// <summary>
        /// Default Visible; Collapsed hides the OK, No and Cancel row, leaving the close button and
        /// Escape.
        /// </summary>
        public static readonly DependencyProperty ButtonPanelVisibilityProperty =
            DependencyProperty.Register("ButtonPanelVisibility", typeof(Visibility), typeof(Dialog),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        ///     Gets or sets the view shown in the dialog.
        /// </summary>
        public DependencyObject View
        {
            get { return (DependencyObject)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        /// <summary>
        /// Shown by the ContentControl in the middle row of the dialog.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(DependencyObject), typeof(Dialog),
            new UIPropertyMetadata(null));

        /// <summary>
        ///     Gets a value indicating whether the dialog is cancelled or not.
        /// </summary>
        public bool IsCancelled
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the dialog is dirty or not.
        /// </summary>
        public bool IsDirty
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        ///     Initializes base data.
        /// </summary>
        public Dialog()

        {
            InitializeComponent();

            // Owner is the main window so CenterOwner centres the dialog over it.
            Owner = System.Windows.Application.Current.MainWindow;
        }

        /// <summary>
        ///     Method that raises the CanCloseDialog event.
        /// </summary>
        /// <returns>Whether the dialog may close.</returns>
        private bool OnCanCloseDialog()
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // it null.
            EventHandler<CancelEventArgs> handler = CanCloseDialog;
            bool cancelled = false;

            if (null != handler)
            {
                CancelEventArgs e = new CancelEventArgs();
                handler(this, e);

                cancelled = e.Cancel;
            }

            // With no subscriber the close is allowed; a handler vetoes by setting Cancel.
            return !cancelled;
        }

        /// <summary>
        ///     Method that raises the ValidateDialog event.
        /// </summary>
        /// <returns>Whether the validation succeeded.</returns>
        private bool OnValidate()
        {
            EventHandler<CancelEventArgs> handler = ValidateDialog;
            bool cancelled = false;

            if (null != handler)
            {
                CancelEventArgs e = new CancelEventArgs();
                handler(this, e);

                cancelled = e.Cancel;
            }

            // With no subscriber validation passes.
            return !cancelled;
        }

        /// <summary>
        ///     Method that closes the dialog box.
        /// </summary>
        /// <param name="result">The return value of the dialog box.</param>
        private void CloseDialog(bool? result)
        {
            // Only a null result counts as cancelled; this must be set before Close because
            // Window_Closing reads it.
            IsCancelled = !result.HasValue;

            // Valid only when the dialog was shown with ShowDialog; WPF throws on DialogResult
            // otherwise.
            DialogResult = result;
            Close();
        }

        #region Dialog Event Handlers

        /// <summary>
        ///     Method called when the window is loaded.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting as cancelled makes any close that skips CloseDialog, such as Alt+F4, count
            // as a cancel and go through the dirty check.
            IsCancelled = true;
            // Loaded resets IsDirty, so a value set before the dialog is shown is discarded.
            IsDirty = false;
        }

        /// <summary>
        ///     Method that closes the dialog box when the 'enter' key is pressed on the okay button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonAccept_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                // Enter on OK closes only when validation passes; otherwise the key is left
                // unhandled.
                if (OnValidate())
                {
                    e.Handled = true;
                    CloseDialog(true);
                }
            }
        }

        /// <summary>
        ///     Method that closes the dialog box when the okay button is clicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonAccept_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OnValidate())
            {
                e.Handled = true;
                CloseDialog(true);
            }
        }

        /// <summary>
        ///     Method that closes the dialog box when the 'enter' key is pressed on the reject button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonReject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                // Reject skips validation, and since IsCancelled becomes false, the dirty-close
                // check too.
                e.Handled = true;
                CloseDialog(false);
            }
        }

        /// <summary>
        ///     Method that closes the dialog box when the reject button is clicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonReject_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            CloseDialog(false);
        }

        /// <summary>
        ///     Method that closes the dialog box when the 'enter' key is pressed on the cancel button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonCancel_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                e.Handled = true;
                // A null result marks the dialog cancelled, so a dirty dialog may be kept open by
                // CanCloseDialog.
                CloseDialog(null);
            }
        }
        

        /// <summary>
        ///     Method that closes the dialog box when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ButtonCancel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            CloseDialog(null);
        }

        /// <summary>
        ///     Method that closes the dialog box when the 'Escape' key is pressed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Handled at window level, so Escape cancels from whichever element has focus.
            if (Key.Escape == e.Key)
            {
                CloseDialog(null);
            }
        }

        /// <summary>
        ///     Method called when the window is closing.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a cancelled close of a dirty dialog asks CanCloseDialog; accept and reject
            // close without asking.
            if (IsCancelled && IsDirty)
            {
                e.Cancel = !OnCanCloseDialog();
            }
        }
        #endregion
        /// <summary>
        ///     Method called when the function is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // The close button cancels the same way as Escape and the Cancel button.
            e.Handled = true;
            CloseDialog(null);
        }

        /// <summary>
        ///     Method used to drag the pop-up window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so other moves return early.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    return;
                }

                // The row's Transparent background lets the whole title row, not just the button,
                // receive mouse moves for dragging; exceptions from DragMove are swallowed below.
                DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
