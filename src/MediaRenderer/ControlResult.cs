namespace MediaController.MediaRenderer
{
    /// <summary>
    /// Outcome of one renderer command: whether it succeeded and, if not, which error.
    /// </summary>
    public class ControlResult
    {
        public bool bSuccess;

        public StandardError errorCode;
    }
}
