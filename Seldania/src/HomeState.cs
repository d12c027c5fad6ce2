/*
 * Defines the ad networks named when reporting banner errors, and the values of HomeState.
 */
using Newtonsoft.Json;

namespace Seldania
{
    public enum AdSource
    {
        AdMob,
        Facebook,
        Amazon
    }

    public enum HomeState
    {
        Off,
        Tutorial,
        MissingPhoto,
        Wait,
        Chat,
        ExpiredApp,
        NotApprovedPhoto,
        Disableduser
    }

}
