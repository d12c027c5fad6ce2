/*
 * Renders objects and sequences as short diagnostic text. Dump lists every runtime property as
 * name=value, and ConvertEnumerableToString joins items with commas. Both print "<null>" for a
 * null input and strip the trailing comma.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Seldania
{
	class ObjectDumper
	{
		const string NULL_STRING = "<null>";

		public string ConvertObjectToString<T>(T value)
		{
			// default(T) boxes to a non-null value only for non-nullable value types, so those
			// skip the null check and call ToString directly.
			var isValueType = (object)default(T) != null;
			var isNullValue = Equals(value, default(T));
			if (isValueType)
				return value.ToString();
			return isNullValue ? NULL_STRING : value.ToString();
		}

		public string ConvertEnumerableToString(IEnumerable values)
		{
			var sb = new StringBuilder();
			if (values == null)
			{
				sb.Append(NULL_STRING);
			}
			else
			{
				foreach (var item in values)
				{
					sb.Append(ConvertObjectToString(item));
					sb.Append(",");
				}
				// An empty sequence leaves the builder empty, so the result is an empty string.
				if (sb.Length > 0 && sb[sb.Length - 1] == ',')
					sb.Remove(sb.Length - 1, 1);
			}
			return sb.ToString();
		}

		public string Dump(object item)
		{
			var sb = new StringBuilder();
			if (item != null)
			{
				foreach (var property in item.GetType().GetRuntimeProperties())
				{
					// An indexer has no value without its index.
					if (property.GetIndexParameters().Length > 0)
						continue;
					var nameProperty = property.Name;
					var valueProperty = property.GetValue(item, null);
					sb.AppendFormat("{0}={1},", nameProperty, ConvertObjectToString(valueProperty));
				}
				if (sb.Length > 0 && sb[sb.Length - 1] == ',')
					sb.Remove(sb.Length - 1, 1);
			}
			else
			{
				sb.Append(NULL_STRING);
			}
			return sb.ToString();
		}
	}
}
