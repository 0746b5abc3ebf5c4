using System.Collections.ObjectModel;

namespace MediaController.ViewModels
{
    /// <summary>
    /// A renderer's playlist in play order; the card's list binds to it. RendererState changes it.
    /// </summary>
    public class PlayListViewModel : ObservableCollection<PlayListItemViewModel>
    {
        /// <summary>
        /// indexTo is the item's place after the move, as for ObservableCollection.Move.
        /// </summary>
        public new void MoveItem(int indexFrom, int indexTo)
        {
            Move(indexFrom, indexTo);
        }

        public void RemoveItem(PlayListItemViewModel item)
        {
            Remove(item);
        }
    }
}
