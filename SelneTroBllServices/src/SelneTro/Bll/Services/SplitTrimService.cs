using System;
using System.Collections.Generic;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Result of the split/trim dialog: the slices (in, out, and two texts per slice) of a split,
    /// or the kept range of a trim.
    /// </summary>
    public class SplitTrimService
    {
        public List<Tuple<int, int, string, string>> VideoSliceSource { get; set; }

        public TrimRange VideoTrim { get; set; }

        public class TrimRange
        {
            public string In { get; set; }

            public string Out { get; set; }
        }
    }
}
