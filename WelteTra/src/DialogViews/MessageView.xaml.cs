/*
 * Shows a message string in a user control, setting its text block after the XAML components load.
 */
using System.Windows.Controls;

namespace WelteTra.DialogViews
{
    public partial class MessageView : UserControl
    {
        public MessageView(string message)
        {
            this.InitializeComponent();
            this.textBlockMessage.Text = message;
        }
    }
}
