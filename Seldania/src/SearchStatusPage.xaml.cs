/*
 * Shows the user's search status web page for the current culture, with a busy indicator bound to
 * an ActivityModel until loading succeeds. A failed load shows an alert, then pops this page if it
 * is still current. Any JavaScript action from the page opens settings on the main thread.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Seldania
{
    public partial class SearchStatusPage : BaseContentPage
    {
        private ActivityModel _activity;

        public SearchStatusPage()
        {
            InitializeComponent();

            // Busy from the start, so the indicator covers the first load.
            _activity = new ActivityModel { IsBusy = true };

            this.AddActivityIndicator(_activity, App.PrimaryColor);
            this.AddNavigationBarOnAndroid(false);

            NavigationPage.SetBackButtonTitle(this, "");

            browser.Source = Api.GetSearchStatusUrl(State.User.Id, Localize.GetCurrentCultureInfo());
            browser.RegisterAction(OnJavascriptAction);

            this.BindingContext = _activity;
        }

        private void OnJavascriptAction(string input)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<INavigationService>().NavigateToSettings();
            }, false);
        }

        async void HandleNavigated(object sender, WebNavigatedEventArgs args)
        {
            if (args.Result != WebNavigationResult.Success)
            {
                await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.MessageErrorLoading, AppResources.Ok);
                await ThreadHelper.RunAtomic("SearchStatusPage.Pop", async () =>
                {
                    // The alert is awaited first, so the user may already have left this page;
                    // this check avoids popping some other page.
                    if (App.CurrentPage is SearchStatusPage)
                        await App.Navigation.PopAsync();
                });
            }
            else
            {
                _activity.IsBusy = false;
            }
        }
    }
}
