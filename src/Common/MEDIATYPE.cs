namespace MediaController.Common
{
    /// <summary>
    /// NONE is zero and is the default for an unset value.
    /// </summary>
    public enum MEDIATYPE
    {
        NONE,
        UNKNOWN,
        FOLDER,
        MUSIC,
        MOVIE,
        PHOTO
    }
}
