/*
 * Picks the playlist row template. Items that are PlayListItemViewModel with IsPictureTrack true
 * get the picture template, and everything else, including null or other types, gets the track
 * template.
 */
using System.Windows;
using System.Windows.Controls;
using MediaController.ViewModels;

namespace MediaController.ViewUtils
{
    public class PlayListDataTemplateSelector : DataTemplateSelector
    {
        //We need to specify the two templates to be used.
        private DataTemplate listTrackViewModelTemplate;
        private DataTemplate listPictureTrackViewModelTemplate;

        public DataTemplate ListPictureTrackViewModelTemplate
        {
            get { return listPictureTrackViewModelTemplate; }
            set { listPictureTrackViewModelTemplate = value; }
        }

        public DataTemplate ListTrackViewModelTemplate
        {
            get { return listTrackViewModelTemplate; }
            set { listTrackViewModelTemplate = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var track = item as PlayListItemViewModel;
            if (track != null && track.IsPictureTrack)
            {
                return ListPictureTrackViewModelTemplate;
            }
            else
            {
                // If this property was never set, the null template leaves WPF to show the item
                // without one.
                return ListTrackViewModelTemplate;
            }
        }
    }
}
