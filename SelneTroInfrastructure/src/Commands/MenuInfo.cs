using System.Windows.Input;
using SelneTro.Infrastructure.Entities;

namespace SelneTro.Infrastructure.Commands
{
    /// <summary>
    /// Look of a module's menu button; Tag holds the button once the shell made it. Its size and
    /// key come from the button style the shell applies (BtnStyleKey).
    /// </summary>
    public class MenuInfo
    {
        public MenuInfo(double width, double height, string imageTag, KeyGesture gesture, string btnStyleKey, string moduleName)
        {
            this.ImageTag = imageTag;
            this.BtnStyleKey = btnStyleKey;
            this.ModuleName = moduleName;
        }

        public string ImageTag { get; set; }
        public string BtnStyleKey { get; set; }
        public string ModuleName { get; set; }
        public TopMenuType MenuType { get; set; }
        public object Tag { get; set; }
    }
}
