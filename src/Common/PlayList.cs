/*
 * Data holder for one playlist entry: media type, title and time text.
 */
namespace MediaController.Common
{
    using System;

    public class PlayList
    {
        public MEDIATYPE mediaType { get; set; }
        public String strTitle { get; set; }
        public String strTime { get; set; }
    }
}
