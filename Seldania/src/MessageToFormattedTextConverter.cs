/*
 * The text of a chat notice (chat started, likes), formatted with the other user's name.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
	public class MessageToFormattedTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything other than a ChatMessage, null included, gives no text.
			if (!(value is ChatMessage message))
				return null;
			string text;
			// Notice types use fixed resource texts; any other type shows the message's own text.
			switch (message.Type)
			{
				case ChatMessageType.Start: text = AppResources.StartChat; break;
				case ChatMessageType.Like: text = AppResources.YouLikeTheOther; break;
				case ChatMessageType.Liked: text = AppResources.OtherLikesYou; break;
				case ChatMessageType.DoubleLike: text = AppResources.PhotoRevealed; break;
				default: text = message.Text; break;
			}
			var result = new FormattedString();
			// Args fill the placeholders, such as the other user's name; a null text or null args
			// is replaced so that Format is not handed a null.
			result.Spans.Add(new Span
			{
				Text = String.Format(text ?? "", message.Args ?? new string[0]),
				FontSize = App.FieldLegendFontSize,
				ForegroundColor = Color.Gray
			});
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
