/*
 * Shows the shared ad element as a native AdMob banner. On first attachment it builds an AdView
 * with the ad's unit id and hands it to the platform, then loads one ad request.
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

            _adView.LoadAd(adRequestBuilder.Build());
        }
    }
}
