/*
 * Property-change event data that also carries the collection that raised it and the item whose
 * property changed.
 */
using System.Collections;
using System.ComponentModel;

namespace Seldania
{
	public class CollectionItemPropertyChangedEventArgs : PropertyChangedEventArgs
	{
		public object Item { get; private set; }
		public IEnumerable Collection { get; private set; }

		public CollectionItemPropertyChangedEventArgs(IEnumerable collection, object item, string propertyName)
			: base(propertyName)
		{
			Collection = collection;
			Item = item;
		}
	}
}
