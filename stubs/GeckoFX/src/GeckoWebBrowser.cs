// Stand-in for GeckoFX's WinForms browser control: it renders no page, it shows the address
// it was navigated to.
using System.Drawing;
using System.Windows.Forms;

namespace Gecko
{
    public class GeckoWebBrowser : Control
    {
        public GeckoWebBrowser()
        {
            BackColor = Color.White;
        }

        public void Navigate(string url)
        {
            Text = url ?? string.Empty;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
