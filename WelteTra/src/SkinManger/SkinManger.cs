/*
 * Switches the application between two theme resource dictionaries and remembers the choice in
 * SkinConfig.xml under PathUtils.SkinCachPath. Skins lazily builds both dictionaries, keyed by the
 * LighterSkin and DarkSkin names. A switch puts the chosen dictionary into slot 0 of the
 * application's merged dictionaries and records the name. It then hands the name to
 * AppContextManager and broadcasts it with the ThemeChange token. SetSkin and MenuItemCommand both
 * run that same switch.
 */
using WelteTra.AppStart;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace WelteTra.SkinManger
{
    /// <summary>
    ///  主题对象,自带换肤按钮
    /// </summary>
    public class SkinManger: SingletonBase<SkinManger>
    {
        private string _lighterSkin;
        private string _darkSkin;

        private string m_currentSkin;

        private Dictionary<string, ResourceDictionary> _skins = null;

        public string CurrentSkin
        {
            get { return m_currentSkin; }
        }

        /// <summary>
        /// The returned name is also the key of the dark dictionary in Skins.
        /// </summary>
        public string DarkSkin
        {
            get
            {
                if (string.IsNullOrEmpty(_darkSkin))
                {
                    _darkSkin = "DarkSkin";
                }

                return _darkSkin;
            }
        }

        public string LighterSkin
        {
            get
            {
                if (string.IsNullOrEmpty(_lighterSkin))
                {
                    _lighterSkin = "LighterSkin";
                }

                return _lighterSkin;
            }
        }

        public Dictionary<string, ResourceDictionary> Skins
        {
            get
            {
                // Both dictionaries are created once, on first read, from pack URIs in the
                // application's Themes folder.
                if (_skins == null)
                {
                    _skins = new Dictionary<string, ResourceDictionary>();
                    _skins.Add(LighterSkin, new ResourceDictionary
                    {
                        Source = new Uri("pack://application:,,,/Themes/LighterSkin/LighterSkin.xaml", UriKind.Absolute)
                    });
                    _skins.Add(DarkSkin, new ResourceDictionary
                    {
                        Source = new Uri("pack://application:,,,/Themes/DarkSkin/DarkSkin.xaml", UriKind.Absolute)
                    });
                }

                return _skins;
            }
        }

        public RelayCommand ButtonCommand { get; set; }

        public RelayCommand MenuItemCommand { get; set; }

        private SkinManger()
        {
            ButtonCommand = new RelayCommand(ButtonEvent);
            MenuItemCommand = new RelayCommand(RelayMenuItemEvent);
            // m_currentSkin starts as LighterSkin although no dictionary has been applied yet; the
            // _skins check in RelayMenuItemEvent lets a first switch to that same name still go
            // through.
            m_currentSkin = LighterSkin;
        }

        private void ButtonEvent(object parameter)
        {
            // ButtonCommand shuts the application down whatever its parameter.
            App.Current.Shutdown();
        }

        public void SetSkin(string skinName = "")
        {
            // An empty name means the stored one: GetSkinName reads the config file, creating it
            // first when absent.
            if (skinName == "")
            {
                skinName = GetSkinName();
            }
            // Called from a pool thread at start: the skin dictionaries are built and swapped on
            // the UI thread, which owns the application's resources.
            Application.Current.Dispatcher.Invoke(() => this.RelayMenuItemEvent(skinName));
        }

        public string GetSkinName()
        {
            // The result stays "DarkSkin" when the file is new, lacks a skinName attribute or
            // cannot be read; such errors are logged rather than thrown.
            string skinName = "DarkSkin";
            if (!Directory.Exists(PathUtils.SkinCachPath))
            {
                Directory.CreateDirectory(PathUtils.SkinCachPath);
            }

            string configFile = Path.Combine(PathUtils.SkinCachPath, "SkinConfig.xml");
            if (!File.Exists(configFile))
            {
                this.CreateXmlFile(configFile);
            }
            else
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(configFile);
                    XmlElement root = doc.DocumentElement;
                    skinName= root.Attributes.GetNamedItem("skinName").Value;
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "Failed to get skin :" + ex.ToString(), null);
                }
            }

            return skinName;
        }

        public void UpdateSkin(string skinName)
        {
            if (!Directory.Exists(PathUtils.SkinCachPath))
            {
                Directory.CreateDirectory(PathUtils.SkinCachPath);
            }

            string configFile = Path.Combine(PathUtils.SkinCachPath, "SkinConfig.xml");
            if (!File.Exists(configFile))
            {
                this.CreateXmlFile(configFile);
            }
            else
            {
                // Only the skinName attribute of an existing file is rewritten and saved; load or
                // save errors are logged, not thrown.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(configFile);
                    XmlElement root = doc.DocumentElement;
                    root.Attributes.GetNamedItem("skinName").InnerText = skinName;
                    doc.Save(configFile);
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "Failed to set skin :" + ex.ToString(), null);
                }
            }
        }

        public void CreateXmlFile(string path)
        {
            // Writes a SkinSet root whose skinName attribute is "DarkSkin", replacing any file
            // already at path.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));

            XmlElement root = doc.CreateElement("SkinSet");
            root.SetAttribute("skinName", "DarkSkin");

            doc.AppendChild(root);

            doc.Save(path);
        }

        private void RelayMenuItemEvent(object parameter)
        {
            var skinName = parameter.ToString();
            // Skipping a repeat switch avoids re-saving the name and re-sending ThemeChange.
            if ((m_currentSkin == skinName) && (_skins != null))
                return;

            if (string.IsNullOrEmpty(skinName))
            {
                skinName = m_currentSkin;
            }

            ResourceDictionary skinResource = null;
            this.Skins.TryGetValue(skinName, out skinResource);

            // Names missing from Skins are ignored: nothing is swapped, saved or sent.
            if (skinResource == null)
                return;

            // The swap comes before the notifications, so ThemeChange listeners already see the
            // new resources.
            this.ChangeSkinResource(skinResource);
            m_currentSkin = skinName;

            //save skin config to cache
            SingletonBase<AppContextManager>.Instance.SetSkinConfig(skinName);
            Messenger.Default.Send<string>(skinName, MessageTokenType.ThemeChange);
        }

        public ResourceDictionary CurrentResource
        {
            get
            {
                // Slot 0 of the merged dictionaries is taken to be the skin; reading or replacing
                // it needs at least one merged dictionary to exist already.
                return Application.Current.Resources.MergedDictionaries[0];
            }
        }

        private void ChangeSkinResource(ResourceDictionary skin)
        {
            // Replacing instead of adding keeps exactly one skin merged at a time.
            Application.Current.Resources.MergedDictionaries[0] = skin;
        }

        /// <summary>
        /// Command that can always execute and runs the wrapped delegate; CanExecuteChanged
        /// subscribers are attached to CommandManager.RequerySuggested.
        /// </summary>
        public class RelayCommand : ICommand
        {
            private Action<object> _action;

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _action(parameter);
            }

            public RelayCommand(Action<object> action)
            {
                _action = action;
            }
        }
    }
}
