/*
 * Declares opening the template folder and generating a named template from a project, reporting
 * success as a bool.
 */
using SelneTro.Models.Model.ProjectManagementModel;

namespace SelneTro.Infrastructure.Interfaces
{
    public interface IVideoTemplateService
    {
        /// <summary>
        /// 打开模板文件夹
        /// </summary>
        void OpenTplPath();

        bool GenerateTemplate(string tpName, ProjectManagementModel pModel);
    }
}
