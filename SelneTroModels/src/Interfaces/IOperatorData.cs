/*
 * Exposes one read-only OperationLog from the project management models.
 */
using SelneTro.Models.Model.ProjectManagementModel;

namespace SelneTro.Models.Interfaces
{
    public interface IOperatorData
    {
        OperationLog Logs { get; }
    }
}
