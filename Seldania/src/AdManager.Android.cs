/*
 * Decides whether an interstitial ad may be shown now and which ad source to try.
 * ShowInterstitialAsync first resets the daily count when the date has moved on, then enforces a
 * per-day cap and a minimum gap between impressions, then picks the source and falls back from
 * Facebook to AdMob. The counters live in Data.Bag rather than in fields, so they carry over
 * between runs of the app. Only a successful show updates the last impression time and the count.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
	public class AdManager : IAdManager
	{
		IAdInterstitial _adMobService;
		IAdInterstitial _facebookService;

		public AdManager()
		{
			_adMobService = Xamarin.Forms.DependencyService.Get<IAdMobAdInterstitial>();
			_facebookService = Xamarin.Forms.DependencyService.Get<IFacebookAdInterstitial>();
		}

		public void OnBannerError(AdSource source, string error = null, int? code = null)
		{
			Helper.TRACE("Banner Error",
						 Device.RuntimePlatform,
						 source,
						 error,
						 code);
		}

		public async Task<bool> ShowInterstitialAsync()
		{
			if (!Configuration.EnableAds)
				return false;

			if (DateTime.Now.Date > _today)
			{
				_today = DateTime.Now.Date;
				_todayImpressions = 0;
			}

			// The limits apply only when a positive daily maximum is configured; a missing Ads
			// section or a maximum of zero turns both checks off.
			if (Configuration.Ads?.Interstitial_MaxImpressionsPerDay > 0)
			{
				var maxImpressionsPerDay = Configuration.Ads?.Interstitial_MaxImpressionsPerDay ?? 3;
				var minHoursBetweenImpressions = Configuration.Ads?.Interstitial_MinHoursBetweenImpressions ?? 4;

				// With a gap of 4 hours, an ad shown at 10:00 blocks further ads until 14:00.
				if ((DateTime.Now - _lastInterstitialImpressionTime).TotalHours < minHoursBetweenImpressions)
					return false;

				if (_todayImpressions >= maxImpressionsPerDay)
					return false;
			}

			bool tryFacebookFirst = false;
			var facebookFrequency = Configuration.Ads?.Interstitial_FacebookFrequency ?? 0;

			// A frequency of 1 or more always tries Facebook first, 0.3 tries it first on about
			// 30% of calls, and 0 or less goes straight to AdMob.
			if (facebookFrequency >= 1)
				tryFacebookFirst = true;
			else if (facebookFrequency > 0)
				tryFacebookFirst = Helper.Random.NextDouble() < facebookFrequency;

			var success = false;

			if (tryFacebookFirst)
			{
				success = await _facebookService.ShowAsync();

				if (!success)
					success = await _adMobService.ShowAsync();
			}
			else
			{
				success = await _adMobService.ShowAsync();
			}

			if (success)
			{
				_lastInterstitialImpressionTime = DateTime.Now;
				_todayImpressions++;
			}

			return success;
		}

		protected IConfiguration Configuration => Xamarin.Forms.DependencyService.Get<IConfiguration>();
		protected IData Data => Xamarin.Forms.DependencyService.Get<IData>();

		int _todayImpressions
		{
			get { return Data.Bag.Load("_todayImpressions", 0); }
			set { Data.Bag.Save("_todayImpressions", value); }
		}

		DateTime _today
		{
			// The default is two days before today, so the first call finds a later date and
			// starts the count at zero.
			get { return Data.Bag.Load("_today", DateTime.Now.Date.AddDays(-2)).ToLocalTime(); }
			set { Data.Bag.Save("_today", value); }
		}

		DateTime _lastInterstitialImpressionTime
		{
			// The default is the minimum DateTime, so the gap check never blocks the first ad.
			get { return Data.Bag.Load("_lastInterstitialImpressionTime", default(DateTime)).ToLocalTime(); }
			set { Data.Bag.Save("_lastInterstitialImpressionTime", value); }
		}
	}
}
