/*
 * Turns a user's photo as the server sends it (base64 of the picture) into an ImageSource; an
 * empty photo gives null.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Seldania
{
	public class ImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var photo = value as string;
			if (String.IsNullOrWhiteSpace(photo))
				return null;
			var bytes = System.Convert.FromBase64String(photo);
			return ImageSource.FromStream(() => new MemoryStream(bytes));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
