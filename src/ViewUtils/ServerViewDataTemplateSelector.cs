/*
 * Picks the DataTemplate for an item in a server or library view. A ServerViewModel gets
 * ServerViewTemplate; a LibraryContainerViewModel is tested against its kind flags in a fixed
 * order and falls back to ListItemViewTemplate when none is set. Any other item gets null. The
 * templates come from the public properties and are null until assigned.
 */
namespace MediaController.ViewUtils
{
    using MediaController.ViewModels;
    using System.Windows;
    using System.Windows.Controls;

    public class ServerViewDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Backing fields for the template properties below; an unassigned one makes SelectTemplate
        /// return null for its kind.
        /// </summary>
        private DataTemplate serverViewTemplate;
        private DataTemplate listItemViewTemplate;
        private DataTemplate listAlbumViewModelTemplate;
        private DataTemplate listPlayListViewModelTemplate;
        private DataTemplate listTrackViewModelTemplate;
        private DataTemplate listPictureTrackViewModelTemplate;
        private DataTemplate listFolderViewTemplate;

        /// <summary>
        /// The setters only store the template; SelectTemplate reads the fields directly, except
        /// for ServerViewTemplate, which it reads through its property.
        /// </summary>
        public DataTemplate ListPictureTrackViewModelTemplate
        {
            get
            {
                return this.listPictureTrackViewModelTemplate;
            }
            set
            {
                this.listPictureTrackViewModelTemplate = value;
            }
        }

        public DataTemplate ListTrackViewModelTemplate
        {
            get
            {
                return this.listTrackViewModelTemplate;
            }
            set
            {
                this.listTrackViewModelTemplate = value;
            }
        }
        
        public DataTemplate ListAlbumViewModelTemplate
        {
            get
            {
                return this.listAlbumViewModelTemplate;
            }
            set
            {
                this.listAlbumViewModelTemplate = value;
            }
        }

        public DataTemplate ListPlayListViewModelTemplate
        {
            get
            {
                return this.listPlayListViewModelTemplate;
            }
            set
            {
                this.listPlayListViewModelTemplate = value;
            }
        }

        public DataTemplate ServerViewTemplate
        {
            get
            {
                return this.serverViewTemplate;
            }
            set
            {
                this.serverViewTemplate = value;
            }
        }

        public DataTemplate ListItemViewTemplate
        {
            get
            {
                return this.listItemViewTemplate;
            }
            set
            {
                this.listItemViewTemplate = value;
            }
        }


        public DataTemplate ListFolderViewTemplate
        {
            get
            {
                return this.listFolderViewTemplate;
            }
            set
            {
                this.listFolderViewTemplate = value;
            }
        }


        /// <summary>
        /// Matches the exact runtime type, so a subclass of either view model is not matched and
        /// gets null. The flag checks run in order and the first true one decides: an item that is
        /// both a music playlist and a music album gets the playlist template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item.GetType() == typeof(ServerViewModel))
            {
                return this.ServerViewTemplate;
            }
            
            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsMusicPlayList)
            {
                return this.listPlayListViewModelTemplate;
            }

            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsMusicAlbum)
            {
                return this.listAlbumViewModelTemplate;
            }
            
            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsPhotoAlbum)
            {
                // Photo albums share the track template with music tracks.
                return this.listTrackViewModelTemplate;
            }

            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsMusicTrack)
            {
                return this.listTrackViewModelTemplate;
            }

            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsPictureTrack)
            {
                return this.listPictureTrackViewModelTemplate;
            }

            // Video tracks share the picture-track template.
            if (item.GetType() == typeof(LibraryContainerViewModel) && ((LibraryContainerViewModel)item).IsVideoTrack)
            {
                return this.listPictureTrackViewModelTemplate;
            }

            // A container with none of the flags set gets the list item template.
            if (item.GetType() == typeof(LibraryContainerViewModel))
            {
                return this.listItemViewTemplate;
            }
            
            // Null means this selector picks no template for the item.
            return null;
        }
    }
}
