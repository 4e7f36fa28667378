using SelneTro.Bll.CoreServices;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.Communication.ITF
{
    /// <summary>
    /// Requests to the engine's builder services (probe, preview picture, audio data). Each port
    /// is served by one of the engine contexts the application keeps open; Send returns the
    /// engine's reply text (empty when there is none).
    /// </summary>
    public class IPCContainer
    {
        public static ISelneTroClient ClientOf(EPort port)
        {
            switch (port)
            {
                case EPort.ePortAMEBuilder:
                    return SelneTroClient.PreviewContext;
                case EPort.ePortAudioBuilder:
                    return SelneTroClient.CutContext;
                default:
                    return SelneTroClient.DefaultContext;
            }
        }

        /// <summary>
        /// writesFile marks requests whose result is a file (OutFile) rather than the reply.
        /// </summary>
        public CommandModel BuildCommand(MovieCommand command, object content, bool writesFile = false)
        {
            var model = new CommandModel();
            model.Add(command, content);
            model.CreateJson();
            return model;
        }

        public string Send(EPort port, CommandModel model, int timeoutMs)
        {
            var client = ClientOf(port);
            if (client == null || model == null)
                return string.Empty;
            return client.GetProperty(model.JsonContent) ?? string.Empty;
        }

        /// <summary>
        /// The contexts are opened by the application; a port is usable when its context exists.
        /// </summary>
        public bool Start(EPort port)
        {
            return ClientOf(port) != null;
        }

        /// <summary>
        /// The shared context stays open for its other users.
        /// </summary>
        public void Stop(EPort port)
        {
        }
    }
}
