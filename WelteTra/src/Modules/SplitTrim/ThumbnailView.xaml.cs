namespace WelteTra.Modules.SplitTrim
{
    public partial class ThumbnailView
    {

    }
}
