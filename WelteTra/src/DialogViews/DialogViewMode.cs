/*
 * Builds and shows a modal Dialog around a supplied view, wiring optional validation and live
 * error display before ShowDialog blocks. Each ShowView overload creates a new Dialog, stores it
 * in _dialogWindow, sets its owner, attaches handlers, applies DialogOptions through
 * SetDialogOptions and only then shows it. The error-info overloads feed IDataErrorInfo updates
 * into the accept button and validation icon. They also answer close requests with a Yes/No
 * confirmation owned by the stored window. The handlers read whatever window the field holds, so
 * it must be the dialog being shown when they fire.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Events;
using SelneTro.Infrastructure.Interfaces;

namespace WelteTra.DialogViews
{
    /// <summary>
    /// DialogViewMode
    /// </summary>
    public class DialogViewMode
    {
        /// <summary>
        /// Most recently created dialog: View_ErrorInfoChanged updates its controls, and
        /// DialogWindow_CanCloseDialog uses it as the owner of the confirmation.
        /// </summary>
        private Dialog _dialogWindow;

        /// <summary>
        /// show view
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="view"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool? ShowView(Window owner, System.Windows.Controls.UserControl view, DialogOptions options)
        {
            _dialogWindow = new Dialog
            {
                View = view
            };

            // The owner is attached only when the candidate window itself has an owner; a
            // top-level window such as the main window is not assigned, so the dialog then has no
            // owner.
            if (owner != null && (owner.Owner != null))
                _dialogWindow.Owner = owner;

            if (options != null)
            {
                SetDialogOptions(_dialogWindow, options);
            }

            // ShowDialog blocks until the dialog closes; a dialog flagged IsCancelled yields null,
            // so callers can tell a cancel from a false result.
            var dialogResult = _dialogWindow.ShowDialog();

            return (_dialogWindow.IsCancelled ? null : dialogResult);
        }

        /// <summary>
        /// show view
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="view"></param>
        /// <param name="options"></param>
        /// <param name="validationAction"></param>
        /// <returns></returns>
        public bool? ShowView(Window owner, System.Windows.Controls.UserControl view, DialogOptions options, Func<bool> validationAction)
        {
            _dialogWindow = new Dialog
            {
                View = view,
                Owner = owner,
            };

            // Cancel starts false, so a null callback always lets validation pass; otherwise
            // Cancel is the negation of the callback's result, e.g. a callback returning false
            // sets Cancel to true.
            _dialogWindow.ValidateDialog += (sender, e) =>
            {
                e.Cancel = false;

                if (validationAction != null)
                    e.Cancel = !validationAction();
            };

            // Accept starts enabled; SetDialogOptions only ever sets IsEnabled to true, so it
            // stays enabled.
            _dialogWindow.buttonAccept.IsEnabled = true;

            if (options != null)
                SetDialogOptions(_dialogWindow, options);

            var dialogResult = _dialogWindow.ShowDialog();

            return (_dialogWindow.IsCancelled ? null : dialogResult);
        }

        public bool? ShowView(Window owner, IErrorInfoDialogView view, DialogOptions options, IDataErrorInfo errorInfo)
        {
            // The view must be a DependencyObject; otherwise the as cast leaves View null.
            _dialogWindow = new Dialog
            {
                View = (view as DependencyObject),
                Owner = owner,
            };

            // Subscribing before the initial raise lets an error that already exists when the
            // dialog opens disable accept and show the icon at once.
            view.ErrorInfoChanged += View_ErrorInfoChanged;
            // errorInfo and its Error string must be non-null here, since Length is read directly.
            if (errorInfo.Error.Length > 0)
            {
                view.RaiseErrorInfoChanged(errorInfo);
            }

            // Close requests raised through CanCloseDialog are answered by the Yes/No confirmation
            // below.
            _dialogWindow.CanCloseDialog += DialogWindow_CanCloseDialog;

            if (options != null)
                SetDialogOptions(_dialogWindow, options);

            // The raw ShowDialog result is returned; IsCancelled is not consulted on this path.
            return _dialogWindow.ShowDialog();
        }

        public bool? ShowView(Window owner, IErrorInfoDialogView view, DialogOptions options, Func<bool> validationAction,
            IDataErrorInfo errorInfo)
        {
            _dialogWindow = new Dialog
            {
                View = (view as DependencyObject),
                Owner = owner,
            };

            // Same validation wiring as the UserControl overload, combined with the error-info
            // handling below.
            _dialogWindow.ValidateDialog += (sender, e) =>
            {
                e.Cancel = false;

                if (validationAction != null)
                    e.Cancel = !validationAction();
            };

            view.ErrorInfoChanged += View_ErrorInfoChanged;
            if (errorInfo.Error.Length > 0)
            {
                view.RaiseErrorInfoChanged(errorInfo);
            }

            _dialogWindow.CanCloseDialog += DialogWindow_CanCloseDialog;

            if (options != null)
                SetDialogOptions(_dialogWindow, options);

            return _dialogWindow.ShowDialog();
        }

        /// <summary>
        /// Ignores events without error info, or those that arrive before a dialog exists. Any
        /// change marks the dialog dirty. An empty Error string enables accept and hides the icon;
        /// a non-empty one, e.g. "Name is required", disables accept and shows the icon with that
        /// text as its tooltip.
        /// </summary>
        private void View_ErrorInfoChanged(ErrorInfoChangedEventArgs e)
        {
            if (e.ErrorInfo == null) return;

            if (_dialogWindow == null) return;
            _dialogWindow.IsDirty = true;

            _dialogWindow.buttonAccept.IsEnabled = e.ErrorInfo.Error.Length == 0;
            // Hidden rather than Collapsed keeps the icon's layout space, so nearby elements do
            // not shift as errors come and go.
            _dialogWindow.imageValidation.Visibility = e.ErrorInfo.Error.Length > 0 ? Visibility.Visible : Visibility.Hidden;
            _dialogWindow.imageValidation.ToolTip = e.ErrorInfo.Error;
        }

        /// <summary>
        /// Shows a nested Yes/No confirmation owned by the current dialog; a true result lets the
        /// close go ahead, while false sets Cancel and keeps the dialog open.
        /// </summary>
        private void DialogWindow_CanCloseDialog(object sender, CancelEventArgs e)
        {
            var options = new DialogOptions();
            options.AllowResize = false;
            options.DialogTitle = "确认取消";
            options.DialogMessage = "";
            options.Buttons = ButtonType.YesNo;

            Mouse.SetCursor(Cursors.Wait);
            var control = new MessageView(options.DialogMessage);
            var dialog = new Dialog
            {
                View = control,
                Owner = _dialogWindow
            };
            SetDialogOptions(dialog, options);

            e.Cancel = !dialog.ShowDialog().Value;
        }

        /// <summary>
        /// Applies title, buttons and size to a dialog; null options leave it untouched.
        /// </summary>
        private void SetDialogOptions(Dialog dialogWindow, DialogOptions options)
        {
            if (options == null) return;

            // Resizing is switched off for every dialog this method configures.
            dialogWindow.ResizeMode = ResizeMode.NoResize;
            // A null title becomes an empty string.
            dialogWindow.Title = options.DialogTitle ?? string.Empty;

            // Dialog Buttons
            switch (options.Buttons)
            {
                // OK: a single accept button with a uniform margin of 10; reject and cancel are
                // hidden but keep their layout space.
                case ButtonType.OK:
                    dialogWindow.buttonAccept.Content = "OK";
                    dialogWindow.buttonAccept.Margin = new Thickness(10);
                    dialogWindow.buttonAccept.IsEnabled = true;
                    dialogWindow.buttonReject.Visibility =
                        dialogWindow.buttonCancel.Visibility = Visibility.Hidden;
                    break;
                // OKCancel: focus starts on cancel, reject is hidden, and accept's enabled state
                // is left as it was.
                case ButtonType.OKCancel:
                    dialogWindow.buttonAccept.Content = "OK";
                    dialogWindow.buttonCancel.Focus();
                    dialogWindow.buttonReject.Visibility = Visibility.Hidden;
                    break;
                // YesNo: the reject button serves as No and takes the initial focus; its caption
                // is not set here, and cancel is hidden.
                case ButtonType.YesNo:
                    dialogWindow.buttonAccept.Content = "Yes";
                    dialogWindow.buttonAccept.IsEnabled = true;
                    dialogWindow.buttonReject.Focus();
                    dialogWindow.buttonReject.Visibility = Visibility.Visible;
                    dialogWindow.buttonCancel.Visibility = Visibility.Hidden;
                    break;
                // YesNoCancel: all three captions are set explicitly, accept takes focus, and
                // cancel's visibility is left as it was.
                case ButtonType.YesNoCancel:
                    dialogWindow.buttonAccept.Content = "Yes";
                    dialogWindow.buttonReject.Content = "No";
                    dialogWindow.buttonCancel.Content = "Cancel";
                    dialogWindow.buttonAccept.IsEnabled = true;
                    dialogWindow.buttonAccept.Focus();
                    dialogWindow.buttonReject.Visibility = Visibility.Visible;
                    break;
                // ContinueExit maps accept to Continue and reject to Exit with cancel hidden; any
                // other ButtonType value leaves the buttons unchanged.
                case ButtonType.ContinueExit:
                    dialogWindow.buttonAccept.Content = "Continue";
                    dialogWindow.buttonReject.Content = "Exit";
                    dialogWindow.buttonAccept.IsEnabled = true;
                    dialogWindow.buttonAccept.Focus();
                    dialogWindow.buttonReject.Visibility = Visibility.Visible;
                    dialogWindow.buttonCancel.Visibility = Visibility.Hidden;
                    break;
            }

            // Dialog Display  Width & Height
            if (options.DialogSize.Width != 0 && options.DialogSize.Height != 0)
            {
                // Size applies only when both dimensions are non-zero. For example, 400 by 250
                // fixes a 400-wide minimum, and SizeToContent.Height lets the height follow the
                // content but never drop below 250.
                dialogWindow.MinWidth = dialogWindow.Width = options.DialogSize.Width;
                dialogWindow.MinHeight = dialogWindow.Height = options.DialogSize.Height;
                dialogWindow.SizeToContent = SizeToContent.Height;
            }
        }
    }
}
