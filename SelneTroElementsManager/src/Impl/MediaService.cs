/*
 * Keeps the user's imported media list in MediaData.dat under the material cache folder, using the
 * XML serializer. LoadData drops entries whose source file or thumbnail no longer exists, or whose
 * preview or thumbnail points at a "not found" placeholder image. Before that check it re-points
 * missing music thumbnails into the application images folder. GetMaterialCategorys returns a
 * fixed set of four categories.
 */
namespace SelneTro.ElementsManager.Impl
{
    using Common.Base;
    using Common.Factory;
    using Common.Model;
    using ITF;
    using Models;
    using Models.Interfaces;
    using Models.CustomerListBoxModel;
    using System.Collections.Generic;
    using System.IO;
    using Common.Utls;
    public class MediaService : IMediaService
    {
        private ILog m_logger;
        public MediaService(ILog in_logger)
        {
            m_logger = in_logger;
        }
        /// <summary>
        /// Deleting the cache file makes the next LoadData return null.
        /// </summary>
        public void Clear()
        {
            if (File.Exists(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat")))
            {
                File.Delete(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));
            }
        }

        /// <summary>
        /// Returns null when no serializer is available or the file yields a null or empty list. It
        /// returns an empty list, not null, when every entry is filtered out.
        /// </summary>
        public List<MaterialModel> LoadData()
        {
            
            ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XMLSerializer, m_logger);
            if (serializer == null)
                return null;

            List<MaterialModel> items = serializer.DeSerialize<List<MaterialModel>>(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));
            if (items == null || items.Count == 0)
                return null;

            List<MaterialModel> materialList = new List<MaterialModel>();
            foreach (var m in items)
            {
                if (File.Exists(m.SourceFileAddress))
                {
                    if (m._Type == MaterialType.MusicModel)
                    {
                        // Runs before the thumbnail check so a moved music thumbnail can still
                        // pass it.
                        InitMusicIconImage(m);
                    }
                    if (File.Exists(m.ThumImagePath))
                    {
                        if (!this.IsCheckImageNotFound(m))
                        {
                            materialList.Add(m);
                        }                     
                    }
                }
            }

            return materialList;
        }
        /// <summary>
        /// True means a placeholder image. Matching is case-sensitive on backslash paths, and since
        /// IndexOf must exceed 0, a path that begins with the marker is not matched.
        /// </summary>
        bool IsCheckImageNotFound(MaterialModel modelItem)
        {
            if (modelItem == null) { return false; }
            if (modelItem.PreviewPath != null)
            {
                if (modelItem.PreviewPath.IndexOf("Images\\not found.png") > 0)
                {
                    return true;
                }
            }
            if (modelItem.ThumImagePath != null)
            {
                if (modelItem.ThumImagePath.IndexOf("Images\\not found.png") > 0)
                {
                    return true;
                }
                if (modelItem.ThumImagePath.IndexOf("Images\\audio not found.png") > 0)//规避音频没有actualImagePath的问题
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps the last folder name and file name but moves them under PathUtils.ImagesAppPath.
        /// For example, ...\Images\Audio\song.png becomes ImagesAppPath\Audio\song.png.
        /// </summary>
        void InitMusicIconImage(MaterialModel model)
        {
            if (model._Type == MaterialType.MusicModel && !File.Exists(model.ThumImagePath))
            {
                FileInfo fInfo = new FileInfo(model.ThumImagePath);
                model.ThumImagePath = Path.Combine(PathUtils.ImagesAppPath, fInfo.Directory.Name, fInfo.Name);
            }
        }
        /// <summary>
        /// 保存所有数据
        /// </summary>
        public bool SaveData(List<MaterialModel> data)
        {
            // A null or empty list returns false and leaves the old file untouched, so saving an
            // empty list does not clear the cache; Clear does that. The folder is created when
            // missing.
            bool success = false;

            if (data == null || data.Count == 0)
                return success;

            if (!Directory.Exists(PathUtils.MaterialCachePath))
                Directory.CreateDirectory(PathUtils.MaterialCachePath);

            ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XMLSerializer, m_logger);
            if (serializer == null)
                return success;

            success = serializer.Serialize(data, Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));
            return success;
        }

        /// <summary>
        /// Returns a new list of four categories on each call. The second argument is true only for
        /// My Album, and the third numbers the categories 1 to 4. Each carries its own translation
        /// key.
        /// </summary>
        public List<ICategory> GetMaterialCategorys()
        {
            return new List<ICategory>()
            {
                new MaterialModelCategory("My Album", true, 1, string.Empty, 0, false)
                {
                    TranslationKey = "MaterialModule_Category_My_Album"
                },
                new MaterialModelCategory("Videos", false, 2, string.Empty, 0, false)
                {
                    TranslationKey = "MaterialModule_Category_Videos"
                },
                new MaterialModelCategory("Music", false, 3, string.Empty, 0, false)
                {
                    TranslationKey = "MaterialModule_Category_Music"
                },
                new MaterialModelCategory("Pictures", false, 4, string.Empty, 0, false)
                {
                    TranslationKey = "MaterialModule_Category_Pictures"
                }

            };

        }


    }
}
