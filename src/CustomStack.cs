/*
 * Keeps a last-in, first-out list in an ObservableCollection so bindings can watch it, with index
 * pointing at the top item. Index stays equal to Count - 1 only while the list is changed through
 * Push and Pop, and reads with no item at the position give default(T).
 */
using System.Collections.ObjectModel;

namespace MediaController
{
    public class CustomStack<T>
    {
        public ObservableCollection<T> List { get { return list; } }
        public int Index { get { return index; } }

        public T this[int ix]
        {
            get
            {
                // Out-of-range indexes, negative ones included, return default(T) instead of
                // throwing; for example ix = 3 on a three-item list gives default(T).
                if (ix > -1 && ix < list.Count)
                    return list[ix];
                else
                    return default(T);
            }
        }

        public T CurrentItem
        {
            get
            {
                if (index != -1)
                    return list[index];
                else
                    return default(T);
            }
        }

        public void Push(T item)
        {
            list.Add(item);
            index++;
        }

        public void Pop()
        {
            if (index > -1 && list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
                index--;
            }
        }

        private int index = -1;

        private ObservableCollection<T> list = new ObservableCollection<T>();
    }
}
