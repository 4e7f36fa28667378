/*
 * WPF user control that shows the text passed to its constructor in its TxtBlockInfo text block.
 */
using System.Windows.Controls;

namespace WelteTra.DialogViews
{
    /// <summary>
    /// Interaction logic for InfoMessageView.xaml
    /// </summary>
    public partial class InfoMessageView : UserControl
    {
        /// <summary>
        /// Private, so callers must use the string constructor, which chains here first so
        /// TxtBlockInfo exists before it is set.
        /// </summary>
        private InfoMessageView()
        {
            InitializeComponent();
        }

        public InfoMessageView(string info) : this()
        {
            this.TxtBlockInfo.Text = info;
        }
    }
}
