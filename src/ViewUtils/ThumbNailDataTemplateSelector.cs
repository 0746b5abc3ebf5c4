/*
 * Chooses a thumbnail template for each playlist item from its media type, treating the item as a
 * PlayListItemViewModel.
 */
namespace MediaController.ViewUtils
{
    using System.Windows;
    using System.Windows.Controls;

    using MediaController.Common;
    using MediaController.ViewModels;

    internal class ThumbNailDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PhotoThumbNail { get; set; }
        public DataTemplate MovieThumbNail { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Photos get PhotoThumbNail; movies and every other media type get MovieThumbNail.
            if ((item as PlayListItemViewModel).MediaType == MEDIATYPE.PHOTO)
                return PhotoThumbNail;
            if ((item as PlayListItemViewModel).MediaType == MEDIATYPE.MOVIE)
                return MovieThumbNail;
            return MovieThumbNail;
        }
    }
}
