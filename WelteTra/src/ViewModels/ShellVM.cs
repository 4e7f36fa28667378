/*
 * Shell view model holding the busy flag, the busy message, the busy overlay's visibility and a
 * Major.Minor product version. IsBusy drives the visibility, and the version is read once from
 * this assembly's file version info.
 */
using SelneTro.Common.Base;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace WelteTra.ViewModels
{
    public class ShellVM : ViewModelBase
    {
        private bool _isBusy;
        private string _busyContent;
        private Visibility _busyControlVisibility;

        private string productVersion;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Visibility is set before the equality check, so every IsBusy assignment realigns
                // it, even with an unchanged value.
                BusyControlVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(() => IsBusy);
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                if (value == _busyContent) return;
                _busyContent = value;
                OnPropertyChanged(() => BusyContent);
            }
        }

        public Visibility BusyControlVisibility
        {
            get { return _busyControlVisibility; }
            set
            {
                if (_busyControlVisibility == value) return;
                _busyControlVisibility = value;
                OnPropertyChanged(() => BusyControlVisibility);
            }
        }

        public string ProductVersion
        {
            get => productVersion;
            set => SetProperty(ref productVersion, value, "ProductVersion");
        }

        public ShellVM()
        {
            IsBusy = false;
            BusyControlVisibility = Visibility.Collapsed;

            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            productVersion = $"{versionInfo.ProductMajorPart}.{versionInfo.ProductMinorPart}";
        }
    }
}
