using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SelneTro.Infrastructure.Entities;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Message boxes and views shown as dialogs; the result tells OK/Yes (true), No (false) or Cancel (null).
    /// </summary>
    public interface IDialogService
    {
        bool? ShowMessageDialog(DialogOptions options);
        bool? ShowMessageDialog(Window owner, DialogOptions options);
        bool? ShowView(UserControl view, DialogOptions options);
        bool? ShowView(UserControl view, DialogOptions options, Func<bool> validationAction);
        bool? ShowView(IErrorInfoDialogView view, DialogOptions options, IDataErrorInfo errorInfo);
        bool? ShowView(IErrorInfoDialogView view, DialogOptions options, Func<bool> validationAction, IDataErrorInfo errorInfo);
    }
}
