/*
 * Plain data holders for bound media lists: each list pairs display strings (a title or a date,
 * and a file count) with an ObservableCollection of entries, and both list constructors create
 * that collection so it starts empty rather than null.
 */
using System.Collections.ObjectModel;

namespace MediaController.Common
{
    public class ContentsData
    {
        public MEDIATYPE mediaType { get; set; }
        public string strFileName { get; set; }
        public string strTime { get; set; }
        public bool IsCheck { get; set; }
        public string strSize { get; set; }
    }

    public class ContentsList
    {
        public ContentsList()
        {
            listContentData = new ObservableCollection<ContentsData>();
        }
        
        public string strTitle { get; set; }
        /// <summary>
        /// Set separately; nothing here derives it from the collection's count.
        /// </summary>
        public string strFileCount { get; set; }
        public ObservableCollection<ContentsData> listContentData { get; set; }
    }

    public class PhotoData
    {
        public string strPhotoPath { get; set; }
    }

    public class PhotoList
    {
        public PhotoList()
        {
            listPhotoData = new ObservableCollection<PhotoData>();
        }

        public string strDate { get; set; }
        public string strFileCount { get; set; }
        public ObservableCollection<PhotoData> listPhotoData { get; set; }
    }
}
