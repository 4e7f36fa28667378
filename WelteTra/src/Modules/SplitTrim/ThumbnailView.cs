namespace WelteTra.Modules.SplitTrim
{
    /// <summary>
    /// Interaction logic for ThumbnailView.xaml
    /// </summary>
    public partial class ThumbnailView
    {
        public ThumbnailView()
        {
            // Loads the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }

}
