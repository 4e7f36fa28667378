/*
 * Keeps a list of MaterialModel in one cache file, MediaData.dat, in the material cache folder,
 * using the serializer the factory returns for QuartzBinaryFormatter. SaveData writes the whole
 * list. LoadData reads it back, keeping only entries whose source and thumbnail files still exist.
 * Clear deletes the file.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.Bll.Services
{
    public class MediaService : IMediaService
    {
        #region Public Methods

        /// <summary>
        /// Clear the all data.
        /// </summary>
        public void Clear()
        {
            // When the file is absent nothing happens, so Clear can be called repeatedly.
            if (File.Exists(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat")))
            {
                File.Delete(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));
            }
        }

        /// <summary>
        /// Load video preview data
        /// </summary>
        /// <returns></returns>
        public List<MaterialModel> LoadData()
        {
            var serializer = SerializerFactory.GetSerilizer(SerializerProviderType.QuartzBinaryFormatter);
            if (serializer == null)
                return null;

            var data = serializer.DeSerialize<List<MaterialModel>>(Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));
            if (data == null || data.Count == 0)
                return null;

            // Entries whose source or thumbnail file is gone are left out of the result but stay
            // in the cache file until the next SaveData overwrites it.
            var newData = data.Where(d => File.Exists(d.SourceFileAddress) && File.Exists(d.ThumImagePath));
            // An empty result is returned as null rather than an empty list, so callers must check
            // for null.
            if (newData == null || newData.Count() == 0)
                return null;

            return newData.ToList();
        }

        /// <summary>
        /// Saves the data to the cache file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public bool SaveData(List<MaterialModel> data)
        {

            bool rtn = false;
            // A null or empty list is not written, so an existing cache file stays unchanged and
            // the method returns false.
            if (data == null || data.Count == 0)
                return rtn;

            // The folder is created first so the serializer can write the file on first use.
            if (!Directory.Exists(PathUtils.MaterialCachePath))
                Directory.CreateDirectory(PathUtils.MaterialCachePath);

            var serializer = SerializerFactory.GetSerilizer(SerializerProviderType.QuartzBinaryFormatter);
            if (serializer == null)
                return rtn;

            rtn = serializer.Serialize(data, Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat"));

            return rtn;
        }
        #endregion
    }
}
