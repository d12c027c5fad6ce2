/*
 * Declares an analytics contract with one call that records a registration event.
 */
namespace Seldania
{
    public interface IFacebookAnalytics
    {
        void TrackRegistration();
    }
}
