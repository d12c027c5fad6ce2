/*
 * Dispatches actions and shows alerts, two-button questions and action sheets. None of these
 * return a value, so results arrive only through the optional callbacks.
 */
using System;

namespace Seldania
{
	public interface IUIDispatcher
	{
		void Dispatch(Action action);
		void DisplayAlert(string title, string message, string close, Action onClose = null);
		void DisplayQuestion(string title, string message, string accept, string cancel, Action onAccept = null, Action onCancel = null, bool invertOniOS = false);
		void DisplayActionSheet(string title, string[] items, string cancel, Action<string> onSuccess, Action onCancel = null, string destruction = null);
	}
}
