/*
 * Turns music files into MaterialModel entries, from a folder tree or from catalogue entries.
 * Every path ends in LoadSingleMaterial, which checks the file and has ReLoadSingleMaterial fill
 * the model. Length data come from a JSON .property file beside the track. When that file is
 * missing, the default engine context is asked and its answer is written there for the next load.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model;
using SelneTro.Models.Model.ResourceUpdateModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Music files of a folder (or of a catalogue entry's folder); their length comes from
    /// &lt;name&gt;.property beside the file, or from the engine, which is then written there.
    /// </summary>
    public class MusicLoader : IMaterialLoader
    {
        private readonly ISerializer _serilizer = SerializerFactory.GetSerilizer(SerializerProviderType.Json);

        public string MaterialTypeName
        {
            get { return MaterialType.Music.ToString(); }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            // The iterator is lazy: files are read only as the caller enumerates, and a missing
            // folder yields nothing.
            if (!Directory.Exists(folderPath))
                yield break;
            // All subfolders are searched, and files that are not audio by extension are skipped
            // before loading.
            foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories).Where(IsMusic))
            {
                MaterialModel model = LoadSingleMaterial(file);
                if (model != null)
                    yield return model;
            }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            if (clientCates == null)
                yield break;
            foreach (ClientCategoryFile cateElem in clientCates)
            {
                if (cateElem == null)
                    continue;
                // Old resources live under ConfigAppPath at RelativePath with '/' turned into '\'.
                // Other entries use CatePath as given.
                string catePath = cateElem.IsOldResource ? Path.Combine(PathUtils.ConfigAppPath, cateElem.RelativePath.Replace('/', '\\')) : cateElem.CatePath;
                MaterialModel model = LoadSingleMaterial(catePath, cateElem);
                if (model != null)
                    yield return model;
            }
        }

        /// <summary>
        /// singlePath is a music file, or a folder whose first music file is taken.
        /// </summary>
        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            if (Directory.Exists(singlePath))
                singlePath = Directory.GetFiles(singlePath).FirstOrDefault(IsMusic);
            if (string.IsNullOrEmpty(singlePath) || !File.Exists(singlePath))
                return null;

            var model = new MaterialModel()
            {
                ElementModel = clientElem
            };
            ReLoadSingleMaterial(model, singlePath);
            return model;
        }

        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
            if (materialModel == null || !File.Exists(singlePath))
                return;
            string fileName = Path.GetFileNameWithoutExtension(singlePath);
            PropertiesInfo properties = null;
            string propFile = Path.Combine(Path.GetDirectoryName(singlePath), fileName + ".property");
            if (File.Exists(propFile))
            {
                properties = _serilizer?.DeSerialize<PropertiesInfo>(propFile);
            }
            else
            {
                // The result is written only when the engine returned properties, so a failed read
                // is tried again on the next load.
                properties = FileOpration.GetProperties(SelneTroClient.DefaultContext, singlePath, string.Empty);
                if (properties != null)
                    _serilizer?.Serialize(properties, propFile);
            }

            // The ID is the MD5 of the full path, so the same file at another path counts as a
            // different material.
            materialModel.ID = MD5Utl.GetMD5String(singlePath);
            materialModel.Category = MediaType.Music;
            materialModel.DisplayName = fileName;
            materialModel.FileName = Path.GetFileName(singlePath);
            materialModel.FileFormat = Path.GetExtension(singlePath);
            materialModel.ThumImagePath = Path.Combine(PathUtils.AppPath, @"Images\defult\music-icon.png");
            materialModel.SourceFileAddress = singlePath;
            materialModel.PreviewPath = singlePath;
            materialModel._Type = MaterialType.Music;
            materialModel.IsDownload = true;
            materialModel.IsSystem = true;
            // Without audio properties, FpsLength and Duration keep their earlier values.
            if (properties?.Audio != null)
            {
                materialModel.FpsLength = properties.Audio.Length;
                materialModel.Duration = properties.Audio.Time;
            }
        }

        private static bool IsMusic(string file)
        {
            // The extension, dot included, is lowercased before the lookup, so the file's letter
            // case does not matter.
            return FileOprationImpl._AudioTypeList.Contains(Path.GetExtension(file).ToLower());
        }
    }
}
