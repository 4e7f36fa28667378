namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// A connection to one engine process: commands and queries go as JSON text.
    /// </summary>
    public interface ISelneTroClient
    {
        bool OpenNew(string ip, int port);
        bool SendCommand(string command);
        bool PlayControl(string command);
        string GetProperty(string command);
        bool CreateService(string command);
        string GetHwaccelAbility(string command);
        int GetFramePos(string command);
        void Close();
        void CloseAll();
        void KillProcess();
    }
}
