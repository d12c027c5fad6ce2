/*
 * Runs the home screen's waiting panel. When the host page appears, it sets the matching message,
 * starts looping logo animations and slides the body in. It then refetches the shared tip and
 * quote from the server if they are stale. The State values it sets feed the XAML bindings that
 * show or hide the two cards, and RefreshFaces picks the card images and shows a fallback picture
 * when both are empty. OnDisappearing stops the same pulse and rotations and clears the banner, so
 * it must match what OnAppearing starts.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamSvg.XamForms;
using System.Linq;
using System.Text;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeStatePanelWait : BaseContentView
    {
        public HomeStatePanelWait()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double newWidth, double newHeight)
        {
            base.OnSizeAllocated(newWidth, newHeight);

            RefreshBanner(this.adContainer);
        }
       
        public override async void OnAppearing(Page page, bool animated)
        {
            base.OnAppearing(page, animated);

            // With no chat yet, the first-time message is shown.
            this.lblMatching.Text = this.State.NumOfMatches == 0
                    ? AppResources.MatchingFirstTime
                    : AppResources.Matching;

            Animations.StartPulse(this.waitIndicator, 1.15, 2500);

            var anchorX = 0.4990240728692258;
            var anchorY = 0.5283018867924528;

            // Both logo parts rotate about the same pivot with different timing arguments, so they
            // move out of step.
            Animations.StartRotate(this.logoPartLH, anchorX, anchorY, 2000, 3000);
            Animations.StartRotate(this.logoPartLV, anchorX, anchorY, 1000, 4000);

            Animations.Enter(this._body, page.Width, animated, 500);

            // Refresh runs after the animations start, so the panel is already animating while the
            // server call is pending.
            await Refresh();
        }

        public override void OnDisappearing(bool animated)
        {
            base.OnDisappearing(animated);

            Animations.StopPulse(this.waitIndicator);
            Animations.StopRotate(this.logoPartLV);
            Animations.StopRotate(this.logoPartLH);

            Animations.Exit(this._body, animated);

            this.ClearBanner(this.adContainer);
        }

        async Task Refresh()
        {
            // Any one of these conditions triggers a single GetHome call: no quote yet, an expired
            // article or quote, or a quote language that does not prefix the current culture name.
            // For example, culture "en-US" with quote language "en" keeps the quote, but language
            // "de" refetches it.
            var refresh = false;

            if (this.State.CurrentDailyQuote == null)
            {
                refresh = true;
            }

            if (this.State.CurrentArticle != null && DateTime.UtcNow >= this.State.CurrentArticle.ExpiryDate)
            {
                refresh = true;
            }

            if (this.State.CurrentDailyQuote != null && DateTime.UtcNow >= this.State.CurrentDailyQuote.ExpiryDate)
            {
                refresh = true;
            }

            if (this.State.CurrentDailyQuote?.Language != null && !this.Localize.GetCurrentCultureInfo().Name.StartsWith(this.State.CurrentDailyQuote.Language, StringComparison.OrdinalIgnoreCase))
            {
                refresh = true;
            }

            if (refresh)
            {
                try
                {
                    var home = await this.Api.GetHome(this.Localize.GetCurrentCultureInfo());

                    this.State.CurrentArticle = home.Article;
                    this.State.CurrentDailyQuote = home.Quote;
                }
                catch (Exception ex)
                {
                    this.Logger.LogException(ex);
                }
            }

            // Runs whether or not a fetch happened, because face visibility depends on the State
            // values just set.
            RefreshFaces();

            RefreshBanner(this.adContainer);
        }

        async void HandleSearchStatusTapped(object sender, EventArgs e)
        {
            await DependencyService.Get<INavigationService>().NavigateToSearchStatus();
        }

        async void HandleDailyQuoteTapped(object sender, EventArgs e)
        {
            await DependencyService.Get<INavigationService>().NavigateToDailyQuote();
        }

        async void HandleDatingTipTapped(object sender, EventArgs e)
        {
            // The Id is null when no article is loaded.
            await DependencyService.Get<INavigationService>().NavigateToArticles(this.State.CurrentArticle?.Id);
        }

        string GetFilters()
        {
            // Builds "gender, ages, distance" from the user's filters, or returns null when there
            // is no user. Ages 25 to 30 give "25-30", and equal bounds of 25 give "25". A distance
            // that converts to the no-limit string is shown as the any-country text instead.
            var user = this.State.CachedMyUser;

            if (user == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            var distanceConverter = new FilterDistanceConverter();
            var distanceText = distanceConverter.Convert(user.FilterDistanceKm, null, null, null);

            if (Object.Equals(distanceText, distanceConverter.GetNoLimitString()))
            {
                distanceText = AppResources.AnyCountry;
            }

            string ageText = $"{user.FilterAgeMin}";

            if (user.FilterAgeMin != user.FilterAgeMax)
            {
                ageText = $"{user.FilterAgeMin}-{user.FilterAgeMax}";
            }

            sb.AppendFormat("{0}, {1}, {2}",
                            new FilterGenderConverter().Convert(user.FilterGender, null, null, null),
                            ageText,
                            distanceText);

            return sb.ToString();
        }

        void RefreshFaces()
        {
            // Next(1, 7) yields 1 to 6 inclusive, so each side picks one of six face images.
            var maleFaceNumber = Helper.Random.Next(1, 7);
            var femaleFaceNumber = Helper.Random.Next(1, 7);
            // The coin flip decides which card gets the male face and which gets the female face.
            var maleFaceOnLeft = Helper.Random.NextDouble() < 0.5;

            var maleFace = "res:Images.face-male-right-" + maleFaceNumber;
            var femaleFace = "res:Images.face-female-right-" + femaleFaceNumber;

            this.svgFaceLeft.Svg = maleFaceOnLeft ? maleFace : femaleFace;
            this.svgFaceRight.Svg = maleFaceOnLeft ? femaleFace : maleFace;

            // The fallback picture shows only when both cards are hidden by their NullToFalse
            // bindings.
            this.svgRandomFaces.IsVisible = this.State.CurrentArticle == null
                                        && this.State.CurrentDailyQuote == null;
        }
    }
}
