/*
 * The IInAppService of the Android head, over Plugin.InAppBilling: one subscription product for each
 * SubscriptionType, priced and bought through Google Play's billing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.InAppService))]
namespace Seldania
{
	public class InAppService : IInAppService
	{
		public bool IsSupported => true;

		public DateTime LastSyncDate { get; private set; }

		static string ProductId(SubscriptionType subscriptionType)
		{
			return "subscription." + (int)subscriptionType;
		}

		/// <summary>
		/// The app keeps no purchases of its own, so there is nothing to bring up to date.
		/// </summary>
		public Task Sync()
		{
			LastSyncDate = DateTime.Now;
			return Task.CompletedTask;
		}

		public async Task<string> GetSubscriptionPrice(SubscriptionType subscriptionType)
		{
			var products = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, ProductId(subscriptionType));
			return products.FirstOrDefault()?.LocalizedPrice;
		}

		public async Task<PurchaseSubscriptionResult> PurchaseSubscription(SubscriptionType subscriptionType)
		{
			try
			{
				var purchase = await CrossInAppBilling.Current.PurchaseAsync(ProductId(subscriptionType), ItemType.Subscription, "");
				return purchase != null && purchase.State == PurchaseState.Purchased ? PurchaseSubscriptionResult.Purchased : PurchaseSubscriptionResult.PaymentError;
			}
			catch (InAppBillingPurchaseException e)
			{
				switch (e.PurchaseError)
				{
					case PurchaseError.UserCancelled: return PurchaseSubscriptionResult.UserCancelled;
					case PurchaseError.AlreadyOwned: return PurchaseSubscriptionResult.AlreadyPurchased;
					case PurchaseError.BillingUnavailable: return PurchaseSubscriptionResult.ServiceUnavailable;
					case PurchaseError.PaymentInvalid: return PurchaseSubscriptionResult.PaymentError;
					default: return PurchaseSubscriptionResult.Error;
				}
			}
		}
	}
}
