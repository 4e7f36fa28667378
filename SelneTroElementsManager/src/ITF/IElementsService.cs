/*
 * Contract for the per-type online material catalogs. It covers fetching version and trending data
 * from a URL, loading one resource type's categories and materials, resolving a material's
 * resources, and downloading a material with progress reports and cancellation.
 */
using SelneTro.Common.WebService;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelneTro.ElementsManager.ITF
{
    /// <summary>
    /// The per-type online material catalogs.
    /// </summary>
    public interface IElementsService
    {
        Task InitiateOnlineVersion(string url, string app_version);

        /// <summary>
        /// Item1 holds the categories and Item2 the materials of the requested type.
        /// </summary>
        Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes materialType);

        bool ResolveMaterialResource(MaterialModel materialModel, ResourceTypes materialType);

        /// <summary>
        /// The token defaults to none, so a call without it cannot be cancelled.
        /// </summary>
        Task<bool> DownLoadAsync(IWebService webService, MaterialModel material, Action<int, int> progressAction, CancellationToken token = default(CancellationToken));

        Task InitOnlineTrendingConfig(string url, string app_version);
    }
}
