namespace WelteTra.Primitives.MarkupConverter
{
    /// <summary>
    /// Writes the edited canvas items back into the caption page, scaled to the target screen.
    /// </summary>
    public interface IXamlToHtmlConverter
    {
        string ConverterTo(double screenScale);
    }
}
