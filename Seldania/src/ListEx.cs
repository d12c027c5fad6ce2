/*
 * Implements a list over an inner ObservableCollection and relays each inner change as its own
 * CollectionChanged, plus Count and Item[] notifications. A separate Changed event fires once per
 * outermost edit. Every mutator wraps its work in BeginEdit/EndEdit, a nesting counter, so a
 * compound operation such as Refresh or Move raises a single Changed Reset at the end. With item
 * monitoring on, element PropertyChanged events are forwarded as ItemPropertyChanged. The
 * UI-dispatched property-change base and the service locator that builds every app service also
 * live here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Seldania
{
	public class ListEx<T> : DisposableObject, IListEx<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
	{
		readonly ObservableCollection<T> _list;
		readonly ObjectDumper _objectDumper;
		bool _enableItemMonitoring;
		/// <summary>
		/// Nesting depth of open edits. Changed fires only when it returns to zero, so every
		/// BeginEdit needs a matching EndEdit or Changed stops firing.
		/// </summary>
		int _lockCounter;

		NotifyCollectionChangedEventHandler _handlerCollectionChanged;
		PropertyChangedEventHandler _handlerPropertyChanged;

		public ListEx(bool enableItemMonitoring = false)
		{
			_list = new ObservableCollection<T>();
			_enableItemMonitoring = enableItemMonitoring;
			_objectDumper = new ObjectDumper();
			_list.CollectionChanged += HandleInternalListChanged;
		}

		public event EventHandler<CollectionItemPropertyChangedEventArgs> ItemPropertyChanged;

		public bool EnableItemMonitoring
		{
			get
			{
				return _enableItemMonitoring;
			}
			set
			{
				// Only a real toggle walks the items, so setting the same value twice never
				// subscribes an item's handler twice.
				var changed = !Equals(_enableItemMonitoring, value);
				_enableItemMonitoring = value;
				if (changed)
				{
					foreach (var item in this)
					{
						if (_enableItemMonitoring)
							AttachItemEventHandlers(item);
						else
							DetachItemEventHandlers(item);
					}
				}
			}
		}

		public void BeginEdit()
		{
			_lockCounter++;
		}

		public void EndEdit()
		{
			_lockCounter--;
			// Example: AddRange of three items raises the counter to 1, each Add moves it to 2 and
			// back to 1, and only the final EndEdit reaches 0 and raises one Changed.
			if (_lockCounter == 0)
			{
				NotifyChanged();
			}
		}

		public event EventHandler Refreshing;

		public event EventHandler Refreshed;

		public void AddRange(IEnumerable<T> values)
		{
			BeginEdit();
			try
			{
				foreach (var item in values)
				{
					Add(item);
				}
			}
			finally
			{
				EndEdit();
			}
		}

		/// <summary>
		/// Single point where elements enter the inner list. Subclasses override it to choose the
		/// position, and every path, including the indexer setter, passes through it.
		/// </summary>
		protected virtual void InsertItem(int index, T item)
		{
			_list.Insert(index, item);
			OnItemAdded(item);
		}

		void HandleInternalListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Relays every inner change at once, with this list as sender, whatever the edit
			// counter holds.
			if (_handlerPropertyChanged != null)
			{
				_handlerPropertyChanged(this, new PropertyChangedEventArgs("Count"));
				_handlerPropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
			}
			if (_handlerCollectionChanged != null)
			{
				_handlerCollectionChanged(this, e);
			}
		}

		void OnItemAdded(object o)
		{
			if (EnableItemMonitoring)
				AttachItemEventHandlers(o);
		}

		void OnItemRemoved(object o)
		{
			// Detaching runs even with monitoring off. Removing a handler that was never added has
			// no effect.
			DetachItemEventHandlers(o);
		}

		public void Move(int oldIndex, int newIndex)
		{
			BeginEdit();
			// The insert index applies to the already shortened list. For [a,b,c], Move(0,2)
			// removes a to give [b,c] and then yields [b,c,a].
			var item = this[oldIndex];
			RemoveAt(oldIndex);
			Insert(newIndex, item);
			EndEdit();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(T item)
		{
			BeginEdit();
			InsertItem(_list.Count, item);
			EndEdit();
		}

		event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
		{
			add { _handlerCollectionChanged += value; }
			remove { _handlerCollectionChanged -= value; }
		}

		public event NotifyCollectionChangedEventHandler Changed;

		public void Clear()
		{
			BeginEdit();
			// Handlers are detached from every element before the inner list is emptied, because
			// afterwards the items can no longer be enumerated.
			foreach (var item in _list)
			{
				OnItemRemoved(item);
			}
			_list.Clear();
			EndEdit();
		}

		int IList.Add(Object value)
		{
			var item = (T)value;
			Add(item);
			// Reports the index of the first equal element. For a sorted subclass, this is where
			// the new item landed, since it goes ahead of its equals.
			return IndexOf(item);
		}

		void IList.Clear()
		{
			Clear();
		}

		void IList.Insert(int index, Object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(Object value)
		{
			Remove((T)value);
		}

		void NotifyChanged()
		{
			if (Changed != null)
			{
				Changed(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public void Refresh(IEnumerable<T> values)
		{
			BeginEdit();
			// Refreshing fires before the clear and Refreshed fires after the new items are in.
			// The outer BeginEdit holds Changed back until both have run.
			NotifyRefreshing();
			Clear();
			AddRange(values);
			NotifyRefreshed();
			EndEdit();
		}

		void NotifyRefreshing()
		{
			if (Refreshing != null)
			{
				Refreshing(this, EventArgs.Empty);
			}
		}

		void NotifyRefreshed()
		{
			if (Refreshed != null)
			{
				Refreshed(this, EventArgs.Empty);
			}
		}

		bool IList.Contains(Object value)
		{
			return ((IList)_list).Contains(value);
		}

		public override string ToString()
		{
			return _objectDumper.ConvertEnumerableToString(this);
		}

		int IList.IndexOf(Object value)
		{
			return ((IList)_list).IndexOf(value);
		}

		void AttachItemEventHandlers(object o)
		{
			var observable = o as INotifyPropertyChanged;
			if (observable != null)
				observable.PropertyChanged += HandleItemPropertyChanged;
		}

		void DetachItemEventHandlers(object o)
		{
			var observable = o as INotifyPropertyChanged;
			if (observable != null)
				observable.PropertyChanged -= HandleItemPropertyChanged;
		}

		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add { _handlerPropertyChanged += value; }
			remove { _handlerPropertyChanged -= value; }
		}

		void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			var item = (T)sender;
			NotifyItemPropertyChanged(item, args.PropertyName);
		}

		void NotifyItemPropertyChanged(T item, string propertyName)
		{
			if (ItemPropertyChanged != null)
				ItemPropertyChanged(this, new CollectionItemPropertyChangedEventArgs(this, item, propertyName));
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)_list).CopyTo(array, index);
		}

		object ICollection.SyncRoot
		{
			get { return ((ICollection)_list).SyncRoot; }
		}

		bool ICollection.IsSynchronized
		{
			get { return ((ICollection)_list).IsSynchronized; }
		}

		int ICollection.Count
		{
			get { return Count; }
		}

		/// <summary>
		/// Casts each element lazily, so a non-T element throws InvalidCastException partway
		/// through, after the earlier elements were already added.
		/// </summary>
		void IListEx.AddRange(IEnumerable values)
		{
			AddRange(values.Cast<T>());
		}

		public bool Contains(T item)
		{
			return _list.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_list.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			BeginEdit();
			// The handler is detached before removal. If the item is absent, Remove returns false
			// and the list is unchanged, though Changed still fires.
			OnItemRemoved(item);
			var result = _list.Remove(item);
			EndEdit();
			return result;
		}

		public int Count
		{
			get { return _list.Count; }
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		bool IList.IsFixedSize
		{
			get { return ((IList)_list).IsFixedSize; }
		}

		public int IndexOf(T item)
		{
			return _list.IndexOf(item);
		}

		public virtual void Insert(int index, T item)
		{
			BeginEdit();
			InsertItem(index, item);
			EndEdit();
		}

		public void RemoveAt(int index)
		{
			BeginEdit();
			OnItemRemoved(this[index]);
			_list.RemoveAt(index);
			EndEdit();
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (T)value;
			}
		}

		public T this[int index]
		{
			get
			{
				return _list[index];
			}
			set
			{
				// Replacement removes the element at the given index and then inserts the new one
				// through InsertItem there.
				BeginEdit();
				RemoveAt(index);
				InsertItem(index, value);
				EndEdit();
			}
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Clear detaches item handlers first. Then the inner-list subscription is dropped, so this
		/// object no longer relays changes.
		/// </summary>
		protected override void DisposeInternal()
		{
			Clear();
			_list.CollectionChanged -= HandleInternalListChanged;
			base.DisposeInternal();
		}
	}

	public abstract class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handlers run through App.UIDispatcher. The null check repeats inside the dispatched
		/// action because every subscriber may have left before it runs.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				App.UIDispatcher.Dispatch(() =>
				{
					if (PropertyChanged != null)
					{
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
					}
				});
			}
		}
	}

	public class ServiceLocator : IServiceLocator
	{
		/// <summary>
		/// Logger is built and initialized early, so it already exists when later services receive
		/// this locator in Init. Each service passed through an IInitializable cast must implement
		/// that interface, or the cast throws InvalidCastException.
		/// </summary>
		public void Init(IHttp http)
		{
			Localize = Xamarin.Forms.DependencyService.Get<ILocalize>();
			Configuration = new Configuration();
			((IInitializable)Configuration).Init(this);
			Logger = new Logger();
			((IInitializable)Logger).Init(this);
			Platform = Xamarin.Forms.DependencyService.Get<IPlatform>();
			OneSignal = Xamarin.Forms.DependencyService.Get<IOneSignal>();
			((IInitializable)OneSignal).Init(this);
			SecureStore = Xamarin.Forms.DependencyService.Get<ISecureStore>();
			ImageProcessor = Xamarin.Forms.DependencyService.Get<IImageProcessor>();
			Storage = Xamarin.Forms.DependencyService.Get<IStorage>();
			Sound = new Sound();
			((IInitializable)Sound).Init(this);
			Http = http;
			((IInitializable)http).Init(this);
			Api = new Api();
			((IInitializable)Api).Init(this);
			State = new State();
			((IInitializable)State).Init(this);
			AdInterstitial = Xamarin.Forms.DependencyService.Get<IAdInterstitial>();
			((IInitializable)AdInterstitial).Init(this);
			// The other generation's screens look the running services up by their interfaces.
			Xamarin.Forms.DependencyService.RegisterSingleton(Configuration);
			Xamarin.Forms.DependencyService.RegisterSingleton(Logger);
			Xamarin.Forms.DependencyService.RegisterSingleton(Api);
			Xamarin.Forms.DependencyService.RegisterSingleton(State);
			Xamarin.Forms.DependencyService.RegisterSingleton<IPopupService>(new PopupService());
			// The other generation's store: SQLite (the head's IData, which opens the database of
			// this start's storage in Init), the repository over it, and the chat messages.
			Xamarin.Forms.DependencyService.Get<IData>().Init().GetAwaiter().GetResult();
			var repository = new Repository();
			Xamarin.Forms.DependencyService.RegisterSingleton<IRepository>(repository);
			repository.Init().GetAwaiter().GetResult();
			Xamarin.Forms.DependencyService.RegisterSingleton<IChatMessageManager>(new ChatMessageManager());
		}

		public IConfiguration Configuration { get; private set; }
		public ILocalize Localize { get; private set; }
		public IHttp Http { get; private set; }
		public IState State { get; private set; }
		public IApi Api { get; private set; }
		public ISecureStore SecureStore { get; private set; }
		public IAdInterstitial AdInterstitial { get; private set; }
		public IImageProcessor ImageProcessor { get; private set; }
		public ISound Sound { get; private set; }
		public IStorage Storage { get; private set; }
		public ILogger Logger { get; private set; }
		public IOneSignal OneSignal { get; private set; }
		public IPlatform Platform { get; private set; }
	}
}
