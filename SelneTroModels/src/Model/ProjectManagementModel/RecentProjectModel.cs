using System;
using System.IO;

namespace SelneTro.Models.Model.ProjectManagementModel
{
    /// <summary>
    /// Entry of the recent-projects list, written beside the saved project files.
    /// </summary>
    [Serializable]
    public class RecentProjectModel
    {
        public string CppSavePath { get; set; }
        public string CsharpSavePath { get; set; }
        public string SavePath { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string DisplayImg { get; set; }
        public string Type { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime LastEditTime { get; set; }
        public long Size { get; set; }
        public bool IsAutoSave { get; set; }
        public bool CanUse { get; set; }

        /// <summary>
        /// Usable only while the project file it names is on disk.
        /// </summary>
        public void VerifyCanUse()
        {
            this.CanUse = !string.IsNullOrEmpty(this.SavePath) && File.Exists(this.SavePath);
        }

        /// <summary>
        /// Last edit time and size as the C# project file has them now.
        /// </summary>
        public void InitProjectTime()
        {
            if (!string.IsNullOrEmpty(this.CsharpSavePath) && File.Exists(this.CsharpSavePath))
            {
                var info = new FileInfo(this.CsharpSavePath);
                this.LastEditTime = info.LastWriteTime;
                this.Size = info.Length;
            }
        }
    }
}
