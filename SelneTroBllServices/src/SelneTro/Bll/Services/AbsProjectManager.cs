/*
 * Keeps the open projects in memory by ID, tracks the current one, and tracks its saved,
 * auto-saved and changed state. Create, open and save call abstract Core methods written by a
 * subclass, passing SelneTroClient.DefaultContext as the engine. Close sends CloseProject to that
 * context directly. Manual and automatic saves share one private Save path, but only a manual save
 * makes the model current and clears Changed.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Repostories;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.Models.Model.RatioModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// IProjectManager over the Core methods a project manager writes: the open projects by ID,
    /// the current one and its state flags. The engine project goes through the default engine
    /// context.
    /// </summary>
    public abstract class AbsProjectManager : IProjectManager
    {
        /// <summary>
        /// Filled by CreateProject and by assigning CurrentProject; only RemoveProject takes
        /// entries out, so Close and OpenProject leave it as it is.
        /// </summary>
        private readonly Dictionary<string, ProjectManagementModel> m_projects = new Dictionary<string, ProjectManagementModel>();
        private bool m_changed;

        protected AbsProjectManager()
        {
        }

        public SelneTro.Common.Base.ILog Loger { get; protected set; }

        public IUserOperateData UserOptLoger { get; protected set; }

        /// <summary>
        /// Unsaved edits. A new edit allows the next (auto) save again.
        /// </summary>
        public bool Changed
        {
            get { return m_changed; }
            set
            {
                m_changed = value;
                // Only setting true resets AutoSaved; setting false leaves it alone, so each new
                // edit allows the next auto save.
                if (value)
                    AutoSaved = false;
            }
        }

        public bool Saved { get; set; }

        public bool AutoSaved { get; set; }

        public bool isSaving { get; protected set; }

        private ProjectManagementModel m_currentProject;

        public ProjectManagementModel CurrentProject
        {
            get { return m_currentProject; }
            // A project with an Id is also registered in m_projects so Get finds it later. Null
            // only clears the current project.
            protected set
            {
                m_currentProject = value;
                if (value != null && value.Id != null)
                    m_projects[value.Id] = value;
            }
        }

        protected abstract void CreateProjectCore(ProjectManagementModel newProject, ISelneTroClient clientProxy);

        protected abstract string GetCsharpProject(string projectFile);

        protected abstract ProjectManagementModel OpenProjectCore(string projectPath);

        protected abstract void DeleteProjectFile(ProjectManagementModel project);

        protected abstract void SaveProjectCore(string savePath, ProjectManagementModel project, ISelneTroClient clientProxy, bool isAutoSave);

        public abstract void DeleteAutoSaveProject(string backupProject = "Project");

        public void Close()
        {
            // With no default engine context nothing is sent, but the local state below is still
            // reset. The closed project stays in m_projects.
            SelneTroClient.DefaultContext?.SendCommand(CommandBuilder.BuildCommand(MovieCommand.CloseProject, ""));
            CurrentProject = null;
            Saved = false;
            Changed = false;
        }

        /// <summary>
        /// Flags each raw material in the project's operation logs whose SourceFileAddress no
        /// longer exists, and returns those materials. An unknown ID or missing logs give an empty
        /// list. A material used by several clips is added once per clip.
        /// </summary>
        public List<MaterialModel> MarkNotFound(string projectId)
        {
            var result = new List<MaterialModel>();
            var project = Get(projectId);
            if (project?._OperationLogs == null)
                return result;
            foreach (var log in project._OperationLogs)
            {
                foreach (var raw in log._videos.Select(v => v.RawModel).Where(m => m != null))
                {
                    if (!File.Exists(raw.SourceFileAddress))
                    {
                        raw.IsNotFound = true;
                        result.Add(raw);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the clips of the materials off the project's lists; the files stay.
        /// </summary>
        public void DeleteMaterial(ProjectManagementModel projectModel, List<MaterialModel> materials)
        {
            if (projectModel?._OperationLogs == null || materials == null)
                return;
            // Materials are matched by ID through a set. Clips without a RawModel are kept, and
            // Changed is set even if nothing matched.
            var ids = new HashSet<string>(materials.Select(m => m.ID));
            foreach (var log in projectModel._OperationLogs)
                log._videos.RemoveAll(v => v.RawModel != null && ids.Contains(v.RawModel.ID));
            Changed = true;
        }

        public bool OpenProject(string projectFile, out ProjectManagementModel projectModel, out string error)
        {
            projectModel = null;
            error = null;
            try
            {
                // GetCsharpProject turns the given file into the path OpenProjectCore reads. A
                // null model or an exception gives false with error set. The opened model is
                // neither made current nor registered here.
                projectModel = OpenProjectCore(GetCsharpProject(projectFile));
                if (projectModel == null)
                    error = "open project file[" + projectFile + "] fail";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return projectModel != null;
        }

        public bool SaveProject(string savePath, ProjectManagementModel projectModel, out string error)
        {
            return Save(savePath, projectModel, false, out error);
        }

        public bool SaveAsProject(string savePath, ProjectManagementModel projectModel, out string error)
        {
            // Makes the same call as SaveProject, so the model is written to savePath and becomes
            // current.
            return Save(savePath, projectModel, false, out error);
        }

        /// <summary>
        /// Writes CachePath\Backup\Project\&lt;name&gt;-yyyy-MM-dd HH mm ss.mmm.
        /// </summary>
        public bool AutoSaveProject(ProjectManagementModel projectModel, out string error)
        {
            // Example: save path D:\a\trip.proj at 14:05:09 gives trip-<date> 14 05 09.mmm under
            // CachePath\Backup\Project. Without a save path the name is "unnamed". Spaces stand in
            // for the colons, which are not allowed in Windows file names. Two auto saves in the
            // same second write the same file.
            string name = string.IsNullOrEmpty(projectModel?.CsharpProjectSavePath) ? "unnamed" : Path.GetFileNameWithoutExtension(projectModel.CsharpProjectSavePath);
            string path = Path.Combine(PathUtils.CachePath, "Backup", "Project");
            Directory.CreateDirectory(path);
            // isAutoSave true keeps Saved, Changed and CurrentProject as they were.
            return Save(Path.Combine(path, name + "-" + DateTime.Now.ToString("yyyy-MM-dd HH mm ss") + ".mmm"), projectModel, true, out error);
        }

        public ProjectManagementModel CreateProject(AspectRatioModel ratioModel, string projectType = "ProfessionalTrack Mode")
        {
            // The project gets a new GUID, the name "unnamed" and one empty operation log.
            // CreateProjectCore sets it up on the engine side before it is registered, and it is
            // not made current.
            var project = new ProjectManagementModel
            {
                Id = Guid.NewGuid().ToString(),
                Name = "unnamed",
                Type = projectType,
                CreationTime = DateTime.Now,
                _OperationLogs = new List<OperationLog> { new OperationLog() }
            };
            CreateProjectCore(project, SelneTroClient.DefaultContext);
            m_projects[project.Id] = project;
            Saved = false;
            Changed = false;
            return project;
        }

        public ProjectManagementModel Get(string projectId)
        {
            ProjectManagementModel project;
            // A null ID returns null without a lookup, because Dictionary throws on a null key.
            return projectId != null && m_projects.TryGetValue(projectId, out project) ? project : null;
        }

        public void SetCurrentProject(string projectId)
        {
            var project = Get(projectId);
            // An unknown ID leaves the current project unchanged.
            if (project != null)
                CurrentProject = project;
        }

        public void RemoveProject(string projectId)
        {
            var project = Get(projectId);
            if (project == null)
                return;
            m_projects.Remove(projectId);
            DeleteProjectFile(project);
            // The field is cleared directly rather than through CurrentProject, and Saved and
            // Changed are not touched.
            if (CurrentProject == project)
                m_currentProject = null;
        }

        public List<RecentProjectModel> GetTopN(int topN)
        {
            return RecentProjectRepository.GetTopN(topN);
        }

        public void SetProjectChanged(string projectId, bool changed)
        {
            // Only the current project's flag is tracked. Other IDs are ignored.
            if (CurrentProject != null && CurrentProject.Id == projectId)
                Changed = changed;
        }

        private bool Save(string savePath, ProjectManagementModel projectModel, bool isAutoSave, out string error)
        {
            error = null;
            if (projectModel == null)
            {
                error = "the project is null";
                return false;
            }
            // isSaving stays true while SaveProjectCore runs. The finally block resets it after
            // both success and failure.
            isSaving = true;
            try
            {
                SaveProjectCore(savePath, projectModel, SelneTroClient.DefaultContext, isAutoSave);
                if (!isAutoSave)
                {
                    CurrentProject = projectModel;
                    Saved = true;
                    Changed = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions become error text and a false result rather than propagating.
                error = ex.Message;
                return false;
            }
            finally
            {
                isSaving = false;
            }
        }
    }
}
