using System;
using System.Collections.Generic;

namespace SelneTro.Models.Model.ProjectManagementModel
{
    /// <summary>
    /// The project as saved to the C# project file (XmlSerializer): its files and the edit logs.
    /// </summary>
    [Serializable]
    public class ProjectManagementModel : ICloneable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// "Movie Template" saves as a template project (.tpl).
        /// </summary>
        public string Type { get; set; }
        public string TplType { get; set; }
        public string Version { get; set; }
        public string SavePath { get; set; }
        public string CsharpProjectSavePath { get; set; }
        public string CppProjectSavePath { get; set; }
        public string DisplayImg { get; set; }
        public DateTime CreationTime { get; set; }

        public List<OperationLog> _OperationLogs { get; set; }

        /// <summary>
        /// Shallow copy: the copy shares the operation logs.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
