/*
 * Shows the chat waiting state: it recolors the logo parts with the app's primary color, animates
 * them, and lists the user's filter settings under a heading. OnAppearing subscribes to state
 * changes and starts the pulse, rotations and entry animation; OnDisappearing unsubscribes and
 * stops them, so the two calls must come in pairs. The settings text is rebuilt whenever the
 * cached user changes.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	public partial class ChatStateWait : BaseContentView
	{
		public ChatStateWait()
		{
			InitializeComponent();
			// Maps the logo's DC1D3D color to the primary color, given as "source=target".
			logoPartHeart.ColorMapping = "DC1D3D=" + Extensions.ToHexString(App.PrimaryColor);
			logoPartLV.ColorMapping = "DC1D3D=" + Extensions.ToHexString(App.PrimaryColor);
			logoPartLH.ColorMapping = "DC1D3D=" + Extensions.ToHexString(App.PrimaryColor);
		}

		public void OnAppearing(Page page)
		{
			App.ServiceLocator.State.IsMenuDisabled = false;
			// A zero match count selects the first-time text.
			lblMatching.Text = App.ServiceLocator.State.NumOfMatches == 0 ? AppResources.MatchingFirstTime : AppResources.Matching;
			RefreshSettings();
			// Removed again in OnDisappearing, so repeated appearances do not stack handlers.
			App.ServiceLocator.State.PropertyChanged += HandleStatePropertyChanged;
			StartPulse(waitIndicator, 1.15);
			double x = 0.4990240728692258;
			double y = 0.5283018867924528;
			StartRotate(logoPartLH, x, y, 2000, 3000);
			StartRotate(logoPartLV, x, y, 1000, 4000);
			Enter(info, page.Width);
			App.ServiceLocator.State.AskForRating();
		}

		void HandleStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CachedMyUser")
			{
				// Label updates go through the UI dispatcher, whichever thread raised the event.
				App.UIDispatcher.Dispatch(RefreshSettings);
			}
		}

		public void OnDisappearing()
		{
			App.ServiceLocator.State.PropertyChanged -= HandleStatePropertyChanged;
			StopPulse(waitIndicator);
			StopRotate(logoPartLV);
			StopRotate(logoPartLH);
			Exit(info);
		}

		void RefreshSettings()
		{
			var fs = new FormattedString();
			string filterInfo = GetFilters();
			if (filterInfo != null)
			{
				fs.Spans.Add(new Span { FontAttributes = FontAttributes.Bold, Text = $"\n{AppResources.Settings}\n", ForegroundColor = App.BodyColor, FontSize = App.FieldValueFontSize });
				fs.Spans.Add(new Span { Text = filterInfo, ForegroundColor = App.BodyColor, FontSize = App.FieldValueFontSize });
			}
			// With no cached user the label gets an empty formatted string.
			lblSettings.FormattedText = fs;
		}

		string GetFilters()
		{
			var myUser = App.ServiceLocator.State.CachedMyUser;
			if (myUser == null)
				return null;
			var sb = new StringBuilder();
			var converter = new FilterDistanceConverter();
			object dist = converter.Convert(myUser.FilterDistanceKm, null, null, null);
			// A no-limit distance is shown as the any-country text.
			if (Equals(dist, converter.GetNoLimitString()))
				dist = AppResources.AnyCountry;
			// Equal bounds give one number, e.g. 25 and 25 gives "25", while 20 and 30 gives
			// "20-30".
			string age = $"{myUser.FilterAgeMin}";
			if (myUser.FilterAgeMin != myUser.FilterAgeMax)
				age = $"{myUser.FilterAgeMin}-{myUser.FilterAgeMax}";
			sb.AppendFormat("{0}, {1}, {2}", new FilterGenderConverter().Convert(myUser.FilterGender, null, null, null), age, dist);
			return sb.ToString();
		}

		async void HandlePreferencesTapped(object sender, EventArgs e)
		{
			// This requires the BindingContext to be a ChatViewModel.
			await (BindingContext as ChatViewModel).OpenSettings();
		}
	}
}
