/*
 * Wraps a single untyped Data payload for a response.
 */
namespace SelneTro.Bridge
{
    public class ResponseEntity
    {
        public object Data { get; set; }
    }
}
