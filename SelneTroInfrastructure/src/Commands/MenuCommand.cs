using System.Windows.Input;

namespace SelneTro.Infrastructure.Commands
{
    /// <summary>
    /// A module's menu button: how it looks and what it runs.
    /// </summary>
    public class MenuCommand
    {
        public MenuInfo MenuCommandInfo { get; set; }
        public ICommand MenuDelegateCommand { get; set; }
    }
}
