/*
 * Three separate checks on the model layer: the can-execute rules of list box commands, the frame
 * text made by ToStringHHMMSSFrame, and XMLHelper.XmlToDic reading one named effect from an XML
 * file. A subclass with an empty LoadData override lets the list box base be built without loading
 * anything.
 */
using System;
using System.IO;
using SelneTro.Infrastructure.Helpers;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Ext;
using Xunit;

namespace WelteTra.Tests.Models
{
    public class ListAndTextTests
    {
        private class Library : CustomerListBoxViewModelBase
        {
            public override void LoadData()
            {
            }
        }

        [Fact]
        public void ListCommandsStayDisabledForAnythingButAReadyItem()
        {
            var library = new Library();

            // Any argument that is not a MaterialModelProxy is refused, and a proxy counts only
            // once its material has IsDownload set.
            Assert.False(library.CmdMouseMove.CanExecute("not an item"));
            Assert.False(library.CmdMouseMove.CanExecute(new MaterialModelProxy(new MaterialModel { IsDownload = false })));
            Assert.True(library.CmdMouseMove.CanExecute(new MaterialModelProxy(new MaterialModel { IsDownload = true })));
            // Nothing selected yet: nothing to download.
            Assert.False(library.CmdDownloadAll.CanExecute(null));
        }

        [Fact]
        public void FrameTextCountsTwentyFiveFramesASecondWithoutReachingTheNextSecond()
        {
            // 480 ms at 25 frames a second is 0.48 × 25 = 12 frames, which gives .12.
            Assert.Equal("00:01:02.12", new TimeSpan(0, 0, 1, 2, 480).ToStringHHMMSSFrame());
            // 999 ms is 24.975 frames; the expected .24 shows the value is cut down, not rounded
            // up to 25, which would spill into the next second.
            Assert.Equal("00:01:02.24", new TimeSpan(0, 0, 1, 2, 999).ToStringHHMMSSFrame());
        }

        [Fact]
        public void EffectParametersAreReadByEffectName()
        {
            string file = Path.Combine(Path.GetTempPath(), "effect-" + Guid.NewGuid().ToString("N") + ".xml");
            // Both effects have a parameter named radius, so reading blur must not pick up the 9
            // that belongs to glow.
            File.WriteAllText(file, "<effects><effect name=\"blur\"><x name=\"radius\">3</x><x name=\"mix\">1</x></effect><effect name=\"glow\"><x name=\"radius\">9</x></effect></effects>");
            try
            {
                var values = XMLHelper.XmlToDic(file, "blur");

                Assert.Equal(2, values.Count);
                Assert.Equal("3", values["radius"]);
                // An unknown effect name gives an empty dictionary, not null and not an exception.
                Assert.Empty(XMLHelper.XmlToDic(file, "missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
