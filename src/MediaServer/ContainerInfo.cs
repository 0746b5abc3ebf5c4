namespace MediaController.MediaServer
{
    /// <summary>
    /// A predefined container of a media server model, as listed in Resources/Containers.xml.
    /// </summary>
    public class ContainerInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool IsAlbum { get; set; }
        public bool IsTop { get; set; }
        /// <summary>
        /// "Album" or "Artist" makes a search in this container match that property instead of
        /// the title.
        /// </summary>
        public string SearchKey { get; set; }
    }
}
