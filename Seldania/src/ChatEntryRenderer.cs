/*
 * Extends the borderless entry for chat by wiring three callbacks on the ChatEntry element to the
 * native text field: insert text at the selection, show the cursor, and clear the text. Each
 * callback also makes the cursor visible and requests focus, so the keyboard target stays on the
 * chat field.
 */
using System;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Seldania
{
    public class ChatEntryRenderer : BorderLessEntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The lambdas capture this field, so they always act on the native control they
                // were created with.
                EditText textField = Control;

                (Element as ChatEntry).OnInsertText = (text) =>
                {
                    var cursorPosition = textField.SelectionStart;
                    var endingPosition = textField.SelectionEnd;
                    var oldText = textField.Text;

                    // Inserted text replaces the current selection. With "hello" and selection 1
                    // to 3, inserting "X" gives "hXlo", and the cursor lands just after the insert
                    // at 2.
                    var newText = oldText.Substring(0, cursorPosition) + text;
                    // When the selection ends at the end of the text, nothing after it is kept.
                    if (oldText.Length > endingPosition)
                        newText += oldText.Substring(endingPosition);

                    textField.Text = newText;
                    textField.SetCursorVisible(true);
                    textField.SetSelection(cursorPosition + text.Length);
                    textField.RequestFocus();
                };

                (Element as ChatEntry).OnShowCursor = () =>
                {
                    textField.SetCursorVisible(true);
                    textField.RequestFocus();
                };

                (Element as ChatEntry).OnClearText = () =>
                {
                    textField.Text = String.Empty;
                    textField.SetCursorVisible(true);
                    textField.RequestFocus();
                };


                // These values are raw pixels and are applied after the base renderer has set the
                // padding to zero.
                Control.SetPadding(14, 10, 10, 10);
            }
        }
    }
}
