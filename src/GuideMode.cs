namespace MediaController
{
    /// <summary>
    /// The guide page shown; Summary is zero and is the default for an unset value.
    /// </summary>
    public enum GuideMode
    {
        Summary,
        Network,
        LocalServer,
        RemoteServer,
        Player
    }
}
