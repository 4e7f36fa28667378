/*
 * Contract for editing clips of the main video track: add, insert at an index, move, delete,
 * update and look up, each clip described by a ContentBase. BeginInsertMedia and EndInsertMedia
 * split an insertion into two calls, and the second call takes a callback.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Edits the clips of the main video track.
    /// </summary>
    public interface IMediaOperational : IOperitional
    {
        Task<ContentBase> AddMediaAsync(MaterialModel data);

        Task<ContentBase> InsertMediaAsync(MaterialModel data, int index);

        /// <summary>
        /// A move takes both indices, plus the moved clip and the clips before the source and
        /// destination positions.
        /// </summary>
        Task<bool> ChangeMediaIndexAsync(int sourceIndex, int destIndex, AddClipContent sourceClip, AddClipContent sourceClipPre, AddClipContent destClipPre);

        Task<bool> DeleteMediaAsync(string id);

        bool DeleteMedias(List<string> ids);

        Task UpdateMediaAsync(Func<ContentBase, bool> predicate, Action<ContentBase, ContentBase> update, ContentBase upValue);

        List<ContentBase> FindMedias(Func<ContentBase, bool> predicate);

        ContentBase FindMediaByID(string id);

        ContentBase BeginInsertMedia(MaterialModel data, int index);

        void EndInsertMedia(Action callBack);
    }
}
