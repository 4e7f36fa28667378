using System;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// Frees what deleted timeline items left behind.
    /// </summary>
    public static class DisposeHelper
    {
        public static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
