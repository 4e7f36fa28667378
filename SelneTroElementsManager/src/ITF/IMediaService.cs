using SelneTro.Models;
using SelneTro.Models.Interfaces;
using System.Collections.Generic;

namespace SelneTro.ElementsManager.ITF
{
    /// <summary>
    /// The cached media library list and its categories.
    /// </summary>
    public interface IMediaService
    {
        void Clear();

        List<MaterialModel> LoadData();

        bool SaveData(List<MaterialModel> data);

        List<ICategory> GetMaterialCategorys();
    }
}
