using System;

namespace MediaController.Common
{
    /// <summary>
    /// One res entry of a library item: its URL and the res attributes the server sent (null when
    /// absent).
    /// </summary>
    [Serializable]
    public class ResourceInfo
    {
        public string Url { get; set; }
        public string ProtocolInfo { get; set; }
        public string Duration { get; set; }
        public string Size { get; set; }
        public string Resolution { get; set; }
    }
}
