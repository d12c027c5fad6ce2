// Stand-in for the app's backend REST server: its in-memory data and rules (accounts, tokens,
// photos, the match queue, timed chats, messages with delivery cursors, reveal, next, report,
// block). Every member runs under the one lock Store.Lock; SeldaniaServer takes it per request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Seldania.Server
{
	/// <summary>
	/// The command-line settings; fields may be changed while the server runs.
	/// </summary>
	public sealed class ServerOptions
	{
		public int MinVersion = 0;
		public double ChatMinutes = 120;
		public double PhotoApprovalSeconds = 1;
		public bool EnableAds = false;
		public int MaxConsecutiveMessages = 10;
	}

	public sealed class UserRecord
	{
		public string Id;
		public string Email;
		public string Password;
		public string Name;
		public string Description;
		public Gender Gender;
		public DateTime BirthDate;
		public string PositionName;
		public double? PositionLatitude;
		public double? PositionLongitude;
		public string Culture;
		public string Timezone;
		public FilterGender FilterGender;
		public int? FilterAgeMin;
		public int? FilterAgeMax;
		public double? FilterDistanceKm;
		public bool? NotifyDailyQuote;
		public bool? NotifyArticle;
		public string Photo;
		public UserPhotoStatus PhotoStatus;
		public DateTime PhotoUploadedUtc;
		public UserStatus Status;
		public DateTime MatchRequestedUtc;
		public string PlayerId;
	}

	public enum ChatEndKind
	{
		None,
		Expired,
		Next,
		Block,
		Delete
	}

	public sealed class ChatRecord
	{
		public string Id;
		public UserRecord UserA;
		public UserRecord UserB;
		public DateTime StartTimeUtc;
		public DateTime EndTimeUtc;
		public bool IsOpen;
		public DateTime? ClosedUtc;
		public ChatEndKind EndKind;
		public string ClosedByUserId;
		public bool RevealedA;
		public bool RevealedB;

		public bool Has(UserRecord user)
		{
			return UserA == user || UserB == user;
		}

		public UserRecord Partner(UserRecord user)
		{
			return UserA == user ? UserB : UserA;
		}

		public bool IsRevealedBy(UserRecord user)
		{
			return UserA == user ? RevealedA : RevealedB;
		}
	}

	public sealed class MessageRecord
	{
		public long Id;
		public string ChatId;
		public string SenderUserId;
		public string Text;
		public DateTime SentTimeUtc;
	}

	public sealed class ReportRecord
	{
		public string ReporterUserId;
		public string UserId;
		public ReportReason Reason;
		public DateTime TimeUtc;
	}

	public sealed class BlockRecord
	{
		public string BlockerUserId;
		public string UserId;
		public DateTime TimeUtc;
	}

	/// <summary>
	/// An answer other than 200: HTTP status, error code and text.
	/// </summary>
	public sealed class ApiError : Exception
	{
		public int Status;
		public ErrorCode Code;

		public ApiError(int status, ErrorCode code, string message) : base(message)
		{
			Status = status;
			Code = code;
		}
	}

	public sealed partial class Store
	{
		/// <summary>
		/// Ended chats stay in the sync answer this long after they close.
		/// </summary>
		static readonly TimeSpan RECENT_CHATS = TimeSpan.FromHours(1);

		public readonly object Lock = new object();

		readonly ServerOptions _options;
		readonly Dictionary<string, UserRecord> _users = new Dictionary<string, UserRecord>();
		readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
		readonly List<ChatRecord> _chats = new List<ChatRecord>();
		readonly List<MessageRecord> _messages = new List<MessageRecord>();
		readonly List<ReportRecord> _reports = new List<ReportRecord>();
		readonly List<BlockRecord> _blocks = new List<BlockRecord>();
		readonly Dictionary<string, long> _cursors = new Dictionary<string, long>();
		long _lastMessageId;
		DateTime _now = DateTime.UtcNow;

		public Store(ServerOptions options)
		{
			_options = options;
		}

		public UserRecord[] Users { get { lock (Lock) { return _users.Values.ToArray(); } } }

		public ChatRecord[] Chats { get { lock (Lock) { return _chats.ToArray(); } } }

		public MessageRecord[] Messages { get { lock (Lock) { return _messages.ToArray(); } } }

		public ReportRecord[] Reports { get { lock (Lock) { return _reports.ToArray(); } } }

		public BlockRecord[] Blocks { get { lock (Lock) { return _blocks.ToArray(); } } }

		public UserRecord FindUserByEmail(string email)
		{
			lock (Lock)
			{
				return ByEmail(email);
			}
		}

		/// <summary>
		/// The lazy part of the server, run before each request: photos pending longer than the
		/// approval delay are approved, chats past their end close, and queued users are paired.
		/// </summary>
		public void Tick()
		{
			lock (Lock)
			{
				_now = DateTime.UtcNow;
				foreach (var user in _users.Values)
				{
					if (user.PhotoStatus == UserPhotoStatus.PendingApproval && _now >= user.PhotoUploadedUtc.AddSeconds(_options.PhotoApprovalSeconds))
					{
						user.PhotoStatus = UserPhotoStatus.Approved;
					}
				}
				foreach (var chat in _chats.Where(x => x.IsOpen && x.EndTimeUtc <= _now).ToList())
				{
					Close(chat, ChatEndKind.Expired, null);
				}
				Match();
			}
		}

		void Match()
		{
			var queue = _users.Values.Where(x => x.Status == UserStatus.MatchRequested).OrderBy(x => x.MatchRequestedUtc).ToList();
			for (int i = 0; i < queue.Count; i++)
			{
				for (int j = i + 1; j < queue.Count; j++)
				{
					var a = queue[i];
					var b = queue[j];
					if (a.Status != UserStatus.MatchRequested || b.Status != UserStatus.MatchRequested)
					{
						continue;
					}
					if (Accepts(a, b) && Accepts(b, a) && !IsBlocked(a, b))
					{
						var chat = new ChatRecord
						{
							Id = NewId(),
							UserA = a,
							UserB = b,
							StartTimeUtc = _now,
							EndTimeUtc = _now.AddMinutes(_options.ChatMinutes),
							IsOpen = true
						};
						_chats.Add(chat);
						a.Status = UserStatus.Matching;
						b.Status = UserStatus.Matching;
					}
				}
			}
		}

		/// <summary>
		/// True when the other user fits this user's gender, age and distance filters.
		/// </summary>
		bool Accepts(UserRecord user, UserRecord other)
		{
			if (user.FilterGender != FilterGender.Both && (int)user.FilterGender != (int)other.Gender)
			{
				return false;
			}
			var age = Age(other.BirthDate);
			if (user.FilterAgeMin.HasValue && age < user.FilterAgeMin.Value)
			{
				return false;
			}
			if (user.FilterAgeMax.HasValue && age > user.FilterAgeMax.Value)
			{
				return false;
			}
			if (user.FilterDistanceKm > 0 && Distance(user, other) > user.FilterDistanceKm.Value)
			{
				return false;
			}
			return true;
		}

		int Age(DateTime birthDate)
		{
			var age = _now.Year - birthDate.Year;
			if (_now.Date < birthDate.Date.AddYears(age))
			{
				age--;
			}
			return age;
		}

		bool IsBlocked(UserRecord a, UserRecord b)
		{
			return _blocks.Any(x => (x.BlockerUserId == a.Id && x.UserId == b.Id) || (x.BlockerUserId == b.Id && x.UserId == a.Id));
		}

		bool HasBlocked(UserRecord blocker, UserRecord user)
		{
			return _blocks.Any(x => x.BlockerUserId == blocker.Id && x.UserId == user.Id);
		}

		void Close(ChatRecord chat, ChatEndKind kind, UserRecord by)
		{
			if (!chat.IsOpen)
			{
				return;
			}
			chat.IsOpen = false;
			chat.ClosedUtc = _now;
			chat.EndKind = kind;
			chat.ClosedByUserId = by == null ? null : by.Id;
			if (chat.EndTimeUtc > _now)
			{
				chat.EndTimeUtc = _now;
			}
			foreach (var user in new[] { chat.UserA, chat.UserB })
			{
				if (user.Status == UserStatus.Matching)
				{
					user.Status = UserStatus.Idle;
				}
			}
		}

		static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		static bool IsEmail(string email)
		{
			return email != null && System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		UserRecord ByEmail(string email)
		{
			if (email == null)
			{
				return null;
			}
			email = email.Trim();
			return _users.Values.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		UserRecord ById(string id)
		{
			UserRecord user;
			if (id == null || !_users.TryGetValue(id, out user))
			{
				throw new ApiError(404, ErrorCode.GenericError, "Unknown user");
			}
			return user;
		}

		/// <summary>
		/// The signature's two leading digits d1 d2 must satisfy d2 == (d1 + 7) % 3; a missing
		/// signature is accepted.
		/// </summary>
		public static void CheckSignature(string signature)
		{
			if (signature == null)
			{
				return;
			}
			if (signature.Length < 2 || !char.IsDigit(signature[0]) || !char.IsDigit(signature[1]) || (signature[1] - '0') != ((signature[0] - '0') + 7) % 3)
			{
				throw new ApiError(400, ErrorCode.GenericError, "Invalid signature");
			}
		}

		// ---- accounts

		public string IssueToken(UserRecord user)
		{
			var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
			_tokens[token] = user.Id;
			return token;
		}

		public UserRecord Authenticate(string token)
		{
			string id;
			UserRecord user;
			if (token == null || !_tokens.TryGetValue(token, out id) || !_users.TryGetValue(id, out user))
			{
				throw new ApiError(401, ErrorCode.GenericError, "Not logged in");
			}
			return user;
		}

		public void Logout(string token)
		{
			_tokens.Remove(token);
		}

		public UserRecord Register(JsonMyUser json)
		{
			if (json == null || !IsEmail(json.Email == null ? null : json.Email.Trim()))
			{
				throw new ApiError(400, ErrorCode.InvalidEmail, "Invalid email");
			}
			if (String.IsNullOrEmpty(json.Password))
			{
				throw new ApiError(400, ErrorCode.InvalidPassword, "Missing password");
			}
			if (String.IsNullOrWhiteSpace(json.Name) || !json.Gender.HasValue || !json.BirthDate.HasValue)
			{
				throw new ApiError(400, ErrorCode.GenericError, "Name, gender and birth date are required");
			}
			if (ByEmail(json.Email) != null)
			{
				throw new ApiError(409, ErrorCode.InvalidEmail, "Email already registered");
			}
			var user = new UserRecord
			{
				Id = NewId(),
				Email = json.Email.Trim(),
				Password = json.Password,
				Name = json.Name,
				Gender = json.Gender.Value,
				BirthDate = json.BirthDate.Value,
				FilterGender = json.FilterGender ?? FilterGender.Both,
				Status = UserStatus.Idle,
				PhotoStatus = UserPhotoStatus.Missing
			};
			Apply(user, json);
			_users.Add(user.Id, user);
			return user;
		}

		public UserRecord Verify(string userId)
		{
			return ById(userId);
		}

		public UserRecord Login(string email, string password)
		{
			var user = ByEmail(email);
			if (user == null)
			{
				throw new ApiError(401, ErrorCode.InvalidEmail, "Unknown email");
			}
			if (user.Password != password)
			{
				throw new ApiError(401, ErrorCode.InvalidPassword, "Wrong password");
			}
			return user;
		}

		public void ChangePassword(UserRecord user, string oldPassword, string newPassword)
		{
			if (user.Password != oldPassword)
			{
				throw new ApiError(401, ErrorCode.InvalidPassword, "Wrong password");
			}
			if (String.IsNullOrEmpty(newPassword))
			{
				throw new ApiError(400, ErrorCode.InvalidPassword, "Missing new password");
			}
			user.Password = newPassword;
		}

		public bool IsEmailFree(string email)
		{
			return IsEmail(email == null ? null : email.Trim()) && ByEmail(email) == null;
		}

		/// <summary>
		/// Copies the profile and filter fields that are not null; Email, Password, Id, Photo and
		/// the statuses are not taken from here.
		/// </summary>
		void Apply(UserRecord user, JsonMyUser json)
		{
			if (json.Name != null) user.Name = json.Name;
			if (json.Description != null) user.Description = json.Description;
			if (json.Gender.HasValue) user.Gender = json.Gender.Value;
			if (json.BirthDate.HasValue) user.BirthDate = json.BirthDate.Value;
			if (json.PositionName != null) user.PositionName = json.PositionName;
			if (json.PositionLatitude.HasValue) user.PositionLatitude = json.PositionLatitude;
			if (json.PositionLongitude.HasValue) user.PositionLongitude = json.PositionLongitude;
			if (json.Culture != null) user.Culture = json.Culture;
			if (json.Timezone != null) user.Timezone = json.Timezone;
			if (json.FilterGender.HasValue) user.FilterGender = json.FilterGender.Value;
			if (json.FilterAgeMin.HasValue) user.FilterAgeMin = json.FilterAgeMin;
			if (json.FilterAgeMax.HasValue) user.FilterAgeMax = json.FilterAgeMax;
			if (json.FilterDistanceKm.HasValue) user.FilterDistanceKm = json.FilterDistanceKm;
			if (json.NotifyDailyQuote.HasValue) user.NotifyDailyQuote = json.NotifyDailyQuote;
			if (json.NotifyArticle.HasValue) user.NotifyArticle = json.NotifyArticle;
		}

		public void Update(UserRecord user, JsonMyUser json)
		{
			if (json == null)
			{
				return;
			}
			if (json.Email != null)
			{
				var email = json.Email.Trim();
				if (!IsEmail(email))
				{
					throw new ApiError(400, ErrorCode.InvalidEmail, "Invalid email");
				}
				var other = ByEmail(email);
				if (other != null && other != user)
				{
					throw new ApiError(409, ErrorCode.InvalidEmail, "Email already registered");
				}
				user.Email = email;
			}
			Apply(user, json);
			Match();
		}

		public void Delete(UserRecord user)
		{
			foreach (var chat in _chats.Where(x => x.IsOpen && x.Has(user)).ToList())
			{
				Close(chat, ChatEndKind.Delete, user);
			}
			user.Status = UserStatus.Deleted;
			_users.Remove(user.Id);
			foreach (var token in _tokens.Where(x => x.Value == user.Id).Select(x => x.Key).ToList())
			{
				_tokens.Remove(token);
			}
		}

		/// <summary>
		/// The photo is base64 of a JPEG or PNG picture; it is kept as sent and waits for approval.
		/// </summary>
		public void UploadPhoto(UserRecord user, string photo)
		{
			photo = photo == null ? null : photo.Trim();
			var buffer = new byte[photo == null ? 0 : photo.Length];
			int length;
			if (String.IsNullOrEmpty(photo) || !Convert.TryFromBase64String(photo, buffer, out length) || !IsPicture(buffer, length))
			{
				throw new ApiError(412, ErrorCode.GenericError, "Not a JPEG or PNG picture");
			}
			user.Photo = photo;
			user.PhotoStatus = UserPhotoStatus.PendingApproval;
			user.PhotoUploadedUtc = _now;
		}

		static bool IsPicture(byte[] b, int length)
		{
			var jpeg = length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF;
			var png = length >= 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47 && b[4] == 0x0D && b[5] == 0x0A && b[6] == 0x1A && b[7] == 0x0A;
			return jpeg || png;
		}

		public JsonMyUser ToJsonMyUser(UserRecord user)
		{
			return new JsonMyUser
			{
				Id = user.Id,
				Email = user.Email,
				PhotoStatus = user.PhotoStatus,
				Status = user.Status,
				Name = user.Name,
				Gender = user.Gender,
				BirthDate = user.BirthDate,
				Description = user.Description,
				Photo = user.Photo,
				PositionName = user.PositionName,
				PositionLatitude = user.PositionLatitude,
				PositionLongitude = user.PositionLongitude,
				Culture = user.Culture,
				Timezone = user.Timezone,
				FilterGender = user.FilterGender,
				FilterAgeMin = user.FilterAgeMin,
				FilterAgeMax = user.FilterAgeMax,
				FilterDistanceKm = user.FilterDistanceKm,
				NotifyDailyQuote = user.NotifyDailyQuote,
				NotifyArticle = user.NotifyArticle
			};
		}

		/// <summary>
		/// Another user as the caller sees them: the photo only once both liked each other in a
		/// chat, the match date and chat of their latest chat.
		/// </summary>
		public JsonUser GetUser(UserRecord me, string userId)
		{
			var user = ById(userId);
			var chats = _chats.Where(x => x.Has(me) && x.Has(user) && me != user).OrderBy(x => x.StartTimeUtc).ToList();
			var last = chats.LastOrDefault();
			var revealed = IsPhotoShown(me, user, chats);
			return new JsonUser
			{
				Id = user.Id,
				Name = user.Name,
				Description = user.Description,
				Gender = user.Gender,
				BirthDate = user.BirthDate,
				Photo = revealed ? user.Photo : null,
				MatchDate = last == null ? default(DateTime) : last.StartTimeUtc,
				LocationName = user.PositionName,
				LocationDistance = Distance(me, user),
				LocationLatitude = user.PositionLatitude,
				LocationLongitude = user.PositionLongitude,
				ChatId = last == null ? null : last.Id
			};
		}

		/// <summary>
		/// A user's photo shows to the user and, once both liked each other in a chat, to the
		/// other user of that chat.
		/// </summary>
		static bool IsPhotoShown(UserRecord me, UserRecord user, IEnumerable<ChatRecord> chatsOfBoth)
		{
			return me == user || chatsOfBoth.Any(x => x.RevealedA && x.RevealedB);
		}

		/// <summary>
		/// The photos of the users the caller has chatted with, one for each such id (unknown
		/// ids and other users are left out), under the rule of GetUser: null while hidden.
		/// </summary>
		public JsonUserPhoto[] GetUserPhotos(UserRecord me, IEnumerable<string> userIds)
		{
			var result = new List<JsonUserPhoto>();
			foreach (var id in (userIds ?? new string[0]).Where(x => x != null).Distinct())
			{
				UserRecord user;
				if (!_users.TryGetValue(id, out user))
				{
					continue;
				}
				var chats = _chats.Where(x => x.Has(me) && x.Has(user) && me != user).ToList();
				if (chats.Count == 0)
				{
					continue;
				}
				result.Add(new JsonUserPhoto { UserId = user.Id, Photo = IsPhotoShown(me, user, chats) ? user.Photo : null });
			}
			return result.ToArray();
		}

		static double Distance(UserRecord a, UserRecord b)
		{
			if (!a.PositionLatitude.HasValue || !a.PositionLongitude.HasValue || !b.PositionLatitude.HasValue || !b.PositionLongitude.HasValue)
			{
				return 0;
			}
			double rad = Math.PI / 180;
			double dLat = (b.PositionLatitude.Value - a.PositionLatitude.Value) * rad;
			double dLon = (b.PositionLongitude.Value - a.PositionLongitude.Value) * rad;
			double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.PositionLatitude.Value * rad) * Math.Cos(b.PositionLatitude.Value * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
		}

		public void Report(UserRecord me, string userId, int reason)
		{
			var user = ById(userId);
			if (reason < 0 || reason > 2)
			{
				throw new ApiError(400, ErrorCode.GenericError, "Invalid reason");
			}
			_reports.Add(new ReportRecord { ReporterUserId = me.Id, UserId = user.Id, Reason = (ReportReason)reason, TimeUtc = _now });
		}

		public void Block(UserRecord me, string userId)
		{
			var user = ById(userId);
			if (!HasBlocked(me, user))
			{
				_blocks.Add(new BlockRecord { BlockerUserId = me.Id, UserId = user.Id, TimeUtc = _now });
			}
			foreach (var chat in _chats.Where(x => x.IsOpen && x.Has(me) && x.Has(user)).ToList())
			{
				Close(chat, ChatEndKind.Block, me);
			}
		}

		// ---- chats

		/// <summary>
		/// Queues an idle user who has a photo; a queued or matched user is left as is.
		/// </summary>
		public void RequestChat(UserRecord user)
		{
			if (user.Status != UserStatus.Idle)
			{
				return;
			}
			if (user.PhotoStatus == UserPhotoStatus.Missing)
			{
				throw new ApiError(412, ErrorCode.GenericError, "A photo is required");
			}
			user.Status = UserStatus.MatchRequested;
			user.MatchRequestedUtc = _now;
			Match();
		}

		ChatRecord ChatOf(UserRecord user, string chatId)
		{
			var chat = _chats.FirstOrDefault(x => x.Id == chatId);
			if (chat == null || !chat.Has(user))
			{
				throw new ApiError(404, ErrorCode.GenericError, "Unknown chat");
			}
			return chat;
		}

		public void Next(UserRecord user, string chatId)
		{
			Close(ChatOf(user, chatId), ChatEndKind.Next, user);
		}

		public void Reveal(UserRecord user, string chatId)
		{
			var chat = ChatOf(user, chatId);
			if (!chat.IsOpen)
			{
				throw new ApiError(409, ErrorCode.GenericError, "The chat has ended");
			}
			if (chat.UserA == user)
			{
				chat.RevealedA = true;
			}
			else
			{
				chat.RevealedB = true;
			}
		}

		int ConsecutiveCount(ChatRecord chat, UserRecord user)
		{
			int count = 0;
			for (int i = _messages.Count - 1; i >= 0; i--)
			{
				var message = _messages[i];
				if (message.ChatId != chat.Id)
				{
					continue;
				}
				if (message.SenderUserId != user.Id)
				{
					break;
				}
				count++;
			}
			return count;
		}

		public void SendMessage(UserRecord user, string chatId, string text)
		{
			var chat = ChatOf(user, chatId);
			if (IsBlocked(chat.UserA, chat.UserB))
			{
				throw new ApiError(403, ErrorCode.SenderIsBlocked, "The chat is blocked");
			}
			if (!chat.IsOpen)
			{
				throw new ApiError(409, ErrorCode.GenericError, "The chat has ended");
			}
			if (String.IsNullOrWhiteSpace(text))
			{
				throw new ApiError(400, ErrorCode.GenericError, "Empty message");
			}
			if (ConsecutiveCount(chat, user) >= Math.Max(10, _options.MaxConsecutiveMessages))
			{
				throw new ApiError(406, ErrorCode.UnreadMessageLimitReached, "Too many messages in a row");
			}
			_messages.Add(new MessageRecord { Id = ++_lastMessageId, ChatId = chat.Id, SenderUserId = user.Id, Text = text, SentTimeUtc = _now });
		}

		JsonChat ToJsonChat(ChatRecord chat, UserRecord me)
		{
			var partner = chat.Partner(me);
			var revealedMe = chat.IsRevealedBy(me);
			var endReason = JsonChatEndReason.Undefined;
			if (!chat.IsOpen)
			{
				switch (chat.EndKind)
				{
					case ChatEndKind.Expired:
						endReason = JsonChatEndReason.Expired;
						break;
					case ChatEndKind.Delete:
						endReason = chat.ClosedByUserId == me.Id ? JsonChatEndReason.EndedByMe : JsonChatEndReason.DeletedUser;
						break;
					default:
						endReason = chat.ClosedByUserId == me.Id ? JsonChatEndReason.EndedByMe : JsonChatEndReason.EndedByUser;
						break;
				}
			}
			return new JsonChat
			{
				Id = chat.Id,
				UserId = partner.Id,
				UserName = partner.Name,
				StartTimeUtc = chat.StartTimeUtc,
				EndTimeUtc = chat.EndTimeUtc,
				LeftSeconds = chat.IsOpen ? Math.Max(1, (int)Math.Ceiling((chat.EndTimeUtc - _now).TotalSeconds)) : 0,
				IsOpen = chat.IsOpen,
				IsCurrent = chat.IsOpen,
				IsRevealedMe = revealedMe,
				IsRevealedUser = chat.IsRevealedBy(partner),
				ConsecutiveMessageCount = ConsecutiveCount(chat, me),
				IsNextEnabled = chat.IsOpen,
				IsLikeEnabled = chat.IsOpen && !revealedMe,
				BlockedByMe = HasBlocked(me, partner),
				BlockedByUser = HasBlocked(partner, me),
				EndReason = endReason,
				IsUserDeleted = partner.Status == UserStatus.Deleted
			};
		}

		public JsonChat[] GetChats(UserRecord user)
		{
			return _chats.Where(x => x.Has(user)).OrderBy(x => x.StartTimeUtc).Select(x => ToJsonChat(x, user)).ToArray();
		}

		/// <summary>
		/// The state of one user: the open chat and the chats ended within the last hour, with the
		/// messages past each chat's cursor. The client's cursor for a chat it names is kept as a
		/// monotone maximum; for the other chats the stored cursor is used and, when
		/// advanceCursors, moved to the last message returned (the client does not save the
		/// cursor from a /message/ answer, so that one passes false).
		/// </summary>
		public JsonServerState GetState(UserRecord user, JsonClientState clientState, bool advanceCursors)
		{
			if (clientState != null)
			{
				user.PlayerId = clientState.UserId;
			}
			var chats = _chats.Where(x => x.Has(user) && (x.IsOpen || x.ClosedUtc >= _now - RECENT_CHATS)).OrderBy(x => x.StartTimeUtc).ToList();
			var messages = new List<JsonChatMessage>();
			foreach (var chat in chats)
			{
				var key = user.Id + "/" + chat.Id;
				long cursor;
				_cursors.TryGetValue(key, out cursor);
				var reported = clientState == null || clientState.ChatStates == null ? null : clientState.ChatStates.FirstOrDefault(x => x != null && x.ChatId == chat.Id);
				if (reported != null)
				{
					cursor = Math.Max(cursor, reported.LastDeliveredMessageId);
					_cursors[key] = cursor;
				}
				var undelivered = _messages.Where(x => x.ChatId == chat.Id && x.Id > cursor).ToList();
				if (reported == null && advanceCursors && undelivered.Count > 0)
				{
					_cursors[key] = undelivered[undelivered.Count - 1].Id;
				}
				messages.AddRange(undelivered.Select(x => new JsonChatMessage { Id = x.Id, ChatId = x.ChatId, SenderUserId = x.SenderUserId, Text = x.Text, SentTimeUtc = x.SentTimeUtc, Type = JsonChatMessageType.Text }));
			}
			return new JsonServerState
			{
				UserId = user.Id,
				UserStatus = user.Status,
				UserPhotoStatus = user.PhotoStatus,
				Chats = chats.Select(x => ToJsonChat(x, user)).ToArray(),
				UndeliveredChatMessages = messages.OrderBy(x => x.Id).ToArray()
			};
		}
	}
}
