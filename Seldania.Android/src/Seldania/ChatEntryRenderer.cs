/*
 * Gives a ChatEntry callbacks that edit the native text field directly: one inserts text at the
 * selection, one shows the cursor and one clears the text. Each callback also makes the cursor
 * visible and requests focus. The padding set last replaces the zero padding the borderless base
 * applied.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportRenderer(typeof(Seldania.ChatEntry), typeof(Seldania.ChatEntryRenderer))]
namespace Seldania
{
	public class ChatEntryRenderer : BorderLessEntryRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
			if (Control != null)
			{
				var textField = Control;
				(Element as ChatEntry).OnInsertText = (text) =>
				{
					int startIndex = textField.SelectionStart;
					int endIndex = textField.SelectionEnd;
					string input = textField.Text;
					// This replaces the selected range with the text. For "hello" with the
					// selection from 2 to 4, inserting "X" gives "he" + "X" + "o" = "heXo", and
					// the cursor lands at 3.
					string newText = input.Substring(0, startIndex) + text;

					if (input.Length > endIndex)
					{
						newText += input.Substring(endIndex);
					}
					textField.Text = newText;							
					textField.SetCursorVisible(true);
					textField.SetSelection(startIndex + text.Length);
					textField.RequestFocus();
				};
				(Element as ChatEntry).OnShowCursor = () =>
				{
					textField.SetCursorVisible(true);
					textField.RequestFocus();

				};
				(Element as ChatEntry).OnClearText = () =>
				{
					textField.Text = string.Empty;					
					textField.SetCursorVisible(true);
					textField.RequestFocus();

				};

				Control.SetPadding(14, 10, 10, 10);
			}
		}
	}
}
