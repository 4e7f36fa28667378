using System.Threading.Tasks;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Sends command text to the engine.
    /// </summary>
    public interface ICommunication
    {
        void SendContent(string content);

        Task SendContentSync(string content);
    }
}
