/*
 * Shows the shared ad element as a native AdMob banner. On first attachment it builds an AdView
 * with the ad's unit id and hands it to the platform. It then loads one ad request, adding the
 * signed-in user's gender, birthday and location when they are known.
 */
using Android.Gms.Ads;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Seldania.Ad), typeof(Seldania.AdmobAdRenderer))]
namespace Seldania
{
    public class AdmobAdRenderer : ViewRenderer<Ad, AdView>
    {
        private AdView _adView;

        protected override void OnElementChanged(ElementChangedEventArgs<Ad> e)
        {
            base.OnElementChanged(e);

            // Only the first element change builds and requests an ad; later changes keep the
            // existing control, so no new ad is loaded.
            if (Control == null)
            {
                var formsView = Element;

                if (formsView != null)
                {
                    // CreateAd must run before RequestAd, because RequestAd loads into the _adView
                    // that CreateAd assigns.
                    CreateAd(formsView.PageSize);
                    RequestAd();
                }
            }
        }


        private void CreateAd(Size pageSize)
        {
            Helper.TRACE("AdRenderer.CreateAd");

            this._adView = new AdView(Context);
            _adView.AdSize = AdSize.Banner;
            _adView.AdUnitId = Element.AdUnitId;

            SetNativeControl(_adView);
        }


        private void RequestAd()
        {
            var adRequestBuilder = new AdRequest.Builder();

            var user = App.ServiceLocator.State.CachedMyUser;

            if (user != null)
            {
                // AdMob codes male as 1 and female as 2, so any value other than Male, including
                // an unset one, is sent as 2.
                adRequestBuilder.SetGender(user.Gender == Gender.Male ? 1 : 2);

                // java.util.Date counts years from 1900 and months from 0, so a birth date of
                // 1990-05-17 becomes Date(90, 4, 17).
                if (user.BirthDate != null)
                    adRequestBuilder.SetBirthday(new Java.Util.Date(user.BirthDate.Value.Year - 1900, user.BirthDate.Value.Month - 1, user.BirthDate.Value.Day));

                // A coordinate of exactly 0.0 counts as missing, so a location is sent only when
                // both values are present and nonzero.
                if (user.PositionLatitude != null && user.PositionLatitude != 0.0 && user.PositionLongitude != null && user.PositionLongitude != 0.0)
                {
                    // The provider name stays null; only latitude and longitude are filled in.
                    var location = new Android.Locations.Location(null);
                    location.Latitude = user.PositionLatitude.Value;
                    location.Longitude = user.PositionLongitude.Value;

                    adRequestBuilder.SetLocation(location);
                }
            }

            _adView.LoadAd(adRequestBuilder.Build());
        }
    }
}
