/*
 * Gives filter services a default for every IFilter operation, so a service overrides only the
 * ones it supports. Each default finishes at once with null, false or a completed task, and
 * nothing is sent to the engine. Derived classes supply Data, Loger and Transmitter. WriteLog and
 * SendCommand go through the last two and do nothing while they are null.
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
    /// Base of the filter services: an operation a service does not override does nothing and
    /// returns null/false.
    /// </summary>
    public abstract class FilterBase : IFilter
    {
        public abstract IOperatorData Data { get; }

        public abstract ILog Loger { get; }

        public abstract ICommunication Transmitter { get; }

        public virtual Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentID)
        {
            // Callers must treat a null AddFilterContent as no filter added.
            return Task.FromResult<AddFilterContent>(null);
        }

        public virtual Task<AddFilterContent> AddFilterAsync(int clipIndex, MaterialModel data, string parentID)
        {
            return Task.FromResult<AddFilterContent>(null);
        }

        public virtual Task<AddFilterContent> AddFilterAsync(string inVal, string outVal, MaterialModel data, string trackID, string parentId)
        {
            return Task.FromResult<AddFilterContent>(null);
        }

        public virtual Task<bool> DeleteFilterAsync(string id)
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> DeleteFiltersAsync(List<string> filterIDs)
        {
            return Task.FromResult(false);
        }

        public virtual Task UpdateFilterAsync(Func<AddFilterContent, bool> predicate, Action<AddFilterContent, AddFilterContent> update, AddFilterContent upValue)
        {
            // Task.FromResult(0) is an already completed Task, so awaiting the default update
            // returns immediately.
            return Task.FromResult(0);
        }

        protected void WriteLog(LogType logType, string content, Exception ex = null)
        {
            // With no logger the message is dropped instead of throwing.
            Loger?.Log(logType, content, ex);
        }

        protected void SendCommand(string command)
        {
            Transmitter?.SendContent(command);
        }
    }
}
