using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// An ObservableCollection that can put its items in order of a key.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public SortableObservableCollection()
        {
        }

        public SortableObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Sorts in ascending order of the key by moving the items in place, so bound views see
        /// moves rather than a reset.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector)
        {
            List<T> sorted = this.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    Move(oldIndex, i);
                }
            }
        }
    }
}
