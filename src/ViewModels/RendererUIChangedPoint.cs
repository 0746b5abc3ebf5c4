namespace MediaController.ViewModels
{
    /// <summary>
    /// Changed point of UI by Renderer state
    /// </summary>
    public enum RendererUIChangedPoint
    {
        /// <summary>
        /// Identifies which part of the UI must refresh after a renderer state change; OnOrOff is
        /// the zero default.
        /// </summary>
        OnOrOff,
        CenterOrNot,
        CurrentItem,
        PlayState,
        TrackPosition,
        PlayListOrder,
        PlayListCount,
        DeviceType,
        Property,
        Volume
    }
}
