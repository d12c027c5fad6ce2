/*
 * Keeps elements in ascending CompareTo order. It ignores the requested index and inserts before
 * the first element not less than the new one, so for [1,3,5], adding 3 lands at index 1.
 */
using System;

namespace Seldania
{
	public class SortedListEx<T> : ListEx<T> where T : IComparable
	{
		public SortedListEx()
			: base(false)
		{
		}

		protected override void InsertItem(int index, T item)
		{
			for (int i = 0; i < Count; i++)
			{
				switch (Math.Sign(this[i].CompareTo(item)))
				{
				case -1:
					continue;
				case 0:
				case 1:
					base.InsertItem(i, item);
					return;
				}
			}
			base.InsertItem(Count, item);
		}
	}
}
