namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// The text properties the caption editor reads and sets on the selected text item.
    /// </summary>
    public enum FontProperty
    {
        FontFamily,
        FontSize,
        FontLineSpacing,
        FontIsBold,
        FontIsItalic,
        FontAlignment,
        Foreground,
        Background
    }
}
