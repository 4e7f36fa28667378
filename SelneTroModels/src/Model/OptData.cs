using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.ProjectManagementModel;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// The edit log the operation services share.
    /// </summary>
    public class OptData : IOperatorData
    {
        public OptData()
        {
            this.Logs = new OperationLog();
        }

        public OperationLog Logs { get; set; }
    }
}
