using System;
using System.Collections.Generic;
using System.Collections;

namespace com.lordevan.Rows {
	/// <summary>
	/// Generic imlementation of a collection
	/// </summary>
	public class GenericCollection<T> : System.Collections.CollectionBase {
		/// <summary>
		/// Add item collection
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public int Add(IEnumerable items) {
			// Returns the count before adding, which is the index of the first added item. If
			// items is empty, nothing is added and the current count comes back.
			int firstIndex = this.List.Count;
			// Each element is cast to T. A non-T element throws, and the items already added
			// before it stay in the list.
			foreach( T item in items ) {
				this.List.Add(item);
			}

			return firstIndex;
		}

		/// <summary>
		/// Add an item to the collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int Add(T item) {
			// Returns the index at which the item was stored.
			return this.List.Add(item);
		}

		/// <summary>
		/// Return true if item is in the collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Contains(T item) {
			return this.List.Contains(item);
		}

		/// <summary>
		/// Copy the collection to a new array
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(T[] array, int index) {
			this.List.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the index of the given item in the collection, or -1 if it is not
		/// in the collection
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int IndexOf(T item) {
			return this.List.IndexOf(item);
		}

		/// <summary>
		/// Insert item into the collection at specified index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void Insert(int index, T item) {
			this.List.Insert(index, item);
		}

		/// <summary>
		/// Remove item from the collection.
		/// </summary>
		/// <param name="item"></param>
		public void Remove(T item) {
			this.List.Remove(item);
		}

		/// <summary>
		/// Indexer property
		/// </summary>
		public T this[int index] {
			get {
				// The cast cannot fail for items added through this class's typed methods.
				return (T)this.List[index];
			}
			set {
				this.List[index] = value;
			}
		}
	}
}
