/*
 * Declares file handling for media materials: supported video, image and audio extension sets,
 * open and save dialog helpers that return selected paths, reading properties and frame pictures
 * from files, and building MaterialModel objects and preview paths from an imported file with an
 * IThumb service. Several members come as overloads, including EPort variants for properties and
 * for grabbing a frame.
 */
using SelneTro.Communication;
using SelneTro.Models;
using SelneTro.Models.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelneTro.Infrastructure.Interfaces
{
    public interface IFileOpration
    {     
        /// <summary>
        /// Get-only, so callers can change the list's contents but cannot assign a new list.
        /// </summary>
        List<MaterialModel> materialList { get; }

        /// <summary>
        /// 视频支持的文件尾缀
        /// </summary>
        HashSet<string> VideoTypeList { get; }

        /// <summary>
        /// 图片支持的尾缀
        /// </summary>
        HashSet<string> ImageTypeList { get; }

        /// <summary>
        /// 音频支持的尾缀
        /// </summary>
        HashSet<string> AudioTypeList { get; }

        /// <summary>
        /// 获取音频和视频时间轴数据
        /// </summary>
        /// <param name="audioFile"></param>
        /// <param name="videoFile"></param>
        /// <param name="Num"></param>
        /// <param name="outFilePath"></param>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        bool GetAudioImageData(string audioFile, string audioDataFile);

        string GetFilter();

        string GetFilterWithoutAudio();

        string GetFilterWithoutAudioAndGif();

        /// <summary>
        /// This and the following pickers that take isMultiselect default it to true, so omitting
        /// it allows several selections.
        /// </summary>
        List<String> GetFiles(bool isMultiselect = true);

        List<String> GetErrorFormatFiles();

        List<String> GetOnlyAudioFiles(bool isMultiselect = true);

        List<String> GetFilesWithoutAudio(bool isMultiselect = true);

        List<String> GetFilesWithoutAudioAndGif(bool isMultiselect = true);

        List<String> GetFilesWithoutAudioAndGifAndTif(bool isMultiselect = true);

        /// <summary>
        /// Unlike those pickers, the filter is passed in and isMultiselect has no default.
        /// </summary>
        List<String> GetFilesByCommDialog(string nameFilter, bool isMultiselect);

        /// <summary>
        /// Returns one path, not a list; exportName and defaultExt may be omitted and are then
        /// null.
        /// </summary>
        string SaveFileByCommDialog(string initialDirectory, string nameFilter, string title, string exportName = null, string defaultExt = null);     

        List<MaterialModel> GetFilesPath();

        /// <summary>
        /// 读取素材的相关信息
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="isFilter"></param>
        void ReadFilesInfo(List<string> paths = null);

        PropertiesInfo GetProperties(string filePath, string outFile);

        /// <summary>
        /// Same result as the overload above with an EPort added; GetCurrentPicture below has the
        /// same pairing.
        /// </summary>
        PropertiesInfo GetProperties(EPort in_ePort, string filePath, string outFile);

        PropertiesInfo GetVideoProperties(string filePath, string outFile, int position = 0);

        PropertiesInfo GetImageProperties(string filePath);

        PropertiesInfo GetAudioProperties(string filePath);

        void GetCurrentPicture(string filePath, string outFile, int currentPos);

        /// <summary>
        /// Adds explicit width and height to the frame grab at currentPos.
        /// </summary>
        void GetCurrentPicture(string filePath, string outFile, int currentPos, int width, int height);

        void GetCurrentPicture(EPort in_ePort, string filePath, string outFile, int currentPos);

        /// <summary>
        /// 通过文件导入，获取文件模型
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        MaterialModel GetModelByFileImport(string filePath,IThumb ThumbService, int position = 0);

        /// <summary>
        /// 引擎返回相关预览路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="thumbImagePath"></param>
        /// <returns></returns>
        string GetPicturePreviewPath(string filePath, IThumb ThumbService,out string thumbImagePath);
        
        void Clear();
        string ToUTF8(string content);
    }
}
