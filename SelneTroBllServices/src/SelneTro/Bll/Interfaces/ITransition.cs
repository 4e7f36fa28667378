/*
 * Contract for transitions joining two clips given by ID, with a type, a material and a length
 * tranTime. It does not extend IOperitional and exposes only Transmitter.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using System.Threading.Tasks;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Adds and removes transitions between two clips.
    /// </summary>
    public interface ITransition
    {
        ICommunication Transmitter { get; }

        Task<ContentBase> AddTranAsync(string clipAID, string clipBID, TransitionType tranType, MaterialModel data, double tranTime);

        Task<bool> DeleteTranAsync(string id);
    }
}
