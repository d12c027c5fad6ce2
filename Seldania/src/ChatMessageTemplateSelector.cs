/*
 * Picks the cell of a chat message: incoming on the left, sent on the right, and the notices
 * (chat started, likes) as centred text.
 */
using Xamarin.Forms;

namespace Seldania
{
	public class ChatMessageTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Each template is built once per selector and shared by every matching item.
		/// </summary>
		readonly DataTemplate _incoming = CreateMessageTemplate(LayoutOptions.Start, Color.FromHex("#EEEEEE"));
		readonly DataTemplate _outcoming = CreateMessageTemplate(LayoutOptions.End, Color.FromHex("#FBD6DF"));
		readonly DataTemplate _notice = new DataTemplate(typeof(ChatNotificationTemplate));

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// A non-ChatMessage item gives a null type and falls to the notice template, as does
			// any type other than Incoming or Outcoming.
			switch ((item as ChatMessage)?.Type)
			{
				case ChatMessageType.Incoming: return _incoming;
				case ChatMessageType.Outcoming: return _outcoming;
				default: return _notice;
			}
		}

		static DataTemplate CreateMessageTemplate(LayoutOptions side, Color background)
		{
			return new DataTemplate(() =>
			{
				var label = new Label { TextColor = App.BodyColor, FontSize = App.FieldValueFontSize };
				label.SetBinding(Label.TextProperty, "Text");
				// HorizontalOptions on the frame sets the bubble against the left (Start) or right
				// (End) edge inside the padded ContentView.
				var frame = new Frame { Content = label, Padding = new Thickness(10, 6), BackgroundColor = background, HasShadow = false, HorizontalOptions = side };
				return new ViewCell { View = new ContentView { Content = frame, Padding = new Thickness(10, 3) } };
			});
		}
	}
}
