/*
 * The IUIDispatcher that App creates: runs actions on the UI thread and shows the dialogs on the
 * current main page, reporting the answer through the callbacks.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Seldania
{
	public class UIDispatcher : IUIDispatcher
	{
		public void Dispatch(Action action)
		{
			Device.BeginInvokeOnMainThread(action);
		}

		static Page CurrentPage
		{
			get
			{
				var page = Application.Current.MainPage;
				return page.Navigation.ModalStack.LastOrDefault() ?? page;
			}
		}

		public void DisplayAlert(string title, string message, string close, Action onClose = null)
		{
			Dispatch(async () =>
			{
				await CurrentPage.DisplayAlert(title, message, close);
				onClose?.Invoke();
			});
		}

		/// <summary>
		/// On iOS with invertOniOS the accept button is shown where cancel usually stands.
		/// </summary>
		public void DisplayQuestion(string title, string message, string accept, string cancel, Action onAccept = null, Action onCancel = null, bool invertOniOS = false)
		{
			var invert = invertOniOS && Device.RuntimePlatform == Device.iOS;
			Dispatch(async () =>
			{
				var accepted = invert
					? !await CurrentPage.DisplayAlert(title, message, cancel, accept)
					: await CurrentPage.DisplayAlert(title, message, accept, cancel);
				(accepted ? onAccept : onCancel)?.Invoke();
			});
		}

		public void DisplayActionSheet(string title, string[] items, string cancel, Action<string> onSuccess, Action onCancel = null, string destruction = null)
		{
			Dispatch(async () =>
			{
				var answer = await CurrentPage.DisplayActionSheet(title, cancel, destruction, items);
				if (answer == null || answer == cancel)
					onCancel?.Invoke();
				else
					onSuccess?.Invoke(answer);
			});
		}
	}
}
