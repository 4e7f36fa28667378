using System.Collections.Generic;
using SelneTro.Models;using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.Models.Model.RatioModel;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Holds open projects by ID and persists them. Errors come back as strings rather than
    /// exceptions.
    /// </summary>
    public interface IProjectManager
    {
        /// <summary>
        /// 关闭项目引擎
        /// </summary>
        void Close();

        /// <summary>
        /// Returns the materials of the project whose source files could not be found.
        /// </summary>
        List<MaterialModel> MarkNotFound(string projectId);

        /// <summary>
        /// 删除指定项目中的素材(假删除)，只是在列表中删除，但实际数据还在
        /// </summary>
        /// <param name="materials"></param>
        void DeleteMaterial(ProjectManagementModel projectModel,List<MaterialModel> materials);

        /// <summary>
        /// 导入项目
        /// </summary>
        /// <param name="projectFile"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        bool OpenProject(string projectFile,out ProjectManagementModel projectModel, out string error);

        /// <summary>
        /// 保存项目
        /// </summary>
        /// <returns></returns>
        bool SaveProject(string savePath,ProjectManagementModel projectModel, out string error);

        /// <summary>
        /// 项目另存为
        /// </summary>
        /// <param name="project"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        bool SaveAsProject(string savePath, ProjectManagementModel projectModel, out string error);
        /// <summary>
        /// 保存项目自动备份工程
        /// </summary>
        /// <param name="projectModel"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        bool AutoSaveProject(ProjectManagementModel projectModel,  out string error);

        /// <summary>
        /// 创建一个空的项目
        /// </summary>
        /// <returns></returns>
        ProjectManagementModel CreateProject(AspectRatioModel ratioModel, string projectType = "ProfessionalTrack Mode");


        /// <summary>
        /// 根据项目ID获取项目
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        ProjectManagementModel Get(string projectId);

        /// <summary>
        /// 获取项目主界面选中的项目
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        ProjectManagementModel CurrentProject { get; }

        /// <summary>
        /// 设置当前项目
        /// </summary>
        /// <param name="projectId"></param>
        void SetCurrentProject(string projectId);

        /// <summary>
        /// 删除一个指定的项目，用来管理多项目的情况
        /// </summary>
        /// <param name="project"></param>
        void RemoveProject(string projectId);

        /// <summary>
        /// The default names the backup "Project".
        /// </summary>
        void DeleteAutoSaveProject(string backupProject = "Project");

        /// <summary>
        /// Returns at most topN recent project records.
        /// </summary>
        List<RecentProjectModel> GetTopN(int topN);

        /// <summary>
        /// Marks or clears the unsaved-changes state for the given project.
        /// </summary>
        void SetProjectChanged(string projectId, bool changed);
    }
}
