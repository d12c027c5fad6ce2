/*
 * Declares the in-app subscription contract (support flag, last sync time, sync, price lookup and
 * purchase) plus the plan and purchase-outcome enums it uses.
 */
using System;
using System.Threading.Tasks;
using Seldania;
using Plugin.InAppBilling;

namespace Seldania
{
    public interface IInAppService
    {
        bool IsSupported { get; }
        DateTime LastSyncDate { get; }

        Task Sync();
        Task<string> GetSubscriptionPrice(SubscriptionType subscriptionType);
        Task<PurchaseSubscriptionResult> PurchaseSubscription(SubscriptionType subscriptionType);
    }
    
    /// <summary>
    /// Each value equals the plan length in months, so casting to int yields 1, 3 or 12.
    /// </summary>
    public enum SubscriptionType
    {
        OneMonth = 1,
        ThreeMonths = 3,
        OneYear = 12
    }

    public enum PurchaseSubscriptionResult
    {
        Purchased,
        UserCancelled,
        AlreadyPurchased,
        PaymentError,
        ServiceUnavailable,
        Error
    }
}
