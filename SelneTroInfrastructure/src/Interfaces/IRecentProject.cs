/*
 * Declares a recent-projects list: adding and deleting RecentProjectModel entries, reading at most
 * topN of them, and a query returning a string array.
 */
using System.Collections.Generic;
using SelneTro.Models.Model.ProjectManagementModel;

namespace SelneTro.Infrastructure.Interfaces
{
    public interface IRecentProject
    {
        /// <summary>
        /// 获取第N条记录
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        string[] ExistRecentProject();
        List<RecentProjectModel> GetTopN(int topN);
        void Delete(RecentProjectModel model);
        void Add(RecentProjectModel model);
    }
}
