/*
 * Copies an effect's HTML files into the temp cache under names built from filterId, creating the
 * cache folder if needed, and returns the main copy's path.
 */
using SelneTro.Common.Utls;
using SelneTro.Models;
using System.IO;

namespace SelneTro.StoryTimeline.TimeLine.Helper
{
    public class FileHelper
    {
        public static string CopyHtml(MaterialModel model, string filterId)
        {
            if (!Directory.Exists(PathUtils.TempFilesCachPath))
            {
                Directory.CreateDirectory(PathUtils.TempFilesCachPath);
            }
            //复制html
            string htmlSrc = Path.Combine(PathUtils.TempFilesCachPath, $"{filterId}.HTML");
            // The path is returned even if PlayUrl does not exist and nothing was copied, and
            // existing copies are overwritten. For filterId "x1" the files are x1.HTML and
            // x1_fullscreen.HTML.
            if (File.Exists(model.PlayUrl))
            {
                File.Copy(model.PlayUrl, htmlSrc, true);
            }
            if (!string.IsNullOrEmpty(model.FullScreenUrl) && File.Exists(model.FullScreenUrl))
            {
                var src = Path.Combine(PathUtils.TempFilesCachPath, filterId + "_fullscreen.HTML");
                File.Copy(model.FullScreenUrl, src, true);
            }
            return htmlSrc;
        }
    }
}
