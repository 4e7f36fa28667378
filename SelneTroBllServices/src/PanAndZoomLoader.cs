/*
 * Builds PanAndZoom MaterialModel objects from folders on disk. Both LoadMultipleMaterial
 * overloads choose candidate folders, either every nested subdirectory of a root or the paths
 * behind category entries, and pass each one to LoadSingleMaterial, dropping null results.
 * LoadSingleMaterial picks a thumbnail, reads the first XML file's effect name and properties, and
 * returns a downloaded model; a folder with an image but no XML gives an undownloaded model
 * instead. ReLoadSingleMaterial repeats the same steps but overwrites an existing model, and
 * returns without changes where LoadSingleMaterial would return null.
 */
using SelneTro.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Xml.Linq;
using SelneTro.Bll.Interfaces;
using SelneTro.Models.Model.ResourceUpdateModels;
using SelneTro.Common.Utls;

namespace SelneTro.Bll.Services
{
    public class PanAndZoomLoader : IMaterialLoader
    {
        public PanAndZoomLoader()
        {
            // The name is computed once from the enum value, and MaterialTypeName returns this
            // cached string.
            _materialTypeName = MaterialType.PanAndZoom.ToString();
        }

        private string _materialTypeName;
        public string MaterialTypeName
        {
            get
            {
                return _materialTypeName;
            }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            // This is an iterator, so the existence check and the directory scan run only when
            // enumeration starts, not when the method is called.
            if (!Directory.Exists(folderPath)) yield break;
            // AllDirectories includes intermediate folders that hold only subfolders; those give
            // null from LoadSingleMaterial and are skipped. The root folder itself is never tried.
            var childrenDirPaths = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
            foreach (var childDirPath in childrenDirPaths)
            {
                var materialModel = LoadSingleMaterial(childDirPath);
                if (materialModel != null)
                    yield return materialModel;
            }
        }

        /// <summary>
        /// A null entry is skipped. An old resource takes precedence and is resolved under the
        /// configured app path, with forward slashes turned into backslashes; any other entry is
        /// used only once its download state is Downloaded.
        /// </summary>
        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            foreach (var elem in clientCates)
            {
                string singlePath = null;
                if (elem != null && elem.IsOldResource)
                {
                    singlePath = Path.Combine(PathUtils.ConfigAppPath, elem.RelativePath.Replace('/','\\'));
                }
                else if (elem != null && elem.SurfaceDnldState == DownloadStates.Downloaded)
                {
                    singlePath = elem.CatePath;
                }
                else { continue; }

                if (Directory.Exists(singlePath))
                {
                    // The entry is passed along so its Title and SurfaceStorePath can be used for
                    // naming and as a thumbnail fallback.
                    var materialModel = LoadSingleMaterial(singlePath, elem);
                    if (materialModel != null)
                        yield return materialModel;
                }
            }
        }

        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            if (!Directory.Exists(singlePath)) return null;

            string[] imagePaths = Directory.GetFiles(singlePath, "*.png");

            // PNG files are preferred, and JPG files are searched only when the folder has no PNG
            // at all.
            if (imagePaths == null || imagePaths.Length == 0)
                imagePaths = Directory.GetFiles(singlePath, "*.jpg");

            if (imagePaths.Length == 0)
            {
                // When the folder has no image, the entry's stored surface file stands in as the
                // thumbnail, but only if that file exists.
                if (clientElem != null &&
                    !string.IsNullOrEmpty(clientElem.SurfaceStorePath) &&
                    File.Exists(clientElem.SurfaceStorePath))
                {
                    imagePaths = new string[] { clientElem.SurfaceStorePath };
                }
                else
                    return null;
            }

            // Without an entry, the display name is the image's folder and the category is the
            // folder above it: for ".../Zoom/Slow/a.png", DisplayName is "Slow" and Category is
            // "Zoom".
            var cateName = clientElem == null ? Directory.GetParent(imagePaths[0]).Name : clientElem.Title;
            var parentName = Directory.GetParent(singlePath).Name;
            string[] editPaths = Directory.GetFiles(singlePath, "*.xml");
            // An image without XML still produces a listed model, marked undownloaded with an
            // empty effect, so it can be shown before its content arrives.
            if (editPaths.Length == 0)
                return new MaterialModel
                {
                    Category = parentName,
                    DisplayName = cateName,
                    EffectJson = new Dictionary<string, string>(),
                    EffectName = "",
                    ThumImagePath = imagePaths[0],
                    IsAdded = false,
                    IsDownload = false,
                    PreviewPath = "",
                    _Type = MaterialType.PanAndZoom,
                    SourceFileAddress = "",
                    DnldState = DownloadStates.Undownload,
                    ElementModel = clientElem,
                };
            string[] videoPaths = Directory.GetFiles(singlePath, "*.mmp");
            // When no .mmp exists, the preview path is derived from the XML path without checking
            // that the file exists. Replace affects every ".xml" in the path, not only the
            // extension.
            if (videoPaths.Length == 0)
                videoPaths = new string[] { editPaths[0].Replace(".xml", ".mmp") };

