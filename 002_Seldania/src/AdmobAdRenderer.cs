/*
 * Shows the shared ad element as a native AdMob banner. On first attachment it builds an AdView
 * with the configured banner unit id and hands it to the platform. It then loads one ad request,
 * adding the signed-in user's gender, birthday and location when they are known. The nested
 * listener passes load failures on to the ad manager.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Seldania
{
    public class AdmobAdRenderer : ViewRenderer<AdmobAd, AdView>
    {
        private AdView _adView;

        protected override void OnElementChanged(ElementChangedEventArgs<AdmobAd> e)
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
            _adView.AdUnitId = DependencyService.Get<IConfiguration>().AdMobBannerId;

            SetNativeControl(_adView);
        }


        private void RequestAd()
        {
            var adRequestBuilder = new AdRequest.Builder();

            var user = DependencyService.Get<IState>().User;

            if (user != null)
            {
                // AdMob codes male as 1 and female as 2, so any value other than Male, including
                // an unset one, is sent as 2.
                adRequestBuilder.SetGender(user.Gender == Gender.Male ? 1 : 2);

                // java.util.Date counts years from 1900 and months from 0, so a birth date of
                // 1990-05-17 becomes Date(90, 4, 17).
                if (user.BirthDate != null)
                    adRequestBuilder.SetBirthday(new Java.Util.Date(user.BirthDate.Year - 1900, user.BirthDate.Month - 1, user.BirthDate.Day));

                // A coordinate of exactly 0.0 counts as missing, so a location is sent only when
                // both values are present and nonzero.
                if (user.LocationLatitude != null && user.LocationLatitude != 0.0 && user.LocationLongitude != null && user.LocationLongitude != 0.0)
                {
                    // The provider name stays null; only latitude and longitude are filled in.
                    var location = new Android.Locations.Location(null);
                    location.Latitude = user.LocationLatitude.Value;
                    location.Longitude = user.LocationLongitude.Value;

                    adRequestBuilder.SetLocation(location);
                }
            }

            _adView.LoadAd(adRequestBuilder.Build());
        }


        class MyAdListener : AdListener
        {
            /// <summary>
            /// This is resolved once, in the constructor. OnAdFailedToLoad passes AdMob as the
            /// source, no detail object, and the raw error code.
            /// </summary>
            private IAdManager _adManager;

            public MyAdListener()
            {
                _adManager = DependencyService.Get<IAdManager>() as IAdManager;
            }

            public override void OnAdOpened()
            {
                base.OnAdOpened();
            }

            public override void OnAdClosed()
            {
                base.OnAdClosed();
            }
            public override void OnAdFailedToLoad(int errorCode)
            {
                base.OnAdFailedToLoad(errorCode);

                _adManager.OnBannerError(AdSource.AdMob, null, errorCode);
            }
        }
    }
}
