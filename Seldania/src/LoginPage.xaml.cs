/*
 * Runs the login and password-reset buttons against Api. IsBusy keeps a second login from starting
 * while one is running, and each kind of failure gets its own alert.
 */
using System;
using System.Net;
using Xamarin.Forms;

namespace Seldania
{
	/// <summary>
	/// Logs a registered user in with email and password; the saved token switches the app to the
	/// main screen through Api.IsLoggedChanged.
	/// </summary>
	public partial class LoginPage : ContentPage
	{
		public LoginPage(string email)
		{
			InitializeComponent();
			txtEmail.Text = email;
			this.AddActivityIndicator(this, App.PrimaryColor);
			this.AddNavigationBarOnAndroid(this);
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true while a login is running swallows the back button, so the page cannot
			// be left mid-request.
			return IsBusy;
		}

		protected async void HandleLoginClicked(object sender, EventArgs args)
		{
			if (IsBusy)
				return;
			IsBusy = true;
			try
			{
				// Only the email is trimmed; the password is sent exactly as typed.
				var configuration = await App.ServiceLocator.Api.Login(txtEmail.Text?.Trim(), txtPassword.Text);
				App.ServiceLocator.Configuration.Update(configuration);
			}
			catch (ApiException e) when (e.HttpStatusCode == HttpStatusCode.Unauthorized || e.HttpStatusCode == HttpStatusCode.Forbidden)
			{
				// 401 and 403 mean wrong credentials and get their own message without logging;
				// every other failure is logged and shown as a generic error.
				App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.LoginErrorCredentials, AppResources.Ok);
			}
			catch (Exception e)
			{
				App.ServiceLocator.Logger.LogException(e, "LoginPage.HandleLoginClicked");
				App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.LoginErrorGeneric, AppResources.Ok);
			}
			finally
			{
				// Cleared in finally so the button works again after success or any failure.
				IsBusy = false;
			}
		}

		protected async void HandleForgotPasswordClicked(object sender, EventArgs args)
		{
			// With no email typed there is nothing to reset, so only the instructions are shown
			// and no request is made.
			if (String.IsNullOrWhiteSpace(txtEmail.Text))
			{
				App.UIDispatcher.DisplayAlert(AppResources.ResetPassword, AppResources.ResetPasswordInstructions, AppResources.Ok);
				return;
			}
			try
			{
				await App.ServiceLocator.Api.ForgotPassword(txtEmail.Text.Trim());
				App.UIDispatcher.DisplayAlert(AppResources.ResetPasswordSuccessTitle, AppResources.ResetPasswordSuccessMessage, AppResources.Ok);
			}
			catch (Exception e)
			{
				App.ServiceLocator.Logger.LogException(e, "LoginPage.HandleForgotPasswordClicked");
				App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.LoginErrorGeneric, AppResources.Ok);
			}
		}
	}
}
