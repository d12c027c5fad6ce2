/*
 * Contract for rating requests: an allowed flag, hooks on requests and chat close, and rating and
 * feedback actions.
 */
using Seldania;

namespace Seldania
{
    public interface IRating
    {
        bool CanRequestRating { get; }

        void OnBeginRatingRequest();
        void OnCloseChat(int incomingMessageCount);
        void RateApp();
        void LeaveFeedback();
        void OpenRateAppUrl();
    }
}
