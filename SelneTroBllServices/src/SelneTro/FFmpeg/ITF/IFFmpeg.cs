using System.Diagnostics;

namespace SelneTro.FFmpeg.ITF
{
    /// <summary>
    /// Runs the ffmpeg program with the given arguments and returns when it has ended.
    /// </summary>
    public interface IFFmpeg
    {
        void RunCommand(string args, DataReceivedEventHandler output);
    }
}
