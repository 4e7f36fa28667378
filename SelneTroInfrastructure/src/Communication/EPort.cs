namespace SelneTro.Communication
{
    /// <summary>
    /// The engine process a request goes to.
    /// </summary>
    public enum EPort
    {
        ePortLocalBuilder,
        ePortAMEBuilder,
        ePortAudioBuilder
    }
}
