/*
 * Turns a saved project into a template folder named after the template. GenerateTemplate clones
 * the project model, renames and retypes the clone, and copies the project's save file beside it
 * when that file exists. It then serializes the clone as XML into the same folder. OpenTplPath
 * makes sure the template root exists and opens it with the shell.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Model.ProjectManagementModel;
using System;
using System.Diagnostics;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Copies a saved project as a template into CachePath\Templates\&lt;name&gt;: the project
    /// model (&lt;name&gt;.tpl, XML) and its engine project file.
    /// </summary>
    public class VideoTemplateService : IVideoTemplateService
    {
        private static string TplPath
        {
            get { return Path.Combine(PathUtils.CachePath, "Templates"); }
        }

        public bool GenerateTemplate(string tpName, ProjectManagementModel pModel)
        {
            // A null model or an empty name returns false before anything touches the disk.
            if (pModel == null || string.IsNullOrEmpty(tpName))
                return false;
            try
            {
                string dir = Path.Combine(TplPath, tpName);
                Directory.CreateDirectory(dir);
                // Works on a clone so the caller's project keeps its own name and type.
                var template = pModel.Clone() as ProjectManagementModel;
                template.Name = tpName;
                template.Type = "Movie Template";
                // Overwrites an earlier copy with the same file name. If the save file is missing,
                // no copy is made, but the .tpl file is still written.
                if (File.Exists(pModel.SavePath))
                    File.Copy(pModel.SavePath, Path.Combine(dir, Path.GetFileName(pModel.SavePath)), true);
                var serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
                // Returns false when no XML serializer is available or when Serialize reports
                // failure.
                return serializer != null && serializer.Serialize(template, Path.Combine(dir, tpName + ".tpl"));
            }
            catch (Exception ex)
            {
                // Any exception, such as a name with characters invalid in a path, is logged and
                // turned into false.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "generate template " + tpName + " fail", ex);
                return false;
            }
        }

        public void OpenTplPath()
        {
            Directory.CreateDirectory(TplPath);
            // Passing a folder path to Process.Start opens it with the shell's default handler.
            // The folder was created just before, so the path exists.
            Process.Start(TplPath);
        }
    }
}
