namespace MediaController.Common
{
    /// <summary>
    /// Transport state of a renderer. UnKnown is zero and is the default for an unset value;
    /// Invoke marks a command sent and not yet answered.
    /// </summary>
    public enum PlayState
    {
        UnKnown,
        NoMediaPresent,
        Stopped,
        Play,
        Pause,
        Transitioning,
        Invoke
    }
}
