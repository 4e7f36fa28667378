using System.Windows;
using SelneTro.Models.CustomerListBoxModel;

namespace WelteTra.Components
{
    /// <summary>
    /// Routed event data of a clip tile's play / pause / delete: the material of that tile.
    /// </summary>
    public class ClipDisplayRoutedEventArgs : RoutedEventArgs
    {
        public ClipDisplayRoutedEventArgs(RoutedEvent routedEvent, object source, MaterialModelProxy currentModel)
            : base(routedEvent, source)
        {
            CurrentModel = currentModel;
        }

        public MaterialModelProxy CurrentModel { get; }
    }
}
