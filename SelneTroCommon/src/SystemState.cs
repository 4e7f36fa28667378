/*
 * Process-wide flags kept in static properties that any code may set and read, with no locking or
 * change notice.
 */
namespace SelneTro.Common
{
    public static class SystemState
    {
        public static bool IsExporting { get; set; }

        /// <summary>
        /// A property panel holds edits not yet taken into the project.
        /// </summary>
        public static bool IsEditState { get; set; }
    }
}
