/*
 * Declares skin management: names for the current, dark and lighter skins, a map from skin name to
 * WPF ResourceDictionary, switching and saving skins, and settable RelayCommand properties for
 * buttons and menu items.
 */
using System.Collections.Generic;
using System.Windows;

namespace SelneTro.Infrastructure.Interfaces
{
    public interface ISkinManger
    {
        string CurrentSkin { get; }
        string DarkSkin { get; }
        string LighterSkin { get; }
        Dictionary<string, ResourceDictionary> Skins { get; }
        string GetSkinName();
        void UpdateSkin(string skinName);
        void CreateXmlFile(string path);
        System.Windows.ResourceDictionary CurrentResource { get; }

        /// <summary>
        /// 设置皮肤
        /// </summary>
        /// <param name="skinName"></param>
        void SetSkin(string skinName="");
        RelayCommand ButtonCommand { get; set; }
        RelayCommand MenuItemCommand { get; set; }
    }
}
