using System.Runtime.Serialization;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// Content of PRE_FULL_SCREEN: moves the main preview into (or out of) the full screen window.
    /// </summary>
    [DataContract]
    public class FullScreenInstruction
    {
        [DataMember]
        public bool FullScreen { get; set; }

        [DataMember]
        public string Profile { get; set; }

        [DataMember]
        public int WindowID { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public int Position { get; set; }
    }
}
