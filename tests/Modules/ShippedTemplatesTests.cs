/*
 * Runs each template loader over its folder in the repository's Configs\Templates tree. Each must
 * yield exactly one "General" material with the expected name, effect and an existing thumbnail.
 */
using System.IO;
using System.Linq;
using SelneTro.Bll.Interfaces;
using SelneTro.Bll.Services;
using Xunit;

namespace WelteTra.Tests.Modules
{
    /// <summary>
    /// The library modules fill their lists from the loaders over the shipped Configs\Templates
    /// folders (WelteTra/src/Configs, copied beside WelteTra.exe).
    /// </summary>
    public class ShippedTemplatesTests
    {
        /// <summary>
        /// Climbs from the test's base directory until a parent holds a "WelteTra" folder, e.g.
        /// from tests\bin\Debug up to the repository root. If the filesystem root is reached, dir
        /// becomes null and the test fails.
        /// </summary>
        internal static string TemplatesDir(string kind)
        {
            var dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "WelteTra")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "WelteTra", "src", "Configs", "Templates", kind);
        }

        [Theory]
        [InlineData("EffectNew", "Grayscale", "frei0r.grayscale")]
        [InlineData("TransitionNew", "Dissolve", "luma")]
        [InlineData("PanAndZoom", "ZoomIn", "affine")]
        [InlineData("Text", "Title", "webvfx")]
        public void EachLibraryLoadsOneCategoryWithOneMaterial(string kind, string name, string effect)
        {
            // The cast gives the conditional chain the common type IMaterialLoader; any kind other
            // than the first three gets a TextLoader.
            IMaterialLoader loader =
                kind == "EffectNew" ? new EffectLoader() :
                kind == "TransitionNew" ? new TransitionLoader() :
                kind == "PanAndZoom" ? (IMaterialLoader)new PanAndZoomLoader() : new TextLoader();

            // Assert.Single fails when the folder yields no material or more than one.
            var model = Assert.Single(loader.LoadMultipleMaterial(TemplatesDir(kind)).ToList());

            Assert.Equal("General", model.Category);
            Assert.Equal(name, model.DisplayName);
            Assert.Equal(effect, model.EffectName);
            Assert.True(File.Exists(model.ThumImagePath));
        }
    }
}
