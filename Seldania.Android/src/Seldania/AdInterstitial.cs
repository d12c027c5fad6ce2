/*
 * A full-screen AdMob ad. When ads are enabled one is loaded ahead, with the configured unit id,
 * so Show can show it at once; each shown ad is replaced by a newly loaded one.
 */
using Android.Gms.Ads;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.AdInterstitial))]
namespace Seldania
{
	public class AdInterstitial : Initializable, IAdInterstitial
	{
		InterstitialAd _ad;

		public override void Init(IServiceLocator serviceLocator)
		{
			base.Init(serviceLocator);
			Load();
		}

		/// <summary>
		/// Shows the loaded ad, if any, and loads the next one. Ads enabled after start (by a
		/// configuration update) start loading here.
		/// </summary>
		public void Show()
		{
			if (_ad != null && _ad.IsLoaded)
			{
				_ad.Show();
			}
			Load();
		}

		void Load()
		{
			var unitId = _serviceLocator.Configuration.AdMobInterstitialUnitId_Android;
			if (!_serviceLocator.Configuration.EnableAds || string.IsNullOrEmpty(unitId))
			{
				return;
			}
			if (_ad == null || _ad.AdUnitId != unitId)
			{
				_ad = new InterstitialAd(Android.App.Application.Context);
				_ad.AdUnitId = unitId;
			}
			if (!_ad.IsLoaded)
			{
				_ad.LoadAd(new AdRequest.Builder().Build());
			}
		}
	}
}
