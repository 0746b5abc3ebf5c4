namespace MediaController.Common
{
    /// <summary>
    /// Kind of renderer, which picks its icon. UNKNOWN is zero and is the default for an unset
    /// value; LOCAL is the player on this PC.
    /// </summary>
    public enum RENDERERTYPE
    {
        UNKNOWN,
        LOCAL,
        NETBOOK,
        TV,
        DESKTOP,
        PHOTOFRAME,
        SPEAKER,
        MOBILEPHONE,
        QUAVILORCOMPUTER,
        QUAVILORTV
    }
}
