/*
 * Fills a material model for animation elements. ProcessingElementExtra reads frame count,
 * duration, size, thumbnail position, loop flag and file extension from the element's Extra map,
 * then sets SourceFileAddress and PreviewPath to the media file. ParseImage locates the element's
 * thumbnail image. ResolveMaterialResource only reports whether the file at SourceFileAddress
 * exists, so its answer depends on ProcessingElementExtra having set that path first.
 */
using System;
using System.IO;
using System.Linq;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Common.Base;
using SelneTro.Models.Model.EnumType;
using SelneTro.ElementsManager.Entities;
using Newtonsoft.Json;
using System.Xml.XPath;

namespace SelneTro.ElementsManager
{
    using Newtonsoft.Json;

    [Obsolete("请使用 SelneTro.ElementsManager.Repositories.ElementMaterialRepository")]
    public class AnimarionElementRepository : ElementRepository
    {
        /// <summary>
        /// Extra keys read by ProcessingElementExtra. Length and Duration must both be present
        /// before any of them is applied; Type, Position and Loop are optional.
        /// </summary>
        private const string Frame_Length_Key = "Length";
        private const string Element_Duration_Key = "Duration";
        private const string Element_Type_Key = "Type";
        private const string Element_Width_Key = "Width";
        private const string Element_Height_Key = "Height";
        private const string Element_ThumbPosition_Key = "Position";
        private const string Element_Loop_Key = "Loop";

        //默认填充的类型
        private const string Default_Element_Type = "webm";
        public override MaterialType Type
        {
            get
            {
                return MaterialType.Animation;
            }
        }

        public AnimarionElementRepository(ILog in_logger) : base(in_logger)
        {

        }


        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return File.Exists(materialModel.SourceFileAddress);
        }

        protected override string ParseImage(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                // Leading separators are stripped so Path.Combine treats the path as relative to
                // AppPath; a rooted value would replace AppPath entirely.
                string localfilepath = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                // Returns null when neither file exists or the folder is missing.
                if (!Directory.Exists(Path.Combine(PathUtils.AppPath, localfilepath)))
                    return null;
                // Whichever matching file GetFiles returns first wins, so a .png is not preferred
                // over a .jpg.
                return Directory.GetFiles(Path.Combine(PathUtils.AppPath, localfilepath))
                     .FirstOrDefault(t => Path.GetFileName(t) == $"{ elementEntity}.png" || Path.GetFileName(t) == $"{ elementEntity}.jpg");
            }
            else
            {
                // Remote elements are expected at images/<ID>.png under the local config folder;
                // this path is not checked for existence.
                return Path.Combine(PathUtils.LocalConfigsPath, "images", $"{elementEntity.ID}.png");
            }
        }

        /// <summary>
        /// 动画素材processing
        /// </summary>
        /// <param name="element"></param>
        /// <param name="materialModel"></param>
        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // This default is kept when Extra lacks Length or Duration, or when Length is not an
            // integer: MaterialPath/DisplayName.webm.
            string sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".webm");
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Frame_Length_Key)
                && element.Extra.ContainsKey(Element_Duration_Key))
            {
                if (Int32.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out var fpsLength))
                {
                    materialModel.FpsLength = fpsLength;
                    materialModel.Duration = element.Extra[Element_Duration_Key]?.ToString();
                    // Width and Height are required once Length parses. A missing key throws
                    // KeyNotFoundException and a non-numeric value throws FormatException, ending
                    // the method.
                    materialModel.Width = Int32.Parse(element.Extra[Element_Width_Key].ToString());
                    materialModel.Height = Int32.Parse(element.Extra[Element_Height_Key].ToString());
                    if (element.Extra.ContainsKey(Element_ThumbPosition_Key)) materialModel.ThumbPosition =
                            Int32.Parse(element.Extra[Element_ThumbPosition_Key].ToString());
                    if (element.Extra.ContainsKey(Element_Loop_Key)) materialModel.Loop = Boolean.Parse(element.Extra[Element_Loop_Key].ToString());

                    // Example: Extra Type "gif" on a local element with display name Wave gives
                    // MaterialPath/Wave.gif; without Type the file stays Wave.webm.
                    var file_type = Default_Element_Type;
                    if (element.Extra.ContainsKey(Element_Type_Key))
                    {
                        file_type = element.Extra[Element_Type_Key].ToString();
                    }

                    if (element.IsLocalElement)
                    {
                        sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + $".{file_type}");
                    }
                    else
                    {
                        // Remote elements resolve inside a folder named by the element ID under
                        // LocalConfigsPath.
                        sourceFileAddress = Path.Combine(Path.Combine(PathUtils.LocalConfigsPath, element.ID.ToString()), $"{element}.{file_type}");
                    }
                }
            }
            //動畫以webm播放
            materialModel.SourceFileAddress = sourceFileAddress;
            materialModel.PreviewPath = sourceFileAddress;

            return true;
        }
    }
}
