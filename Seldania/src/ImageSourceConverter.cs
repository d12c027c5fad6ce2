/*
 * Turns a user's photo as the server sends it (base64 of the picture) into an ImageSource; an
 * empty photo gives null. A photo the device keeps as a file (the repository holds the path of
 * the user's uploaded photo) is that file.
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
			if (File.Exists(photo))
				return ImageSource.FromFile(photo);
			var bytes = System.Convert.FromBase64String(photo);
			return ImageSource.FromStream(() => new MemoryStream(bytes));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
