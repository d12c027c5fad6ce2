/*
 * The chat's message entry. Inserting text at the cursor, showing the cursor and clearing work
 * on the native field, so the platform renderer provides them through the On* callbacks.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class ChatEntry : Entry
	{
		public Action<string> OnInsertText { get; set; }
		public Action OnShowCursor { get; set; }
		public Action OnClearText { get; set; }

		public void InsertText(string text)
		{
			OnInsertText?.Invoke(text);
		}

		public void ShowCursor()
		{
			OnShowCursor?.Invoke();
		}

		public void ClearText()
		{
			OnClearText?.Invoke();
		}
	}
}
