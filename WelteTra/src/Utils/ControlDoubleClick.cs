/*
 * Adds an attached Command property that any Control can carry; once set, a double click on the
 * control runs the command with a null parameter.
 */
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.Manage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.Utils
{
    public class ControlDoubleClick : DependencyObject
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ControlDoubleClick), new PropertyMetadata(OnCommandChanged));

        public static ICommand GetCommand(Control target)
        {
            return (ICommand)target.GetValue(CommandProperty);
        }

        public static void SetCommand(Control target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }

        private static void Element_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Control control = sender as Control;
            ICommand command = GetCommand(control);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                // Marking the preview event handled keeps the double click from reaching the
                // control's own MouseDoubleClick handling.
                e.Handled = true;
            }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as Control;

            // Removing before adding keeps exactly one subscription however often the property
            // changes; clearing it to null leaves the handler attached, and it then does nothing.
            element.PreviewMouseDoubleClick -= Element_PreviewMouseDoubleClick;
            element.PreviewMouseDoubleClick += Element_PreviewMouseDoubleClick;
        }
    }
}
