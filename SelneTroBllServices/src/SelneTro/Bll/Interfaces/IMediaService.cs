using SelneTro.Models;
using System.Collections.Generic;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// The cached media library list.
    /// </summary>
    public interface IMediaService
    {
        void Clear();

        List<MaterialModel> LoadData();

        bool SaveData(List<MaterialModel> data);
    }
}
