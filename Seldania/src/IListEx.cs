/*
 * The non-generic part offers BeginEdit and EndEdit, a bulk AddRange, and events for refreshing,
 * collection changes and item property changes. IListEx<T> adds IList<T> access, a typed AddRange,
 * Refresh and Move, and both forms are disposable.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Seldania
{
	public interface IListEx : IDisposable
	{
		void BeginEdit();
		void EndEdit();
		void AddRange(System.Collections.IEnumerable values);

		event EventHandler Refreshing;
		event EventHandler Refreshed;
		event System.Collections.Specialized.NotifyCollectionChangedEventHandler Changed;

		event EventHandler<CollectionItemPropertyChangedEventArgs> ItemPropertyChanged;
	}

	public interface IListEx<T> :
		System.Collections.Generic.IList<T>, IListEx
	{
		void AddRange(IEnumerable<T> items);

		void Refresh(IEnumerable<T> items);

		void Move(int oldIndex, int newIndex);
	}
}
