/*
 * Defines the JSON shapes Api exchanges with the server. They cover chats and their messages, the
 * client state sent to Sync and the server state it returns, the configuration returned by the
 * login, verify, password and configuration calls, and the current and other users. JsonUser is
 * the only one with behaviour: it can replace its location name with one looked up from its
 * coordinates.
 */
using System;
using System.Threading.Tasks;

namespace Seldania
{
        /// <summary>
        /// Describes a chat as returned by GetChats and inside JsonServerState.Chats.
        /// </summary>
        public class JsonChat
        {
                public string Id;
                public string UserId;
                public string UserName;
                public DateTime StartTimeUtc;
                public DateTime EndTimeUtc;
                public int LeftSeconds;
                public bool IsOpen;
                public bool IsCurrent;
                public bool IsRevealedMe;
                public bool IsRevealedUser;
                public int ConsecutiveMessageCount;
                public bool IsNextEnabled;
                public bool IsLikeEnabled;
        }

        public class JsonChatMessage
        {
                /// <summary>
                /// Message ids are 64-bit, the same type as LastDeliveredMessageId in
                /// JsonClientChatState.
                /// </summary>
                public long Id;
                public string ChatId;
                public string SenderUserId;
                public string Text;
        }

        public class JsonClientChatState
        {
                public string ChatId;
                public long LastDeliveredMessageId;
        }

        /// <summary>
        /// Sent by Sync and, optionally, inside SendMessage's body; Sync's default for it is null.
        /// </summary>
        public class JsonClientState
        {
                public string UserId { get; set; }
                public JsonClientChatState[] ChatStates { get; set; }
        }

        /// <summary>
        /// Returned by Login, VerifyMyUser, UpdateMyUserPassword and GetConfiguration. Every bool
        /// and int setting is nullable, so a value the server leaves out stays null instead of
        /// becoming false or 0, and readers can tell the two apart.
        /// </summary>
        public class JsonConfiguration
        {
                public string UserId { get; set; }
                /// <summary>
                /// Read by Api after Login, VerifyMyUser and UpdateMyUserPassword; a null Token
                /// there logs the client out.
                /// </summary>
                public string Token { get; set; }

                public string[] ApplicationMessages { get; set; }
                public bool? IsAppExpired { get; set; }


                public string BaseUrl { get; set; }
                public string SupportUrl { get; set; }
                public string PrivacyUrl { get; set; }
                public string ShareUrl { get; set; }
                public string TermsUrl { get; set; }

                public bool? EnableAds { get; set; }

                public string AdMobUnitId_Android { get; set; }
                public string AdMobInterstitialUnitId_Android { get; set; }
                public string AdMobUnitId_iOS { get; set; }
                public string AdMobInterstitialUnitId_iOS { get; set; }

                public string RateAppUrl { get; set; }
                public string UpgradeAppUrl { get; set; }

                public int? MaxConsecutiveSentMessages { get; set; }
                public int? UpdateFrequencyInMinutes { get; set; }

                public bool? EnableTelemetryForExceptions { get; set; }
                public bool? EnableTelemetryForCrashes { get; set; }

                /// <summary>
                /// Three min/max pairs, and each bound may be null on its own.
                /// </summary>
                public int? RandomMinWaitLong { get; set; }
                public int? RandomMaxWaitLong { get; set; }
                public int? RandomMinWaitShort { get; set; }
                public int? RandomMaxWaitShort { get; set; }
                public int? RandomMinWaitConfiguration { get; set; }
                public int? RandomMaxWaitConfiguration { get; set; }
        }

        /// <summary>
        /// Holds the signed-in user's own profile. It is sent by CreateMyUser and UpdateMyUser,
        /// returned by UpdateMyUser and GetMyUser, and kept as State.CachedMyUser. Its optional
        /// fields are nullable, so an unset value stays distinct from a default.
        /// </summary>
        public class JsonMyUser
        {
                /// <summary>
                /// Set by CreateMyUser from the server's reply.
                /// </summary>
                public string Id { get; set; }

                public string Email { get; set; }
                public string Password { get; set; }

                public UserPhotoStatus PhotoStatus { get; set; }
                public UserStatus Status { get; set; }


                public string Name { get; set; }
                public Gender? Gender { get; set; }
                public DateTime? BirthDate { get; set; }
                public string Description { get; set; }
                public string Photo { get; set; }

                public string PositionName { get; set; }
                public double? PositionLongitude { get; set; }
                public double? PositionLatitude { get; set; }

                public string Culture { get; set; }
                public string Timezone { get; set; }

                public FilterGender? FilterGender { get; set; }
                public int? FilterAgeMin { get; set; }
                public int? FilterAgeMax { get; set; }
                public double? FilterDistanceKm { get; set; }
        }

        /// <summary>
        /// Returned by Sync and SendMessage.
        /// </summary>
        public class JsonServerState
        {
                public string UserId;
                public UserStatus UserStatus;
                public UserPhotoStatus UserPhotoStatus;

                public JsonChat[] Chats;
                public JsonChatMessage[] UndeliveredChatMessages;
        }

        /// <summary>
        /// Holds another user's profile as returned by GetUser; unlike JsonMyUser, Gender and
        /// BirthDate are not nullable.
        /// </summary>
        public class JsonUser
        {
                public string Id { get; set; }

                public string Name { get; set; }

                public string Description { get; set; }

                public Gender Gender { get; set; }

                public DateTime BirthDate { get; set; }

                public string Photo { get; set; }

                public DateTime MatchDate { get; set; }

                public string LocationName { get; set; }

                public double LocationDistance { get; set; }

                public double? LocationLatitude { get; set; }

                public double? LocationLongitude { get; set; }

                /// <summary>
                /// Runs only when both coordinates are present. It copies them into a geolocator
                /// Position for Helper.GetPositionName and overwrites LocationName only with a
                /// non-empty address, so the server's name stays when the lookup finds nothing.
                /// </summary>
                public async Task TryTranslateLocationName()
                {
                        if (LocationLatitude.HasValue && LocationLongitude.HasValue)
                        {
                                var position = new Plugin.Geolocator.Abstractions.Position();
                                position.Latitude = (double)LocationLatitude;
                                position.Longitude = (double)LocationLongitude;
                                var address = await Helper.GetPositionName(position);
                                if (!String.IsNullOrEmpty(address))
                                {
                                        LocationName = address;
                                }
                        }
                }
        }
}
