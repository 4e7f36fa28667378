/*
 * A command string paired with untyped content, listed by IJsonObject.
 */
namespace SelneTro.Models.Interfaces
{
    public interface IAction
    {
        string Command { get; set; }
        object Content { get; set; }
    }
}
