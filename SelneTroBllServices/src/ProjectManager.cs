/*
 * Singleton access point that exposes a single ProjectManagerImpl instance.
 */
using SelneTro.Common.Base;

namespace SelneTro.Bll.Services {
    public sealed class ProjectManager : SingletonBase<ProjectManagerImpl> {
        private ProjectManager() { }
    }
}
