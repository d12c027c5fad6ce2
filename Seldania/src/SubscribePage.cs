/*
 * Offers a one-month subscription. The constructors set the header text, with a chat or user
 * variant replacing the default. The first time the page appears, it fetches the price and adds it
 * to the button label. The button starts the purchase inside ThreadHelper.RunAtomic, shows an
 * alert for known failure results, and leaves the page after a successful purchase.
 */
using System;
using Xamarin.Forms;
using XamSvg;

namespace Seldania
{	
	public partial class SubscribePage : BaseContentPage
	{
		ActivityModel _activity;
		/// <summary>
		/// Set after the first price lookup even if that lookup throws, so a failed fetch is not
		/// retried when the page reappears.
		/// </summary>
		bool _loaded = false;

		public SubscribePage()
		{
			InitializeComponent();

			_activity = new ActivityModel();
			this.AddActivityIndicator(_activity, App.PrimaryColor);

            if (Device.RuntimePlatform != Device.iOS)
            {
                NavigationPage.SetBackButtonTitle(this, "");
                NavigationPage.SetHasNavigationBar(this, false);
            }

            _header.Text = AppResources.SubscriptionHeader;
		}

		public SubscribePage(Chat chat, User user) : this()
		{
			if (chat != null) _header.Text = String.Format(AppResources.SubscriptionHeaderChat, chat.UserName);
			// If both a chat and a user are passed, the user header wins because it is assigned
			// last.
			if (user != null) _header.Text = String.Format(AppResources.SubscriptionHeaderUser, user.Name);
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			if (!_loaded)
			{
				try
				{
					var price = await InApp.GetSubscriptionPrice(SubscriptionType.OneMonth);
					// A null or empty price leaves the button text as set by InitializeComponent.
					if (!String.IsNullOrEmpty(price))
					{
						_button1.Text = AppResources.ActivateSubscriptionOneMonth + " - " + price;
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}

				_loaded = true;
			}
		}

		public async void HandleCloseClicked(object sender, EventArgs e)
		{
			await App.Navigation.PopAsync();	
		}

		public async void HandleButton1Clicked(object sender, EventArgs e)
		{
			await ThreadHelper.RunAtomic("Subscribe.Button1", async () =>
			{
				_activity.IsBusy = true;
				var result = await InApp.PurchaseSubscription(SubscriptionType.OneMonth);
				_activity.IsBusy = false;

				string error = null;

				// Only the four failure results map to a message; any other result leaves error
				// null.
				switch (result)
				{
					case PurchaseSubscriptionResult.AlreadyPurchased:
						error = AppResources.MessageErrorAlreadyPurchased;
						break;

					case PurchaseSubscriptionResult.ServiceUnavailable:
						error = AppResources.MessageErrorPaymentServiceUnavailable;
						break;

					case PurchaseSubscriptionResult.PaymentError:
						error = AppResources.MessageErrorPaymentError;
						break;

					case PurchaseSubscriptionResult.Error:
						error = AppResources.ErrorGenericMessage;
						break;
				}

				if (error != null)
				{
					await Popup.DisplayAlertAsync(this, AppResources.Error, error, AppResources.Ok);
					return;
				}

				else if (result == PurchaseSubscriptionResult.Purchased)
				{
					await App.Navigation.PopAsync();
				}
			});	
		}

    }
}
