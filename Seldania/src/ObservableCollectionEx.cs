/*
 * Extends the observable collection with bulk loading. AddRange writes straight to the backing
 * Items list, so no per-item events fire, and then raises Count, Item[] and a single Reset. Reset
 * clears the collection first and then does the same.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldania
{
	public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		public ObservableCollectionEx() :
			base()
		{
		}

		public ObservableCollectionEx(IEnumerable<T> collection)
			: base(collection)
		{
		}

		public ObservableCollectionEx(List<T> list)
			: base(list)
		{
		}

		public void AddRange(IEnumerable<T> range)
		{
			foreach (var item in range)
				Items.Add(item);
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Reset(IEnumerable<T> range)
		{
			Items.Clear();
			AddRange(range);
		}
	}
}
