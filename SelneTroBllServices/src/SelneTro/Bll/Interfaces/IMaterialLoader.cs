using SelneTro.Models;
using SelneTro.Models.Model.ResourceUpdateModels;
using System.Collections.Generic;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Reads materials of one type from a category folder or from catalogue entries.
    /// </summary>
    public interface IMaterialLoader
    {
        string MaterialTypeName { get; }

        IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath);

        IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates);

        MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null);

        void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath);
    }
}
