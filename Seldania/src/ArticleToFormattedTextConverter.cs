/*
 * Binding converter that turns a bound article into formatted text with a single span holding only
 * its subtitle, in the app's legend font size and body color. Any other value gives null.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class ArticleToFormattedTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is JsonArticle article))
			{
				return null;
			}

			var result = new FormattedString();

			result.Spans.Add(new Span()
			{
				Text = article.Subtitle,
				FontSize = App.FieldLegendFontSize,
				ForegroundColor = App.BodyColor
			});

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
