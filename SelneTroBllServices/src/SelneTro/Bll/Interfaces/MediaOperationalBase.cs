/*
 * Template for clip services. Each public IMediaOperational method forwards directly to a
 * protected abstract Core method, so a service writes the Core methods and callers use only the
 * public ones. The forwarding adds no checks, logging or locking: arguments, nulls and exceptions
 * reach the Core method unchanged. BeginInsertMedia and EndInsertMedia stay public abstract and
 * are implemented directly. Derived classes supply Data, Loger and Transmitter, and Log writes
 * through Loger, doing nothing while it is null.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Base of the clip services: the public operations run the Core methods a service writes.
    /// </summary>
    public abstract class MediaOperationalBase : IMediaOperational
    {
        public abstract IOperatorData Data { get; }

        public abstract ILog Loger { get; }

        public abstract ICommunication Transmitter { get; }

        public Task<ContentBase> AddMediaAsync(MaterialModel data)
        {
            return AddMediaCore(data);
        }

        public Task<ContentBase> InsertMediaAsync(MaterialModel data, int index)
        {
            return InsertMediaCore(data, index);
        }

        public Task<bool> ChangeMediaIndexAsync(int sourceIndex, int destIndex, AddClipContent sourceClip, AddClipContent sourceClipPre, AddClipContent destClipPre)
        {
            return ChangeMediaIndexCore(sourceIndex, destIndex, sourceClip, sourceClipPre, destClipPre);
        }

        public Task<bool> DeleteMediaAsync(string id)
        {
            return DeleteMediaCore(id);
        }

        public bool DeleteMedias(List<string> ids)
        {
            // The synchronous bulk delete maps to DeleteMediaRange, and its bool comes back
            // unchanged.
            return DeleteMediaRange(ids);
        }

        public Task UpdateMediaAsync(Func<ContentBase, bool> predicate, Action<ContentBase, ContentBase> update, ContentBase upValue)
        {
            return UpdateMediaCore(predicate, update, upValue);
        }

        public List<ContentBase> FindMedias(Func<ContentBase, bool> predicate)
        {
            // Lookups are carried by FindAll and FindByID. What they give when nothing matches is
            // up to the service.
            return FindAll(predicate);
        }

        public ContentBase FindMediaByID(string id)
        {
            return FindByID(id);
        }

        public abstract ContentBase BeginInsertMedia(MaterialModel data, int index);

        public abstract void EndInsertMedia(Action callBack);

        /// <summary>
        /// Every edit ends in one of these methods, so behaviour changes belong in the derived
        /// service, not in the wrappers above.
        /// </summary>
        protected abstract Task<ContentBase> AddMediaCore(MaterialModel data);

        protected abstract Task<ContentBase> InsertMediaCore(MaterialModel data, int index);

        protected abstract Task<bool> ChangeMediaIndexCore(int sourceIndex, int destIndex, AddClipContent sourceClip, AddClipContent sourceClipPre, AddClipContent destClipPre);

        protected abstract Task<bool> DeleteMediaCore(string id);

        protected abstract bool DeleteMediaRange(List<string> ids);

        protected abstract List<ContentBase> FindAll(Func<ContentBase, bool> predicate);

        protected abstract ContentBase FindByID(string id);

        protected abstract Task UpdateMediaCore(Func<ContentBase, bool> predicate, Action<ContentBase, ContentBase> update, ContentBase upValue);

        protected void Log(LogType logType, string content, Exception ex = null)
        {
            Loger?.Log(logType, content, ex);
        }
    }
}
