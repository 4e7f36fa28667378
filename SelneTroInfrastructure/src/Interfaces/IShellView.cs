using System.Collections.Generic;
using SelneTro.Infrastructure.Commands;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// The main window as the navigation sees it.
    /// </summary>
    public interface IShellView
    {
        string ActiveModule { get; set; }
        void AddMenuItem(MenuCommand info);
        Dictionary<double, double> GetSize();
        void ActiveModuleByName(string moduleName);
    }
}
