/*
 * Holds an ordered list of library containers and a shared cursor, lastIndex, that marks both
 * where the next item is inserted and where the next id search starts. Adds and removes apply
 * here, optionally skipping items whose UniqueTag is already present, then repeat on the Parent
 * collection, so every collection up the chain sees the change. Changes to Items happen under a
 * lock on the list, and the events are raised after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MediaController.Common
{
	public class LibraryCollection
	{
		/// <summary>
		/// Kept between -1 and Items.Count - 1; at -1 the next insert goes to the front and the
		/// next search starts at index 0.
		/// </summary>
		int					lastIndex = -1;

		/// <summary>
		/// Parent and CheckUniqueItem are not serialized, so after XML loading they hold the
		/// constructor defaults.
		/// </summary>
		[XmlIgnore]
		public LibraryCollection Parent
		{ get; set; }

		[XmlIgnore]
		public bool CheckUniqueItem
		{ get; set; }

		[XmlElement]
		public List<LibraryContainer> Items
		{ get; set; }

		public event EventHandler<LibraryAggregatoinEventArgs> ItemAdded;
		public event EventHandler<LibraryAggregatoinEventArgs> ItemRemoved;
		public event EventHandler AllItemCleared;
		public event EventHandler ServerItemCleared;

		public LibraryCollection()
		{
			Parent = null;
			CheckUniqueItem = false;

			Items = new List<LibraryContainer>();
		}

		/// <summary>
		/// The Parent gets the same container and applies its own CheckUniqueItem setting, so an
		/// item rejected as a duplicate here is still offered higher up.
		/// </summary>
		public void AddItem(LibraryContainer lc)
		{
			if (!CheckUniqueItem)
				    AddItemToLibrary(lc);
				else
				    AddUniqueItem(lc);

			if (Parent != null)
				Parent.AddItem(lc);
		}

		public void RemoveItem(LibraryContainer lc)
		{
			RemoveItemFromLibrary(lc);

			if (Parent != null)
				Parent.RemoveItem(lc);
		}

		public List<LibraryContainer> GetMusicItem()
		{
			return Items.Where(lc => lc.IsMusicItem).ToList();
		}
		public List<LibraryContainer> GetVideoItem()
		{
			return Items.Where(lc => lc.IsVideoItem).ToList();
		}
		public List<LibraryContainer> GetPhotoItem()
		{
			return Items.Where(lc => lc.IsPhotoItem).ToList();
		}

		/// <summary>
		/// The whole source collection is passed to Parent, not only the items this collection
		/// accepted.
		/// </summary>
		public void AddCollection(LibraryCollection collection)
		{
			if (CheckUniqueItem)
			{
				foreach (LibraryContainer lc in collection.Items)
				      AddUniqueItem(lc);
			}
			else
			{
				foreach (LibraryContainer lc in collection.Items)
					      AddItemToLibrary(lc);
			}
			if(Parent != null)
				Parent.AddCollection(collection);
			    
		}
		
		public bool UpdateItem(UPNPAVTOOLKITlib.IUPnPObject obj)
		{
			LibraryContainer lc;
			lock(Items)
			{
				lc = FindItem(obj.Id);
				if (lc != null)
				{
					lc.InternalObject = obj;
					return true;
				}
			}
			return false;
		}

		public bool UpdateItem(UPNPAVTOOLKITlib.IUPnPObject obj, string path, bool inStorageFolder)
		{
			LibraryContainer lc;
			lock (Items)
			{
				lc = FindItem(obj.Id);
				if (lc != null)
				{
					lc.InternalObject = obj;

					// True sets StoragePath and false sets LibraryPath; the other path keeps its
					// value.
					if (inStorageFolder)
						lc.StoragePath = path;
					else
						lc.LibraryPath = path;

					return true;
				}
			}
			return false;
		}

		public bool UpdateItem(string id, string path, bool inStorageFolder)
		{
			LibraryContainer lc;
			lock (Items)
			{
				lc = FindItem(id);
				if (lc != null)
				{
					if (inStorageFolder)
						lc.StoragePath = path;
					else
						lc.LibraryPath = path;

					return true;
				}
			}
			return false;
		}

		//asynchrounous -> LibraryContainer could be changed after
		//function return.
		public LibraryContainer FindItem(string id)
		{
			//if no item exist in collection, do not need to lock it
			if (Items.Count == 0)
				return null;

		    // The search starts just after the cursor and wraps around. For example, with 4 items
		    // and lastIndex 2 it checks 3, 0, 1, 2 and stops when it is back at 3.
		    int findPosition = lastIndex + 1;
		    if (findPosition >= Items.Count)
		        findPosition = 0;

		    int        checkPosition = findPosition;

		    do
		    {
		        if (Items[findPosition].Id.Equals(id))
		        {
		            // A hit moves the cursor, so the next AddItemToLibrary inserts right after the
		            // found item.
		            lastIndex = findPosition;

		            return Items[findPosition];
		        }
		        else
		        {
		            findPosition++;
		            if (findPosition >= Items.Count)
		                findPosition = 0;
		        }
		    } while (findPosition != checkPosition);

		    return null;
		}
                                                                                                                                   
		public bool UniqueItem(LibraryContainer item)
		{
			// Duplicates are judged by UniqueTag, not by Id or reference.
			if (Items.FirstOrDefault(lc => lc.UniqueTag.Equals(item.UniqueTag)) != null)
				return false;

			return true;
		}
		
		public void ClearAllItems()
		{
			ClearAllItemsFromLibrary(false);
		}
		public void SilentClearAllItems()
		{
			ClearAllItemsFromLibrary(true);
		}
				
		public void ClearServerItems(string strServerUDN)
		{
			int i;
			lock (Items)
			{
				// Walks backwards so RemoveAt does not shift items not yet checked.
				if (Items.Count <= 0)
					return;

				//역순으로, 0번 항목까지 모두 체크
				for (i = Items.Count - 1; i >= 0; i--)
				{
					// Items without a Server are kept, and no event is raised for removed items.
					if (Items[i].Server != null && Items[i].Server.UniqueDeviceName == strServerUDN)
					{
						Items.RemoveAt(i);
						// A removal at or before the cursor pulls it back one step so it stays on
						// the same item.
						if (i <= lastIndex)
							lastIndex--;
					}
				}
			}

		}



		//private method
		private bool AddUniqueItem(LibraryContainer item)
		{
			if (UniqueItem(item))
			{
				AddItemToLibrary(item);
				return true;
			}

			return false;
		}


		private void AddItemToLibrary(LibraryContainer item)
		{
			lock(Items)
			{
				// The item goes in right after the cursor, which then advances, so consecutive
				// adds keep their order. For example, with [A,B,C] and lastIndex 0, adding D gives
				// [A,D,B,C] and lastIndex 1.
				Items.Insert(++lastIndex, item);
			}

			if (ItemAdded != null)
				ItemAdded(this, new LibraryAggregatoinEventArgs(item, null));
		}

		private void RemoveItemFromLibrary(LibraryContainer item)
		{
			lock (Items)
			{
				// The cursor moves back only when the item was really present at or before it,
				// though the event is raised either way.
				int index = Items.IndexOf(item);
				if (index >= 0)
				{
					Items.RemoveAt(index);
					if (index <= lastIndex)
						lastIndex--;
				}
			}

			if (ItemRemoved != null)
				ItemRemoved(this, new LibraryAggregatoinEventArgs(null, item));
		}

		private void ClearAllItemsFromLibrary(bool silent)
		{
			lock (Items)
			{
				Items.Clear();
				lastIndex = -1;
			}

			// A silent clear still empties the list and resets the cursor; it only skips the
			// event.
			if (AllItemCleared != null && !silent)
				AllItemCleared(this, new EventArgs());
		}
	}
}
