// Stand-in for the Plugin.InAppBilling package, a billing service that is not rebuilt: every
// product costs the price in SELDANIA_BILLING_PRICE (none when it is unset), and every purchase is
// answered unpaid. Current can be replaced, as the package allows.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
	public enum ItemType
	{
		InAppPurchase,
		Subscription
	}

	public enum PurchaseState
	{
		Purchased,
		PaymentPending
	}

	public enum PurchaseError
	{
		BillingUnavailable,
		UserCancelled,
		AlreadyOwned,
		PaymentInvalid,
		GeneralError
	}

	public class InAppBillingProduct
	{
		public string ProductId { get; set; }
		public string LocalizedPrice { get; set; }
	}

	public class InAppBillingPurchase
	{
		public string ProductId { get; set; }
		public PurchaseState State { get; set; }
	}

	public class InAppBillingPurchaseException : Exception
	{
		public InAppBillingPurchaseException(PurchaseError error) : base("Purchase failed: " + error)
		{
			PurchaseError = error;
		}

		public PurchaseError PurchaseError { get; }
	}

	public interface IInAppBilling
	{
		Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
	}

	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; set; } = new UnpaidBilling();
	}

	class UnpaidBilling : IInAppBilling
	{
		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
		{
			var price = Environment.GetEnvironmentVariable("SELDANIA_BILLING_PRICE");
			var products = new List<InAppBillingProduct>();
			if (!String.IsNullOrEmpty(price))
			{
				foreach (var id in productIds)
					products.Add(new InAppBillingProduct { ProductId = id, LocalizedPrice = price });
			}
			return Task.FromResult<IEnumerable<InAppBillingProduct>>(products);
		}

		/// <summary>
		/// Throws when called instead of returning a failed task as the package's async method
		/// does, so a caller that keeps the task without awaiting it meets the exception sooner.
		/// </summary>
		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
		{
			Console.WriteLine("billing: " + productId + " answered unpaid");
			throw new InAppBillingPurchaseException(PurchaseError.PaymentInvalid);
		}
	}
}
