/*
 * Checks ClipHelper's frame arithmetic: where a clip sits within its track, the speed read from a
 * resource prefix, the round trip of applying and removing a speed, and the minimum key-frame
 * count.
 */
using SelneTro.Bll.Services;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.ProjectManagementModel;
using Xunit;

namespace WelteTra.Tests.Bll
{
    public class ClipHelperTests
    {
        [Fact]
        public void ClipSpanInTrackCountsTheFramesOfTheClipsBeforeIt()
        {
            var first = new AddClipContent { In = "0", Out = "99" };
            var second = new AddClipContent { In = "10", Out = "59" };
            var all = new TrackVideos { first, second };

            // The first clip covers 100 frames (0 to 99), so the second, 50 frames long, sits at
            // 100 to 149; a clip that is not in the track gives null.
            Assert.Equal(System.Tuple.Create(100, 149), ClipHelper.GetInOutInTrack(second, all));
            Assert.Null(ClipHelper.GetInOutInTrack(new AddClipContent { In = "0", Out = "1" }, all));
        }

        [Theory]
        [InlineData("-2:/m/a.mp4", 2d)]
        [InlineData("/m/a.mp4", 1d)]
        public void SpeedIsReadFromTheResourcePrefix(string resource, double speed)
        {
            Assert.Equal(speed, ClipHelper.GetSpeed(resource));
        }

        [Fact]
        public void ApplyingAndRemovingASpeedGiveBackTheSourceRange()
        {
            // At speed 2 the source range 21 to 120 maps to 11 to 60, and removing the speed from
            // 11 to 60 restores 21 to 120.
            ClipHelper.GetApplySpeed(2, 21, 120, out int speedIn, out int speedOut);
            Assert.Equal(11, speedIn);
            Assert.Equal(60, speedOut);

            ClipHelper.GetWithoutSpeed(2, speedIn, speedOut, out int srcIn, out int srcOut);
            Assert.Equal(21, srcIn);
            Assert.Equal(120, srcOut);
        }

        [Fact]
        public void MinimumKeyFramesNeverDropBelowTheSource()
        {
            Assert.Equal(10, ClipHelper.GetApplySpeedMinFPS(2, 10));
            Assert.Equal(20, ClipHelper.GetApplySpeedMinFPS(0.5, 10));
        }
    }
}
