using System;
using System.Windows;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Shows content modally over the main window.
    /// </summary>
    public interface IShowModalBox
    {
        bool? ShowModalBox(FrameworkElement contentElement);
        bool? ShowModalBox(FrameworkElement contentElement, Action<bool> windowClosed);
    }
}
