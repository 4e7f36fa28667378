/*
 * Contract for services that change filters on the timeline. A filter can be placed in three ways,
 * each under a parent ID: by clip ID, by clip index, or by an in/out range on a track. Filters can
 * also be deleted one at a time or in a batch, and updated.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Adds, removes and updates filters (effects, text, titles, animations) on the timeline.
    /// </summary>
    public interface IFilter : IOperitional
    {
        Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentID);

        Task<AddFilterContent> AddFilterAsync(int clipIndex, MaterialModel data, string parentID);

        Task<AddFilterContent> AddFilterAsync(string inVal, string outVal, MaterialModel data, string trackID, string parentId);

        Task<bool> DeleteFilterAsync(string id);

        Task<bool> DeleteFiltersAsync(List<string> filterIDs);

        /// <summary>
        /// The predicate picks the filters. The update action receives two AddFilterContent values,
        /// and upValue is passed alongside; how they combine is up to the implementation.
        /// </summary>
        Task UpdateFilterAsync(Func<AddFilterContent, bool> predicate, Action<AddFilterContent, AddFilterContent> update, AddFilterContent upValue);
    }
}
