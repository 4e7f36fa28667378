/*
 * Fits a 16:9 rectangle inside a parent rectangle, centred along the axis with spare room. The
 * returned location is relative to the parent's top-left corner, not to its Location.
 */
using System;

namespace SelneTro.Bll.Services
{
    public static class WindowCalculation
    {
        public static System.Drawing.Rectangle GetControlBounds(System.Drawing.Rectangle ParentRtgle)
        {
            System.Drawing.Rectangle ctrRec = new System.Drawing.Rectangle(ParentRtgle.Location, ParentRtgle.Size);
            int fitHeight = (int)Math.Round(((ParentRtgle.Width / 16d) * 9d), 0);
            int fitWidth = (int)Math.Round(((ParentRtgle.Height / 9d) * 16d), 0);
            // Example: for a 1000x1000 parent, fitHeight rounds 562.5 to 562, the height becomes
            // 562 and y becomes 219. Since 1000/562 is above 16:9, the loop below stops at once.
            if (ParentRtgle.Height >= fitHeight)
            {
                ctrRec.Height = fitHeight;
                ctrRec.Location = new System.Drawing.Point(0, (int)Math.Round(((ParentRtgle.Height - fitHeight) / 2f), 0));
            }
            else
            {
                ctrRec.Width = fitWidth;
                ctrRec.Location = new System.Drawing.Point((int)Math.Round(((ParentRtgle.Width - fitWidth) / 2f), 0), 0);
            }
            // Shrinks the height one pixel at a time while width/height is below 16:9, at most
            // parent-height times.
            for (int i = 0; i < ParentRtgle.Height; i++)
            {
                if (Convert.ToDouble(ctrRec.Width) / ctrRec.Height < 1.777777777777777777777777777777)
                    ctrRec.Height -= 1;
                else
                    break;
            }
            return ctrRec;
        }
    }
}
