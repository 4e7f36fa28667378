/*
 * Declares asynchronous access to stored materials by MaterialType: listing categories and models,
 * adding a batch, and fetching one model by ID or by name plus category. Every member returns a
 * Task for callers to await.
 */
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelneTro.Infrastructure.Interfaces
{
    public interface IMaterialManagementComponent
    {
        Task<IList<ICategory>> GetCategoriesAsync(MaterialType materialType);

        Task<IList<MaterialModel>> GetMaterialModelsAsync(MaterialType materialType);

        Task AddMaterialModelsAsync(MaterialType materialType, IList<MaterialModel> materialModels);

        Task<MaterialModel> GetMaterialModelsByIDAsync(MaterialType materialType, string materialID);

        Task<MaterialModel> GetMaterialModelsByNameAndCategoryAsync(MaterialType materialType, string materialName, string materialCategory);
     }
}
