namespace MediaController.Common
{
    /// <summary>
    /// Each value is the index of its file in DefineClass.SOUND_FILE_NAME.
    /// </summary>
    public enum SOUND_EFFECT
    {
        APPMODE_GROW_UP = 31,
        APPMODE_GROW_DOWN = 32,
        MOVE_TO_LEFT_SPACE = 35,
        PROGRAM_ON = 36
    }
}
