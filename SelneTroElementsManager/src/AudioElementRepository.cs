/*
 * Supplies audio materials to the shared repository pipeline. Every element gets the same bundled
 * music icon as its thumbnail, and the element's Extra data decides which audio file becomes both
 * source and preview. A material counts as resolved only when that file exists. The base class
 * runs ProcessingElementExtra before ResolveMaterialResource, so the existence check sees the path
 * chosen there.
 */
using SelneTro.ElementsManager.Entities;
using SelneTro.Common.Utls;
using SelneTro.Common.Base;
using SelneTro.Models;
using System.IO;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 背景音乐仓库
    /// </summary>
    [System.Obsolete("请使用 SelneTro.ElementsManager.Repositories.MediaMaterialRepository")]
    public class AudioElementRepository : ElementRepository
    {
        /// <summary>
        /// 音乐长度
        /// </summary>
        private const string Frame_Length_Key = "Length";
        /// <summary>
        /// 音乐时长
        /// </summary>
        private const string Music_Duration_Key = "Duration";
        /// <summary>
        /// 音乐类型
        /// </summary>
        private const string Music_Type_Key = "Type";

        /// <summary>
        /// 默认音乐类型
        /// </summary>
        private const string Default_Music_Type = "mp3";

        /// <summary>
        /// 实现类型
        /// </summary>
        public override MaterialType Type => MaterialType.Audio;

        public AudioElementRepository(ILog in_logger) : base(in_logger)
        {

        }

        /// <summary>
        /// 解析素材资源
        /// </summary>
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // Reads the path that ProcessingElementExtra stored. On a model that skipped that
            // step, it checks whatever SourceFileAddress already holds.
            return File.Exists(materialModel.SourceFileAddress);
        }

        /// <summary>
        /// 解析预览图
        /// </summary>
        protected override string ParseImage(ElementEntity elementEntity)
        {
            // Every element gets this same icon, so the base CreateMaterial rejects an audio
            // element only when this bundled file is missing.
            return Path.Combine(PathUtils.AppPath, @"Images\defult\music-icon.png");
        }

        /// <summary>
        /// 处理素材文件中Extra字段
        /// </summary>
        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // This default applies to local elements and to any element whose Extra lacks a
            // parsable Length and a Duration entry. It is the material folder plus the display
            // name with a fixed .mp3 extension, whatever Type says.
            string sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".mp3");

            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Frame_Length_Key)
                && element.Extra.ContainsKey(Music_Duration_Key))
            {
                int frameLength;
                // A Length that does not parse as an int leaves both FpsLength and Duration
                // untouched and keeps the default path.
                if (int.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out frameLength))
                {
                    materialModel.FpsLength = frameLength;
                    materialModel.Duration = element.Extra[Music_Duration_Key]?.ToString();

                    string musicType = Default_Music_Type;
                    if (element.Extra.ContainsKey(Music_Type_Key))
                    {
                        musicType = element.Extra[Music_Type_Key].ToString();
                    }
                    //非本地素材，播放地址在本地缓存中的webConfigs
                    if (!element.IsLocalElement)
                    {
                        // Remote audio sits in a per-element folder, named with the element text
                        // that CreateMaterial also used for DisplayName. Example: ID g, text Rain
                        // and Type wav give LocalConfigsPath\g\Rain.wav.
                        sourceFileAddress = Path.Combine(Path.Combine(PathUtils.LocalConfigsPath, element.ID.ToString()), $"{element}.{musicType}");
                    }
                }
            }
            materialModel.SourceFileAddress = sourceFileAddress;
            materialModel.PreviewPath = sourceFileAddress;
            // Always true, so every audio model reaching this step goes on to resource resolution
            // and into the adapter result.
            return true;
        }
    }
}
