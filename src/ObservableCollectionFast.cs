/*
 * An ObservableCollection that can add or remove many items and raise a single CollectionChanged
 * event, instead of one event per item. Outside Windows, each bulk method writes to the wrapped
 * Items list directly, which raises no events, and then raises one Add or Reset event itself. On
 * Windows, each method goes through the per-item base methods, which raise their own events, and
 * then returns early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

using Xamarin.Forms;

namespace telvelio
{
	internal class ObservableCollectionFast<T> : ObservableCollection<T>
	{
		public ObservableCollectionFast()
		{
		}

		public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
		{
		}

		public ObservableCollectionFast(List<T> list) : base(list)
		{
		}

		/// <summary>
		/// Gives direct access to the wrapped list; changes made through it raise no events until
		/// Reset is called.
		/// </summary>
		public IList<T> ItemList
		{
			get {
				return base.Items;
			}
		}

		public void AddRange(List<T> items, bool sendCollectionChanged = true)
		{
			if (items == null) {
				throw new ArgumentNullException("range");
			}

			// The index where the first new item will land, reported in the Add event; for
			// example, adding 3 items to 5 gives an Add of 3 items at index 5.
			var start = base.Items.Count;

			if (Device.OS == TargetPlatform.Windows) {
				for (int i = 0; i < items.Count; i++) {
					base.Add(items[i]);
				}
				return;
			} else {
				for (int i = 0; i < items.Count; i++) {
					base.Items.Add(items[i]);
				}
			}

			if (sendCollectionChanged) {
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, start));
			}
		}

		public void AddRangeStart(IEnumerable<T> range)
		{
			if (range == null) {
				throw new ArgumentNullException("range");
			}

			// Inserting each item at 0 leaves the range reversed at the front. For example, adding
			// [a,b] gives b,a,… so the copy is reversed before the event, making the reported
			// items match their new order.
			List<T> fastRange = range.ToList();

			if (Device.OS == TargetPlatform.Windows) {
				for (var i = 0; i < fastRange.Count; i++) {
					base.Insert(i, fastRange[i]);
				}
				return;
			} else {
				for (var i = 0; i < fastRange.Count; i++) {
					base.Items.Insert(0, fastRange[i]);
				}
			}

			fastRange.Reverse();
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, fastRange, 0));
		}

		public void AddRangeStartEx(List<T> items)
		{
			AddRangeAtIndex(items, 0);
		}

		public void AddRangeAtIndex(List<T> items, int index)
		{
			if (items == null) {
				throw new ArgumentNullException("range");
			}

			if (Device.OS == TargetPlatform.Windows) {
				// Inserting backwards at the same index keeps the given order; for example,
				// [a,b,c] at 2 becomes c, then b, then a at 2, which leaves a,b,c at 2..4.
				for (var i = items.Count - 1; i >= 0; i--) {
					base.Insert(index, items[i]);
				}
				return;
			} else {
				for (var i = items.Count - 1; i >= 0; i--) {
					base.Items.Insert(index, items[i]);
				}
			}

			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
		}

		public void RemoveEnd(int startIndex, bool sendCollectionChanged = true)
		{
			if (Device.OS == TargetPlatform.Windows) {
                while (base.Count > startIndex)
                {
                    base.RemoveAt(base.Count - 1);
                }
                return;
			} else {
				// Trims the list down to its first startIndex items. A Reset event is still raised
				// when nothing was removed.
				while (base.Items.Count > startIndex) {
					base.Items.RemoveAt(base.Items.Count - 1);
				}
			}


			if (sendCollectionChanged) {
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public void RemoveAt(int index, bool sendCollectionChanged = true)
		{
			if (Device.OS == TargetPlatform.Windows) {
				base.RemoveAt(index);
				return;
			} else {
				base.Items.RemoveAt(index);
			}

			if (sendCollectionChanged) {
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public void Reset()
		{
			// Contents are unchanged; the event makes bound views read the whole list again.
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
