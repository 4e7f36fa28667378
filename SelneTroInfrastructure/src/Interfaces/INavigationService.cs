using SelneTro.Infrastructure.Commands;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Shows module views in the shell's regions and adds the modules' menu buttons.
    /// </summary>
    public interface INavigationService
    {
        string GetActiveModule();
        bool LoadModuleView(IView view);
        bool CloseView(string regionName);
        void SetNavigationMetadata(params MenuCommand[] shellMenuItems);
        void RedirectToLastModule();
    }
}
