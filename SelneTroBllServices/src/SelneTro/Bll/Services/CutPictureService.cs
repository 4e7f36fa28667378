/*
 * Gets frame pictures of a clip at the given positions. Pictures already on disk are reused
 * through SplitThumbCacheManager; otherwise the engine client is asked to snap them with a SnapPic
 * command. Each picture is keyed by clip ID, frame, width and height, so a new size makes new
 * files.
 */
using SelneTro.Bll.Factoty;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using System.Collections.Generic;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Asks the engine for pictures of a clip at the given frames (SnapPic), written into
    /// SplitThumbCacheManager's folder.
    /// </summary>
    public class CutPictureService
    {
        private readonly ISelneTroClient m_client;

        public CutPictureService(ISelneTroClient client)
        {
            m_client = client;
        }

        /// <summary>
        /// Frame → picture file, for the frames whose picture exists afterwards.
        /// </summary>
        public Dictionary<int, string> GetPics(string clipID, string resource, List<int> positions, int width, int height)
        {
            var result = new Dictionary<int, string>();
            if (m_client == null || positions == null)
                return result;
            foreach (int pos in positions)
            {
                // Example: clip c1, frame 250 at 160x90 gives key c1_250_160x90 and file
                // c1_250_160x90.bmp in the cache folder.
                string key = string.Format("{0}_{1}_{2}x{3}", clipID, pos, width, height);
                string outFile = SplitThumbCacheManager.GetCache(key);
                if (outFile == null)
                {
                    outFile = Path.Combine(SplitThumbCacheManager.CacheFolder, key + ".bmp");
                    var content = new SnapPicContent()
                    {
                        FileName = resource,
                        OutFile = outFile,
                        Position = pos,
                        Width = width.ToString(),
                        Height = height.ToString()
                    };
                    m_client.PlayControl(CommandBuilder.BuildCommand(MovieCommand.SnapPic, content));
                }
                // A picture counts only if its file exists right after PlayControl returns. A
                // missing file leaves that frame out of the result instead of failing.
                if (File.Exists(outFile))
                {
                    SplitThumbCacheManager.Add(key, outFile);
                    result[pos] = outFile;
                }
            }
            return result;
        }
    }
}
