/*
 * Carries a request's Path, untyped Data and IsSaveAs flag.
 */
namespace SelneTro.Bridge
{
    public class RequestEntity
    {
        public string Path { get; set; }

        public object Data { get; set; }

        public bool IsSaveAs { get; set; }
    }
}
