/*
 * Opens modal dialogs on top of whichever application window is active, falling back to the main
 * window when none is. Each public method resolves that owner, switches to the wait cursor, builds
 * a fresh DialogViewMode and passes the view, options and any validation callback or error source
 * to the matching DialogViewMode.ShowView overload, returning its nullable result. The message
 * overloads first wrap the options' message text in a MessageView.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;

namespace WelteTra.DialogViews
{
    /// <summary>
    /// Dialog
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Because the constructor is private, code outside this class cannot create an instance
        /// with new.
        /// </summary>
        private DialogService()
        {
        }

        /// <summary>
        /// show messagebox dialog
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool? ShowMessageDialog(DialogOptions options)
        {
            // Picks the first window whose IsActive is true; if no window is active, the
            // application's main window becomes the owner.
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                           ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            // A new DialogViewMode for each call keeps each dialog's window and handlers in their
            // own instance, since DialogViewMode holds the open window in a field.
            var dialogMode = new DialogViewMode();

            var control = new MessageView(options.DialogMessage);
            // The result is null when the dialog reports it was cancelled, otherwise the window's
            // own dialog result.
            bool? dialogResult = dialogMode.ShowView(owner, control, options);

            return dialogResult;
        }

        /// <summary>
        /// show messagebox dialog
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool? ShowMessageDialog(Window owner, DialogOptions options)
        {
            // The owner is found the same way as in the other overloads: the active window, else
            // the main window.
            Window currentOwner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                                  ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            var dialogMode = new DialogViewMode();

            var control = new MessageView(options.DialogMessage);
            bool? dialogResult = dialogMode.ShowView(currentOwner, control, options);

            return dialogResult;
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="view"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool? ShowView(System.Windows.Controls.UserControl view, DialogOptions options)
        {
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                           ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            var dialogMode = new DialogViewMode();
            bool? dialogResult = dialogMode.ShowView(owner, view, options);

            return dialogResult;
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="view"></param>
        /// <param name="options"></param>
        /// <param name="validationAction"></param>
        /// <returns></returns>
        public bool? ShowView(System.Windows.Controls.UserControl view, DialogOptions options, Func<bool> validationAction)
        {
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                           ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            var dialogMode = new DialogViewMode();
            // The callback runs when the dialog raises ValidateDialog; when it returns false, the
            // event's Cancel flag is set.
            bool? dialogResult = dialogMode.ShowView(owner, view, options, validationAction);

            return dialogResult;
        }

        public bool? ShowView(IErrorInfoDialogView view, DialogOptions options, IDataErrorInfo errorInfo)
        {
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                           ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            var dialogMode = new DialogViewMode();
            // Unlike the UserControl overloads, the error-info path returns ShowDialog's result
            // without turning cancellation into null, and close requests are confirmed first.
            bool? dialogResult = dialogMode.ShowView(owner, view, options, errorInfo);

            return dialogResult;
        }

        public bool? ShowView(IErrorInfoDialogView view, DialogOptions options, Func<bool> validationAction,
            IDataErrorInfo errorInfo)
        {
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive)
                           ?? Application.Current.MainWindow;
            Mouse.SetCursor(Cursors.Wait);

            var dialogMode = new DialogViewMode();
            bool? dialogResult = dialogMode.ShowView(owner, view, options, validationAction, errorInfo);

            return dialogResult;
        }
    }
}
