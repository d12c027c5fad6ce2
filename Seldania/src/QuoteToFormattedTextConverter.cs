/*
 * Builds formatted text for a bound daily quote: the quote text followed by a newline, then the
 * author in gray when one is present. A value that is not a quote gives null.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class QuoteToFormattedTextConverter : IValueConverter
	{
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is JsonDailyQuote quote))
			{
				return null;
			}

			var result = new FormattedString();

			result.Spans.Add(new Span()
			{
				Text = quote.Text + "\n",
				FontSize = App.FieldLegendFontSize,
				ForegroundColor = App.BodyColor
			});

			if (!string.IsNullOrEmpty(quote.Author))
			{
				// A newline at half the legend size leaves a smaller gap between the quote and its
				// author than a full-size blank line would.
				result.Spans.Add(new Span()
				{
					Text = "\n",
					FontSize = App.FieldLegendFontSize / 2,
					ForegroundColor = App.BodyColor
				});

				result.Spans.Add(new Span()
				{
					Text = quote.Author,
					FontSize = App.FieldLegendFontSize,
					ForegroundColor = Color.Gray
				});
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
