/*
 * A read-only ID with its list of IAction entries.
 */
using System.Collections.Generic;

namespace SelneTro.Models.Interfaces
{
    public interface IJsonObject
    {
        string ID { get; }
       List<IAction> Action { get; }
    }
}
