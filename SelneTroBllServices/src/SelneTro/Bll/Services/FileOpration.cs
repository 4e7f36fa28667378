/*
 * Static facade over a single FileOprationImpl shared by the whole process. The first call to any
 * method builds it with the application logger, an FFmpegRunner and an IPCContainer, and later
 * calls reuse it. The methods only forward file dialogs, material import and property reads to
 * that instance.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Communication;
using SelneTro.Communication.ITF;
using SelneTro.FFmpeg.ITF;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Static entry to the one FileOprationImpl of the application (ffmpeg program, engine
    /// builder services through IPCContainer).
    /// </summary>
    public static class FileOpration
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first calls still build
        /// only one instance.
        /// </summary>
        private static readonly Lazy<FileOprationImpl> m_impl = new Lazy<FileOprationImpl>(() =>
            new FileOprationImpl(SingletonBase<SolreVioLoger>.Instance, new FFmpegRunner(), new IPCContainer()));

        public static HashSet<string> ImageTypeList
        {
            // Reads a static set of FileOprationImpl directly, so it never forces creation of the
            // shared instance.
            get { return FileOprationImpl._ImageTypeList; }
        }

        public static List<string> GetFiles(bool isMultiselect = true)
        {
            return m_impl.Value.GetFiles(isMultiselect);
        }

        public static List<string> GetOnlyAudioFiles(bool isMultiselect = true)
        {
            return m_impl.Value.GetOnlyAudioFiles(isMultiselect);
        }

        public static List<string> GetFilesWithoutAudioAndGif(bool isMultiselect = true)
        {
            return m_impl.Value.GetFilesWithoutAudioAndGif(isMultiselect);
        }

        public static List<string> GetFilesWithoutAudioAndGifAndTif(bool isMultiselect = true)
        {
            return m_impl.Value.GetFilesWithoutAudioAndGifAndTif(isMultiselect);
        }

        public static List<string> GetFilesByCommDialog(string nameFilter, bool isMultiselect)
        {
            return m_impl.Value.GetFilesByCommDialog(nameFilter, isMultiselect);
        }

        public static string SaveFileByCommDialog(string initialDirectory, string nameFilter, string title, string exportName = null, string defaultExt = null)
        {
            return m_impl.Value.SaveFileByCommDialog(initialDirectory, nameFilter, title, exportName, defaultExt);
        }

        public static MaterialModel GetModelByFileImport(string filePath, IThumb thumbService, int position = 0)
        {
            return m_impl.Value.GetModelByFileImport(filePath, thumbService, position);
        }

        public static PropertiesInfo GetVideoProperties(string filePath, string outFile, int position = 0)
        {
            return m_impl.Value.GetVideoProperties(filePath, outFile, position);
        }

        /// <summary>
        /// Asks the engine context given (its builder port) for the file's properties.
        /// </summary>
        public static PropertiesInfo GetProperties(ISelneTroClient client, string filePath, string outFile)
        {
            // Scans the EPort values in declaration order for the one whose IPCContainer client is
            // the given client. If none matches, FirstOrDefault gives the default EPort value and
            // the request goes to that port.
            EPort port = Enum.GetValues(typeof(EPort)).Cast<EPort>().FirstOrDefault(p => IPCContainer.ClientOf(p) == client);
            return m_impl.Value.GetProperties(port, filePath, outFile);
        }
    }
}
