/*
 * Draws a rubber-band selection rectangle over a control from mouse events, keeping one static
 * rectangle and pressed flag shared by all callers. Call StartDrawing on mouse down, SizeChange on
 * each move and EndDrawing on mouse up. SizeChange only resizes while the pressed flag is set, and
 * returns the current rectangle either way.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelneTro.Bll.Services
{
    public static class MouseDrawingRectangle
    {
        static bool m_MouseIsDown =false;
        public static Rectangle m_MouseRect =Rectangle.Empty;

        static void ResizeToRectangle(object sender,Point p)
        {
            // Width and height turn negative when the mouse moves left of or above the start
            // point.
            m_MouseRect.Width= p.X - m_MouseRect.Left;
            m_MouseRect.Height =p.Y - m_MouseRect.Top;
            DrawRectangle(sender);
        }
        public static void DrawRectangle(object sender)
        {
            // DrawReversibleFrame inverts screen pixels, so drawing the same frame twice removes
            // it.
            ControlPaint.DrawReversibleFrame( ((Control)sender).RectangleToScreen(m_MouseRect) , Color.White, FrameStyle.Dashed );
        }

        static void DrawStart(object sender, Point StartPoint)
        {
            ((Control)sender).Capture=true;
            // Clipping the cursor to the control's client area keeps the drag inside it until
            // EndDrawing clears the clip.
            Cursor.Clip = ((Control) sender).RectangleToScreen(((Control) sender).ClientRectangle);
            m_MouseRect = new Rectangle(StartPoint.X,StartPoint.Y,0,0);
        }
        
        public static void StartDrawing(object sender, MouseEventArgs e)
        {
            m_MouseIsDown = true;
            DrawStart(sender, e.Location);

        }
        
        public static Rectangle SizeChange(object sender,MouseEventArgs e)
        {
            if( m_MouseIsDown )
            {
                ResizeToRectangle(sender, e.Location);
                
            }
            return m_MouseRect;

        }
        
        public static void EndDrawing(object sender, MouseEventArgs e)
        {
            ((Control)sender).Capture = false;
            Cursor.Clip = Rectangle.Empty;
            m_MouseIsDown = false;
            // Drawing the last frame once more inverts it back before the rectangle is reset to
            // empty.
            DrawRectangle(sender);
            m_MouseRect = Rectangle.Empty;
        }
    }
}
