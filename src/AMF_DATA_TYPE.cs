namespace AMF
{
    /// <summary>
    /// The numbers are passed to native code as int, so they must not be renumbered.
    /// </summary>
    public enum AMF_DATA_TYPE : int
    {
        BUFFER = 0,
        SURFACE = 1,
        AUDIO_BUFFER = 2,
        /// <summary>
        /// The gap after AUDIO_BUFFER keeps custom types apart from the built-in ones.
        /// </summary>
        USER = 1000, //custom dimension recognized by providers

    }
}
