namespace MediaController.ViewUtils
{
    /// <summary>
    /// Actions that can be bound to a keyboard shortcut
    /// </summary>
    public enum KeyboardAction
    {
        /// <summary>
        /// Play is zero and is the default for an unset action.
        /// </summary>
        Play,
        Stop,
        PreviousTrack,
        NextTrack,
        Repeat,
        FastForwardTrack,
        RewindTrack,
        VolumeUp,
        VolumeDown,
        Mute
    }
}
