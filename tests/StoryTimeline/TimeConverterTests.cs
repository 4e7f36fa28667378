/*
 * Checks how TimeConverter converts at 25 frames a second between seconds, frames and timeline
 * width, and how it writes frame counts as short text.
 */
using SelneTro.StoryTimeline.TimeLine;
using Xunit;

namespace WelteTra.Tests.StoryTimeline
{
    public class TimeConverterTests
    {
        [Fact]
        public void FramesTimesAndDistancesConvertBothWays()
        {
            Assert.Equal(50, TimeConverter.ConverterToFrame(2));
            Assert.Equal(2, TimeConverter.ConverterToTime(50));
            // one unit of width covers 60 frames of time
            Assert.Equal(100, TimeConverter.ConvertToDistance(120, 50));
            // Undoes the previous line: 100 units at 50 give back 120 frames, compared to six
            // decimal places.
            Assert.Equal(120, TimeConverter.ConvertFromDistance(100, 50), 6);
            // Out is the last frame, one less than the length, so 100 frames end at 99 and
            // GetFPSLength adds the one back.
            Assert.Equal(99, TimeConverter.GetOut(100));
            Assert.Equal(100, TimeConverter.GetFPSLength(TimeConverter.GetOut(100)));
        }

        [Theory]
        [InlineData(1500, "1m")]
        [InlineData(90000, "1h")]
        [InlineData(50, "2s")]
        public void FramesFormatAsHoursMinutesOrSeconds(double frames, string text)
        {
            // 1500 frames is 60 seconds at 25 a second, so 1m; 90000 frames is one hour; 50 frames
            // is 2s.
            Assert.Equal(text, TimeConverter.ConvertToString(frames));
        }
    }
}
