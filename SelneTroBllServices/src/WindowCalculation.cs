using System;

namespace SelneTro.Bll.Services
{
    public static class WindowCalculation
    {
        public static System.Drawing.Rectangle GetControlBounds(System.Drawing.Rectangle ParentRtgle)
        {
            System.Drawing.Rectangle ctrRec = new System.Drawing.Rectangle(ParentRtgle.Location, ParentRtgle.Size);
            int newWidth = (int)Math.Round(((ParentRtgle.Width / 16d) * 9d), 0);
            int NewHeitght = (int)Math.Round(((ParentRtgle.Height / 9d) * 16d), 0);
            if (ParentRtgle.Height >= newWidth)
            {
                ctrRec.Height = newWidth;
                // Location is relative (0-based), not the parent's Location that was copied in
                // above.
                ctrRec.Location = new System.Drawing.Point(0, (int)Math.Round(((ParentRtgle.Height - newWidth) / 2f), 0));
            }
            else
            {
                ctrRec.Width = NewHeitght;
                ctrRec.Location = new System.Drawing.Point((int)Math.Round(((ParentRtgle.Width - NewHeitght) / 2f), 0), 0);
            }
            // Rounding can leave the ratio just under 16:9, so the height is trimmed one pixel at
            // a time until width/height reaches 16/9, at most Height times.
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
