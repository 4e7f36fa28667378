/*
 * Manages a project's life cycle on disk: creating, opening, saving, auto-saving, backups and the
 * recent-projects cache. A save clears a per-project folder, has the C++ side write its .cppproj
 * through the client command channel, serializes the C# model to XML, writes a .projconfig recent
 * entry, then packs both project files and any typography companion files into one archive at the
 * user's chosen path. Opening reverses this: GetCsharpProject unpacks the archive into a temp
 * cache, and OpenProjectCore deserializes the model and moves each extracted file back to where
 * the model says it lives. The Changed, Saved and AutoSaved flags, together with m_saveDir, are
 * shared between the save paths and gate auto-saving.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SelneTro.Common.Log4Net;
using System.Configuration;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;

namespace SelneTro.Bll.Services {
	public class ProjectManagerImpl : AbsProjectManager {
		/// <summary>
		/// Per-project folder under the recent-projects cache; set only by InitSaveDir, which
		/// SaveProjectCore calls before anything reads it, including SaveRecent.
		/// </summary>
		string m_saveDir;

		/// <summary>
		/// Extensions used to tell the files apart: C# project, C# template project, C++ project
		/// and recent-project entry. The .tpl form is chosen whenever the project Type is "Movie
		/// Template".
		/// </summary>
		readonly string CsharpProjectExtName = ".mmm";
		readonly string CsharpTplProjectExtName = ".tpl";
		readonly string CppProjectExtName = ".cppproj";
		readonly string RecentPojectExtName = ".projconfig";

		readonly string DefaultMaterial = "hhhhhh";
		readonly string DefaultMusic = "mmmmmm";

		public ProjectManagerImpl() : base()
		{
			this.Loger = SingletonBase<SolreVioLoger>.Instance;
			this.UserOptLoger = SingletonBase<UserOperateDataService>.Instance;
			//监听工程修改消息
			Messenger.Default.Register<string>(this, "Token_ProjectChanged", (msg) =>
			{
				this.Changed = true;
				Console.WriteLine("工程已修改。");
			});
		}

		protected override void CreateProjectCore(ProjectManagementModel newProject,ISelneTroClient clientProxy) {
			CurrentProject = newProject;
		}

		/// <summary>
		/// Unpacks the saved archive into ProjectTempCachPath under the file's base name, so
		/// "D:\x\foo.mmm" extracts to the "foo" cache folder. It returns the first .mmm found
		/// there, else the first .tpl, else the input path unchanged when extraction fails or
		/// neither is found.
		/// </summary>
		protected override string GetCsharpProject(string projectFile)
		{
			var result = projectFile;
			var mprojectDirName = Path.GetFileNameWithoutExtension(projectFile);
			var mprojectCachePath = Path.Combine(PathUtils.ProjectTempCachPath, mprojectDirName);
			if (!Directory.Exists(mprojectCachePath)) {
				Directory.CreateDirectory(mprojectCachePath);
			}
			if (CompressUtl.DeCompressMulti(projectFile, mprojectCachePath, out _)) {
				var csharpProjectFiles = Directory.GetFiles(mprojectCachePath, "*"+ CsharpProjectExtName, SearchOption.TopDirectoryOnly);
				if(csharpProjectFiles == null || csharpProjectFiles.Length == 0) {
					csharpProjectFiles = Directory.GetFiles(mprojectCachePath, "*" + CsharpTplProjectExtName);
				}
				if(csharpProjectFiles != null && csharpProjectFiles.Length > 0) {
					result = csharpProjectFiles[0];
				}
			}
			return result;
		}

		/// <summary>
		/// Expects the extracted C# project file, with its sibling .cppproj, .html and _svg.png
		/// files in the same folder. It moves each to the location the model records or to the temp
		/// files cache, and returns null if either project file is missing after the moves.
		/// </summary>
		protected override ProjectManagementModel OpenProjectCore(string projectPath) {
			ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
			if(serializer == null) {
				throw new NullReferenceException("serilizer");
			}
			string dbFilepath = Path.GetDirectoryName(projectPath);
			this.Loger?.Log(LogType.Info, "loading csharp project file["+projectPath+"] start");
			var project = serializer.DeSerialize<ProjectManagementModel>(projectPath);
			this.Loger?.Log(LogType.Info, "loading csharp project file[" + projectPath + "] complete");
			if (project == null) {
				throw new NullReferenceException("open project file[" + projectPath + "] fail");
			}
			// CppProjectSavePath points into the recent-projects cache folder used at save time;
			// that folder may be gone (for example after DeleteRecentProject), so it is recreated
			// before files are moved into it.
			string projectdir = Path.GetDirectoryName(project.CppProjectSavePath);//获取工程缓存路径
			if (!Directory.Exists(projectdir)) {
				Directory.CreateDirectory(projectdir);
				this.Loger?.Log(LogType.Info, "create project directory[" + projectdir + "] success");
			}

			string csharpPath = Path.Combine(dbFilepath, project.Name+ CsharpProjectExtName);
			// The extracted file keeps the extension it was saved with, so a template opened from
			// .tpl must be looked up by .tpl rather than .mmm.
			if(Path.GetExtension(projectPath) == CsharpTplProjectExtName) {
                csharpPath = Path.Combine(dbFilepath, project.Name + CsharpTplProjectExtName);
            }            
			// Moving the file just deserialized is harmless because the model is already in
			// memory; MoveFile silently skips sources that do not exist.
			MoveFile(csharpPath, project.CsharpProjectSavePath);

            string cppPath = Path.Combine(dbFilepath, project.Name + CppProjectExtName);
			MoveFile(cppPath, project.CppProjectSavePath);

			var htmlFiles = Directory.GetFiles(dbFilepath, "*.html");
			for (int i = 0; i < htmlFiles.Length; i++) {
				string name = Path.GetFileName(htmlFiles[i]);
				string desFile = Path.Combine(PathUtils.TempFilesCachPath, name);
				MoveFile(htmlFiles[i], desFile);
			}

			// Only PNGs ending in _svg.png are typography previews written by ProjectFileAllMove;
			// other images in the folder stay where they are.
			var svgfiles = Directory.GetFiles(dbFilepath, "*.png").Where(t => t.EndsWith("_svg.png")).ToArray();
            for (int i = 0; i < svgfiles.Count(); i++)
            {
                string tempSvg = Path.Combine(PathUtils.TempFilesCachPath, Path.GetFileName(svgfiles[i]));
                MoveFile(svgfiles[i], tempSvg);
            }

            if (!File.Exists(project.CppProjectSavePath)) {
				this.Loger?.Log(LogType.Warn, "open project failed，C++ project file：" + project.CppProjectSavePath + " not exist");
				return null;
			}

			if (!File.Exists(project.CsharpProjectSavePath)) {
				this.Loger?.Log(LogType.Warn, "open project failed，C# project file：" + project.CsharpProjectSavePath + " not exist");
				return null;
			}

			Verify(project);
			if (project != null) {
				// Only a fully opened project becomes current, and it starts clean: Saved true and
				// Changed false so auto-save stays idle until an edit message arrives.
				CurrentProject = project;
				Saved = true;
				Changed = false;
			}
			return project;
		}

		void Verify(ProjectManagementModel model) {
			var log = model._OperationLogs.LastOrDefault();
		}

        /// <summary>
        /// Deletes each listed path that exists; missing files are skipped without error.
        /// </summary>
        void DeleteFile(string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                if (File.Exists(paths[i]))
                {
                    File.Delete(paths[i]);
                }
            }
        }

        /// <summary>
        /// Removes the .mmm, .tpl and .cppproj files from every project folder in the
        /// recent-projects cache, plus the html files in the temp files cache. The .projconfig
        /// entries and thumbnails remain, and any failure is logged, not rethrown.
        /// </summary>
        protected override void DeleteProjectFile(ProjectManagementModel project)
        {
            try
            {
                if (Directory.Exists(PathUtils.RecentProjectsCachePath))
                {
                    DirectoryInfo diSource = new DirectoryInfo(PathUtils.RecentProjectsCachePath);
                    DirectoryInfo[] subFoler = diSource.GetDirectories();
                    for (int i = 0; i < subFoler.Length; i++)
                    {
                        DeleteFile(Directory.GetFiles(subFoler[i].FullName, "*" + CsharpProjectExtName));
                        DeleteFile(Directory.GetFiles(subFoler[i].FullName, "*" + CsharpTplProjectExtName));
                        DeleteFile(Directory.GetFiles(subFoler[i].FullName, "*" + CppProjectExtName));
                    }
                }
                if (Directory.Exists(PathUtils.TempFilesCachPath))
                {
                    DeleteFile(Directory.GetFiles(PathUtils.TempFilesCachPath, "*.html"));
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, null);
            }
        }

		/// <summary>
		/// Decides by the current project's Type, not by the model being saved. With Type "Movie
		/// Template", "C:\a\foo" becomes "C:\a\foo.tpl"; with any other Type, "foo.tpl" becomes
		/// "foo.tpl.mmm" because only the .mmm ending is accepted.
		/// </summary>
		private string VerifyFileExtension(string savePath)
		{
			var finalPath = savePath;
			if (CurrentProject.Type == "Movie Template")
			{
				if (!finalPath.EndsWith(CsharpTplProjectExtName))
				{
					finalPath = savePath + CsharpTplProjectExtName;
				}
			}
			else
			{
				if (!finalPath.EndsWith(CsharpProjectExtName))
				{
					finalPath = savePath + CsharpProjectExtName;
				}
			}
			return finalPath;
		}

		/// <summary>
		/// Order matters: the save folder is cleared first, the C++ file must exist before the
		/// model is serialized, SaveRecent reads the size and time of the serialized C# file, and
		/// ProjectFileAllMove then moves both project files out of the save folder into the
		/// archive. Any failure before the recent entry throws to the caller.
		/// </summary>
		protected override void SaveProjectCore(string savePath, ProjectManagementModel project, ISelneTroClient clientProxy, bool isAutoSave) {
			this.Loger?.Log(LogType.Info, "start save project[" + savePath + "]");
			savePath = VerifyFileExtension(savePath);
			this.Loger?.Log(LogType.Info, "check project file extension [" + savePath + "]");
			var filename = Path.GetFileNameWithoutExtension(savePath);
			project.SavePath = savePath;
			// The file name also becomes the project Name, so saving as "foo.mmm" renames the
			// project to "foo"; OpenProjectCore relies on this to find "foo.mmm" and "foo.cppproj"
			// after extraction.
			project.Name = filename;
			InitSaveDir(project.Id);

			string finalSaveName = string.Empty;
			if (project.Type == "Movie Template")
			{
				finalSaveName = filename + CsharpTplProjectExtName;
			}
			else
			{
				finalSaveName = filename + CsharpProjectExtName;
			}

			project.CsharpProjectSavePath = Path.Combine(m_saveDir, finalSaveName);
			//save cpp project
			var cppFilePath = Path.Combine(m_saveDir, filename + CppProjectExtName);
			ProjectContent content = new ProjectContent {
				FileName = cppFilePath
			};
			var saveCppContent = CommandBuilder.BuildCommand(MovieCommand.SaveProject_CPP, content);
			// The C++ side writes the file itself; a false reply or a file absent afterwards
			// aborts the save with an exception.
			if(!clientProxy.SendCommand(saveCppContent)){
				throw new Exception("Failed to save C + + Project[" + cppFilePath + "]");
			}
			if (!File.Exists(cppFilePath)) {
				throw new ArgumentNullException("Save C++ Project Error,file[" + cppFilePath + "] is null");
			}

			project.CppProjectSavePath = cppFilePath;
			this.Loger?.Log(LogType.Info, "save c++ project file [" + cppFilePath + "] success");
			
			//验证
			VerifyProjectData(project, cppFilePath);
			//save csharp project
			ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
			if (serializer == null) {
				throw new NullReferenceException("serilizer");
			}
			serializer.Serialize(project, project.CsharpProjectSavePath);
			if (!File.Exists(project.CsharpProjectSavePath)) {
				throw new ArgumentNullException("Save csharp Project Error,file[" + project.CsharpProjectSavePath + "] is null");
			}
			this.Loger?.Log(LogType.Info, "save csharp project file [" + cppFilePath + "] success");
			// save thumn
			var firstVideo = project._OperationLogs.FirstOrDefault()._videos.FirstOrDefault();
			if(firstVideo != null && firstVideo.RawModel != null) {
				var thumnailFile = firstVideo.RawModel.ThumImagePath;
				if (File.Exists(thumnailFile)) {
					var filename1 = Path.GetFileName(thumnailFile);
					var name = Path.Combine(m_saveDir, filename1);
					try
					{
						File.Copy(thumnailFile, name);
					}
					catch (Exception ex)
					{
						this.Loger?.Log(LogType.Error, "copy diaplay image[" + thumnailFile + "] to [" + name + "] fail", ex);
					}
					project.DisplayImg = name;
                }
            }
			//save recent project file
			bool saveRecentIsSuccess = false;
			try {
				saveRecentIsSuccess = SaveRecent(project, isAutoSave);
			}
			catch (Exception ex) {
				this.Loger?.Log(LogType.Error, "save recent project file fail", ex);
			}
			this.Loger?.Log(LogType.Info, "save recent project file " + (saveRecentIsSuccess ? "success" : "fail"));
			// A missing recent entry fails an auto-save by throwing, but a manual save continues
			// to pack the archive.
			if (!saveRecentIsSuccess&&isAutoSave)
			{
				throw new ArgumentNullException("save recent project fail");
			}
			var isAllMove = ProjectFileAllMove(project);
			this.Loger?.Log(LogType.Info, "save project[" + savePath + "] end");	

			//手动保存成功，自动移除备份工程文件
			if (!isAutoSave&& isAllMove)
			{
				var backupFolder = project.Type == "Movie Template"? "Template":"Project";
				DeleteAutoSaveProject(DateTime.UtcNow, backupFolder);
			}
			SaveAsTemplate(project);
        }

		/// <summary>
		/// Checks that every filter and transition ID in the C++ XML also appears in the first
		/// operation log. It returns false if any are missing, listing the IDs space-separated in
		/// the log; a load or parse exception is logged as a warning and yields true.
		/// </summary>
		private bool VerifyProjectData(ProjectManagementModel project,string cppProjectFile) {			
			try
			{
				var log = project._OperationLogs[0];
				XmlDocument xml = new XmlDocument();
				xml.Load(cppProjectFile);
				StringBuilder builder = new StringBuilder();
				//验证文本容器
				VerifyText(log, xml, ref builder);
				//验证所有转场
				VerifyTransition(log, xml, ref builder);
				//最终缺少字符串
				if (builder.Length > 0)
				{
					this.Loger?.Log(LogType.Info, project.Name + " verify project fail." + builder.ToString());
					return false;
				}

			}
			catch(Exception ex)
			{
				this.Loger?.Log(LogType.Warn, project.Name + " verify project exception", ex);
			}
			return true;
		}

		private void VerifyText(OperationLog log, XmlDocument xmlDocument, ref StringBuilder builder) {
			// Every Filter ID under the root Filters node is checked, whatever its kind.
			var ids = xmlDocument.SelectNodes("/SelneTro/Filters/Filter/ID");			
			foreach (XmlNode item in ids) {
				string ID = item.InnerText;
				if (!log._filters.Exists(t => t.ID == ID)) {
					builder.Append(" ").Append(ID);
				}
			}
		}

		private void VerifyTransition(OperationLog log, XmlDocument xmlDocument, ref StringBuilder builder) {
			// Only transitions inside tracks whose type attribute is 'composition' are compared.
			var ids = xmlDocument.SelectNodes("/SelneTro/Tracks[@type='composition']/Track/Transitions/Transition/ID");
			foreach (XmlNode item in ids) {
				string ID = item.InnerText;
				if (!log._transitions.Exists(t => t.ID == ID)) {
					builder.Append(" ").Append(ID);
				}
			}
		}

        //判断否把工程另存为模版
        private void SaveAsTemplate(ProjectManagementModel project)
        {
            var tplsetting = "IsTpl";
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings.AllKeys.Contains(tplsetting) &&
                config.AppSettings.Settings[tplsetting].Value == "1")
            {
                Task.Run(() => {
                    VideoTemplateService vtservice = new VideoTemplateService();
                    if (vtservice.GenerateTemplate("tpl_" + System.DateTime.Now.ToString("yyyyMMddHHmmssffff"), project))
                    {
                        vtservice.OpenTplPath();
                    }
                });
            }
        }       

		/// <summary>
		/// Builds the archive in ProjectTempCachPath/&lt;Name&gt;: the two project files are moved
		/// in, and each AbstractTypography filter's .HTML, _fullscreen.HTML and _svg.png files are
		/// copied in. Everything in that folder is compressed to the save path's directory, and the
		/// folder is then deleted. Returns whether compression succeeded.
		/// </summary>
		private bool ProjectFileAllMove(ProjectManagementModel project) {
			if(project == null) {
				return false;
			}
			var tempDir = Path.Combine(PathUtils.ProjectTempCachPath, project.Name);
			if (!Directory.Exists(tempDir)) {
				Directory.CreateDirectory(tempDir);
			}
			var destDir = Path.GetDirectoryName(project.SavePath);
			if (File.Exists(project.CsharpProjectSavePath)) {
				var tempPath = Path.Combine(tempDir, Path.GetFileName(project.SavePath));
				// Renamed to the save path's file name, which after VerifyFileExtension matches
				// Name plus the .mmm or .tpl extension that OpenProjectCore looks for.
				MoveFile(project.CsharpProjectSavePath, tempPath);                
            }
			if (File.Exists(project.CppProjectSavePath)) {
				var tempPath = Path.Combine(tempDir, Path.GetFileName(project.CppProjectSavePath));
				MoveFile(project.CppProjectSavePath, tempPath);
			}
			string per = "";
			string ful = "";
			string svg = string.Empty;

            string tempPer = "";
			string tempFul = "";
			string tempSvg = string.Empty;
			var filters = project._OperationLogs.FirstOrDefault()._filters;
			foreach (var filter in filters) {
				if(filter.RawModel != null && filter.RawModel._Type == MaterialType.AbstractTypography) {
					per = Path.Combine(PathUtils.TempFilesCachPath, filter.ID + ".HTML");
					ful = Path.Combine(PathUtils.TempFilesCachPath, filter.ID + "_fullscreen.HTML");
					svg = Path.Combine(PathUtils.TempFilesCachPath, filter.ID + "_svg.png");

					if (File.Exists(per))
					{
						tempPer = Path.Combine(tempDir, filter.ID + ".HTML");
						try
						{
							// Copied, not moved, so the temp files cache still holds these files
							// for the open editing session; existing copies are overwritten.
							File.Copy(per, tempPer, true);
						}
						catch (Exception er)
						{
						    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "copy " + per + " to " + tempPer + " fail.", er);
						}
                    }
					if (File.Exists(svg))
					{
						tempSvg = Path.Combine(tempDir, filter.ID + "_svg.png");
						try
						{
							File.Copy(svg, tempSvg, true);
						}
						catch (Exception er)
						{
						    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "copy " + svg + " to " + tempSvg + " fail.", er);
						}
					}
                    if (File.Exists(ful))
                    {
						tempFul = Path.Combine(tempDir, filter.ID + "_fullscreen.HTML");
						try
						{
							File.Copy(ful, tempFul, true);
						}
						catch (Exception er)
						{
						    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "copy " + ful + " to " + tempFul + " fail.", er);
						}
                    }
                }
			}			
			var tempfiles = Directory.GetFiles(tempDir);
			// The archive takes the C# project's file name but sits beside the user's chosen
			// SavePath, so it replaces the file the user saved to.
			var finalFilePath = Path.Combine(destDir, Path.GetFileName(project.CsharpProjectSavePath));

			var ret = CompressUtl.CompressMulti(tempfiles, finalFilePath);
			this.Loger?.Log(LogType.Info, "compress " + finalFilePath + " " + (ret ? "success" : "fail"));
			try
			{
				Directory.Delete(tempDir, true);
			}catch(Exception ex)
			{
				this.Loger?.Log(LogType.Error, "delete project temp directory " + tempDir + " fail", ex);
			}
			return ret;
		}

		/// <summary>
		/// Copies with overwrite, then deletes the source. A failed copy leaves the source
		/// untouched and returns; a failed delete leaves both copies. A missing source does
		/// nothing.
		/// </summary>
		void MoveFile(string sourceFile,string desFile)
		{
			if (File.Exists(sourceFile))
			{
				try
				{
					File.Copy(sourceFile, desFile, true);
				}
				catch (Exception ex)
				{
					this.Loger?.Log(LogType.Error, "copy " + sourceFile + " to " + desFile + " fail.", ex);
					return;
				}
				try
				{
					File.Delete(sourceFile);
				}
				catch (Exception ex)
				{
					this.Loger?.Log(LogType.Error, "delete " + sourceFile + " fail.", ex);
				}
			}
		}

		/// <summary>
		/// Uses the project Id as the folder name, so each save of the same project reuses and
		/// empties one folder. Only files are removed, not subfolders, and the ReadOnly attribute
		/// is cleared first so deletion can succeed.
		/// </summary>
		private void InitSaveDir(string dirName) {
			if (!Directory.Exists(PathUtils.RecentProjectsCachePath)) {
				Directory.CreateDirectory(PathUtils.RecentProjectsCachePath);
			}
			m_saveDir = Path.Combine(PathUtils.RecentProjectsCachePath, dirName);
			if (Directory.Exists(m_saveDir)) {
				foreach (string file in Directory.GetFileSystemEntries(m_saveDir)) {
					if (File.Exists(file)) {
						FileInfo fi = new FileInfo(file);
						if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1) {
							fi.Attributes = FileAttributes.Normal;
						}
						try
						{
							fi.Delete();
						}
						catch(Exception ex)
						{
							Loger?.Log(LogType.Error, "delete " + file + " fail.",ex);
						}
					}
				}
			} else {
				Directory.CreateDirectory(m_saveDir);
			}
		}

		private bool SaveRecent(ProjectManagementModel projectModel,bool isAutoSave) {
			// The entry is named after the saved file, e.g. "foo.projconfig" for "foo.mmm";
			// DeleteRecentProject later matches backups to entries by this base name.
			var filePath = Path.Combine(m_saveDir, Path.GetFileNameWithoutExtension(projectModel.SavePath) + RecentPojectExtName);
			ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
			if (serializer == null) {
				throw new NullReferenceException("serilizer");
			}
			// Must run after the C# file has been serialized, since its last write time and length
			// are recorded in the entry.
			var fileinfo = FileSystem.GetFileInfo(projectModel.CsharpProjectSavePath);
			RecentProjectModel recentModel = new RecentProjectModel {
				CppSavePath = projectModel.CppProjectSavePath,
				CreateTime = projectModel.CreationTime,
				CsharpSavePath = projectModel.CsharpProjectSavePath,
				DisplayImg = projectModel.DisplayImg,
				SavePath = projectModel.SavePath,
				Name = projectModel.Name,
				Version = projectModel.Version,
				LastEditTime = fileinfo.LastWriteTime,
				Size = fileinfo.Length,
				Type = projectModel.Type,
				IsAutoSave = isAutoSave
			};
			serializer.Serialize(recentModel, filePath);
            return File.Exists(filePath);
		}

		/// <summary>
		/// Refuses while an auto-saved state or a save in progress is flagged, and saves to the
		/// model's own SavePath. Exceptions are logged and turned into a false result.
		/// </summary>
		public bool SaveProject(ProjectManagementModel projectModel,ISelneTroClient clientProxy,bool isAutoSave) {
			if (projectModel == null || AutoSaved || isSaving) {
				return false;
			}
			string filePath = projectModel.SavePath;
			bool ret = false;
			try {
				if (projectModel == null) {					
					this.Loger?.Log(LogType.Info, "SaveProject fail the project is null");
					return false;
				}
				SaveProjectCore(filePath, projectModel, clientProxy, isAutoSave);
				// Set after every successful save, manual or automatic; both save entry points
				// return early while it is true.
				AutoSaved = true;
				ret = true;
			} catch (Exception ex) {
				this.Loger?.Log(LogType.Error, ex.Message, ex);
			}
			Loger.Log(LogType.Info, $"project auto save({ret}) file({filePath})");
			return ret;
		}

		/// <summary>
		/// Writes a timestamped backup to Backup/Project under the cache path, e.g. "foo-" plus a
		/// "yyyy-MM-dd HH mm ss" stamp plus ".mmm" for a project saved as foo.mmm, or "unnamed-..."
		/// if never saved. It runs only when the project has changed, is not already auto-saved and
		/// no save is underway.
		/// </summary>
		public void AutoSaveProject() {
			if (!Changed || AutoSaved || isSaving) {
				return;
			}
			string path = Path.Combine(PathUtils.CachePath, "Backup","Project");
			if(!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			string filename = "unnamed";
			if (CurrentProject == null) {
				return;
			}
			// Saving mutates SavePath, Name and the file paths of the model it is given, so a
			// clone is saved to leave the current project pointing at the user's own file.
			ProjectManagementModel projectModel = CurrentProject.Clone() as ProjectManagementModel;
			if (projectModel == null) {
				return;
			}
			if (Saved && CurrentProject != null && !string.IsNullOrEmpty(projectModel.CsharpProjectSavePath)) {
                filename = Path.GetFileNameWithoutExtension(projectModel.CsharpProjectSavePath);
			}
			// Skips projects whose first operation log has no videos; if the log or video list is
			// null the comparison is false and the backup proceeds.
			if(projectModel._OperationLogs?.FirstOrDefault()?._videos?.Count == 0) {
				return;
			}

			string finalName = filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH mm ss")+ CsharpProjectExtName;
			string savePath = Path.Combine(path, finalName);

			bool ret = false;
			var time = DateTime.UtcNow;
			try {
				if (projectModel == null) {
					this.Loger?.Log(LogType.Info, "SaveProject fail the project is null");
					return;
				}
				//记录下开始保存的时间
				time = DateTime.UtcNow;
				SaveProjectCore(savePath, projectModel, SelneTroClient.DefaultContext, true);
				AutoSaved = true;
				ret = true;
			} catch (Exception ex) {
				this.Loger?.Log(LogType.Error, ex.Message, ex);
			}
			if (ret) {
				DeleteAutoSaveProject(time);
			}
		}

		/// <summary>
		/// After recovering from an auto-save, clears all file paths and marks the project unsaved
		/// and changed, so the user must choose a real location and auto-save sees pending edits.
		/// </summary>
		public void ResetProject(ProjectManagementModel pModel, bool isAutoSave) {
			if (isAutoSave) {
				pModel.SavePath = string.Empty;
				pModel.CsharpProjectSavePath = string.Empty;
				pModel.CppProjectSavePath = string.Empty;
				Saved = false;
				Changed = true;
			}
		}

		public override void DeleteAutoSaveProject(string backupProject = "Project") {
			DeleteAutoSaveProject(DateTime.UtcNow,backupProject);
		}

		/// <summary>
		/// Deletes every file in Backup/&lt;backupProject&gt; last written before the given UTC
		/// time. Each file's recent-projects folder is removed first, and per-file failures are
		/// logged without stopping the loop.
		/// </summary>
		private void DeleteAutoSaveProject(DateTime time,string backupProject = "Project") {
			string path = Path.Combine(PathUtils.CachePath, "Backup",backupProject);
			if (!Directory.Exists(path)) {
				return;
			}
			try {
				string[] files = Directory.GetFiles(path);
				if (files != null && files.Length > 0) {
					foreach (var item in files) {
						FileInfo fileInfo = new FileInfo(item);
						if (fileInfo.Exists && fileInfo.LastWriteTimeUtc < time) {
							//在删除备份工程时，检查最近工程列表是否存在已有工程，如果有移除
							DeleteRecentProject(item);
							try {
								File.Delete(item);
							} catch (Exception ex) {
								Loger.Log(LogType.Warn, "Delete auto save project file fail.", ex);
							}
						}
					}
				}
			} catch (Exception ex) {
				Loger.Log(LogType.Warn, "Delete auto save project file fail.", ex);
			}
		}

		//删除最近的工程列表
		private bool DeleteRecentProject(string projectFile) {
			var ret = false;
			var projectFileName = Path.GetFileNameWithoutExtension(projectFile);
			var recentFiles = Directory.GetFiles(PathUtils.RecentProjectsCachePath, "*.projconfig", SearchOption.AllDirectories);
			if (recentFiles != null && recentFiles.Length > 0)
			{
				string deleteDir = string.Empty;
				foreach(var item in recentFiles)
				{
					var itemName = Path.GetFileNameWithoutExtension(item);
					if (projectFileName == itemName)
					{
						deleteDir = Path.GetDirectoryName(item);
						break;
					}
				}
				if (!string.IsNullOrEmpty(deleteDir))
				{
                    try
                    {
                        Directory.Delete(deleteDir, true);
                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        Loger.Log(LogType.Warn, "delete recent project fail.", ex);
                    }
                }               
			}
			return ret;
		}
	}
}