            // The effect element is looked up as a child of the XML root. Malformed XML makes Load
            // throw to the caller, while a missing effect element or name attribute gives null.
            var element = XElement.Load(editPaths[0]).XPathSelectElement("effect");
            if (element == null) return null;
            var attrEffect = element.Attribute("name");
            if (attrEffect == null) return null;

            var effect = attrEffect.Value.Trim();
           
            var propertyElems = element.XPathSelectElements("property");
            Dictionary<string, string> propertyMaps = new Dictionary<string, string>();
            if (propertyElems != null)
            {
                foreach (var pElem in propertyElems)
                {
                    var attrName = pElem.Attribute("name");
                    if (attrName != null)
                    {
                        // Properties without a name are ignored, values are trimmed, and a
                        // repeated name keeps the last value.
                        propertyMaps[attrName.Value.Trim()] = pElem.Value.Trim();
                    }
                }
            }

            return new MaterialModel
            {
                Category = parentName,
                DisplayName = cateName,
                EffectJson = propertyMaps,
                EffectName = effect,
                ThumImagePath = imagePaths[0],
                IsAdded = false,
                IsDownload = true,
                PreviewPath = videoPaths[0],
                _Type = MaterialType.PanAndZoom,
                SourceFileAddress = editPaths[0],
                DnldState = DownloadStates.Downloaded,
                ElementModel = clientElem,
            };
        }

        /// <summary>
        /// The steps match LoadSingleMaterial, but the given model is updated in place. Each early
        /// return leaves it exactly as it was, so callers cannot tell a skipped reload from a
        /// successful one.
        /// </summary>
        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
            if (!Directory.Exists(singlePath)) return;

            // The thumbnail fallback and the display name come from the entry already attached to
            // the model.
            var clientElem = materialModel.ElementModel;

            string[] imagePaths = Directory.GetFiles(singlePath, "*.png");

            if (imagePaths == null || imagePaths.Length == 0)
                imagePaths = Directory.GetFiles(singlePath, "*.jpg");

            if (imagePaths.Length == 0)
            {
                if (clientElem != null &&
                    !string.IsNullOrEmpty(clientElem.SurfaceStorePath) &&
                    File.Exists(clientElem.SurfaceStorePath))
                {
                    imagePaths = new string[] { clientElem.SurfaceStorePath };
                }
                else
                    return;
            }

            var cateName = clientElem == null ? Directory.GetParent(imagePaths[0]).Name : clientElem.Title;
            var parentName = Directory.GetParent(singlePath).Name;
            string[] editPaths = Directory.GetFiles(singlePath, "*.xml");
            if (editPaths.Length == 0)
            {
                // As in the load path, an image without XML resets the model to an undownloaded
                // state.
                materialModel.Category = parentName;
                materialModel.DisplayName = cateName;
                materialModel.EffectJson = new Dictionary<string, string>();
                materialModel.EffectName = "";
                materialModel.ThumImagePath = imagePaths[0];
                materialModel.IsAdded = false;
                materialModel.IsDownload = false;
                materialModel.PreviewPath = "";
                materialModel._Type = MaterialType.PanAndZoom;
                materialModel.SourceFileAddress = "";
                materialModel.DnldState = DownloadStates.Undownload;
                materialModel.ElementModel = clientElem;
                return;
            }
            string[] videoPaths = Directory.GetFiles(singlePath, "*.mmp");
            if (videoPaths.Length == 0)
                videoPaths = new string[] { editPaths[0].Replace(".xml", ".mmp") };

            var element = XElement.Load(editPaths[0]).XPathSelectElement("effect");
            if (element == null) return;
            var attrEffect = element.Attribute("name"); if (attrEffect == null) return;
            var effect = attrEffect.Value.Trim();

            var propertyElems = element.XPathSelectElements("property");
            Dictionary<string, string> propertyMaps = new Dictionary<string, string>();
            if (propertyElems != null)
            {
                foreach (var pElem in propertyElems)
                {
                    var attrName = pElem.Attribute("name");
                    if (attrName != null)
                    {
                        propertyMaps[attrName.Value.Trim()] = pElem.Value.Trim();
                    }
                }
            }
            // All fields are overwritten only after the XML has been parsed successfully, so a
            // partial update never happens.
            materialModel.Category = parentName;
            materialModel.DisplayName = cateName;
            materialModel.EffectJson = propertyMaps;
            materialModel.EffectName = effect;
            materialModel.ThumImagePath = imagePaths[0];
            materialModel.IsDownload = true;
            materialModel.IsAdded = false;
            materialModel.PreviewPath = videoPaths[0];
            materialModel._Type = MaterialType.PanAndZoom;
            materialModel.SourceFileAddress = editPaths[0];
            materialModel.DnldState = DownloadStates.Downloaded;
            materialModel.ElementModel = clientElem;
        }
    }
}
