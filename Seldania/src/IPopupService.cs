/*
 * Declares a popup contract for rating requests, interstitial ads, action sheets, alerts and
 * yes/no questions, with a read-only flag telling whether a popup is currently showing.
 */
using System;
using System.Threading.Tasks;

namespace Seldania
{
    public interface IPopupService
    {
        Task DisplayRatingRequestAsync();
        /// <summary>
        /// The nullable bool result gives callers three outcomes to tell apart instead of two.
        /// </summary>
        Task<bool?> TryDisplayInterstitialAdAsync();
        Task<string> DisplayActionSheetAsync(object owner, string title, string[] items, string cancel, string destruction = null);
        /// <summary>
        /// Callback counterpart of DisplayActionSheetAsync: the chosen item goes to onSuccess, and
        /// onCancel may be left null.
        /// </summary>
        void DisplayActionSheet(object owner, string title, string[] items, string cancel, Action<string> onSuccess,  Action onCancel = null, string destruction = null);
        Task DisplayAlertAsync(object owner, string title, string message, string close);
        void DisplayAlert(object owner, string title, string message, string close, Action onClose = null);
        void DisplayQuestion(object owner, string title, string message, string accept, string cancel, Action onAccept, Action onCancel = null, bool invertOniOS = false);
        Task<bool> DisplayQuestionAsync(object owner, string title, string message, string accept, string cancel, bool ignoreLock = false);
        
        bool IsPopupShowing { get; }
    }
}
