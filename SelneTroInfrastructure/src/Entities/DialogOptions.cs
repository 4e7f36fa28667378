using System.Windows;

namespace SelneTro.Infrastructure.Entities
{
    /// <summary>
    /// What a dialog shows: title, message, buttons and size (0 x 0: the content's size).
    /// </summary>
    public class DialogOptions
    {
        public ButtonType Buttons { get; set; }
        public string DialogMessage { get; set; }
        public string DialogTitle { get; set; }
        public Size DialogSize { get; set; }
        public bool AllowResize { get; set; }
    }
}
