/*
 * Loads one daily quote for display, either a specific quote by id or the current quote, keeps the
 * newest quote in shared state, and shares it as text. OnAppearing drives the load. If the load
 * fails or returns nothing, an error alert is shown and the page is popped. ShareQuote does
 * nothing until Quote has been set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class DailyQuoteViewModel : BaseViewModel
    {
        private readonly int? _quoteId;

        /// <summary>
        /// The view model starts busy, so the page shows loading before OnAppearing runs the load.
        /// A null quoteId means the current daily quote.
        /// </summary>
        public DailyQuoteViewModel(int? quoteId = null)
        {
            IsBusy = true;

            _quoteId = quoteId;
        }

        public override async Task OnAppearing()
        {
            await base.OnAppearing();

            await LoadDailyQuoteAsync();
        }

        public async Task LoadDailyQuoteAsync()
        {
            try
            {
                IsBusy = true;

                // Without an id, the cached current quote is used in place of a network call.
                if (_quoteId == null)
                {
                    if (State.CurrentDailyQuote != null)
                    {
                        Quote = State.CurrentDailyQuote;
                    }
                    else
                    {
                        Quote = await Api.GetDailyQuote();
                    }
                }
                else
                {
                    Quote = await Api.GetDailyQuote(_quoteId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }

            if (Quote == null)
            {
                await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.MessageErrorLoading, AppResources.Ok);
                await App.Navigation.PopAsync();
            }
            else if (State.CurrentDailyQuote == null || Quote.Id > State.CurrentDailyQuote.Id)
            {
                State.CurrentDailyQuote = Quote;
            }
        }

        public async Task ShareQuote()
        {
            if (Quote == null)
            {
                return;
            }

            var quoteText = Quote.Text;
            if (!string.IsNullOrWhiteSpace(Quote.Author))
            {
                quoteText = quoteText + " (" + Quote.Author + ")";
            }

            quoteText = quoteText + " www.quotes-app.example";

            await Plugin.Share.CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage { Text = quoteText });
        }

        private JsonDailyQuote _quote;
        public JsonDailyQuote Quote
        {
            get { return _quote; }
            set { SetProperty(ref _quote, value); }
        }
    }
}
