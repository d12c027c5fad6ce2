// Stand-in for the app's backend REST server (/api/v1/...): an in-memory ASP.NET Core minimal API
// bound to 127.0.0.1. Bodies are JSON (Newtonsoft: PascalCase, enums as ints, UTC dates with Z);
// errors are a non-2xx status with {"ErrorCode":n,"ErrorMessage":"..."}. The access token comes
// in "Authorization: Bearer <token>", the register/verify signature in "X-Signature".
// Start: dotnet run --project stubs/Server -- --port 5080 [--min-version N] [--chat-minutes M]
//        [--photo-approval-seconds S] [--enable-ads true] [--max-consecutive-messages N]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Seldania.Server
{
	public sealed class SeldaniaServer : IAsyncDisposable
	{
		static readonly JsonSerializerSettings JSON = new JsonSerializerSettings
		{
			DateTimeZoneHandling = DateTimeZoneHandling.Utc
		};

		readonly WebApplication _app;

		public string BaseUrl { get; private set; }

		public Store Store { get; private set; }

		public ServerOptions Options { get; private set; }

		SeldaniaServer(WebApplication app, Store store, ServerOptions options)
		{
			_app = app;
			Store = store;
			Options = options;
		}

		public static async Task Main(string[] args)
		{
			int port = 5080;
			var options = new ServerOptions();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				var value = args[i + 1];
				switch (args[i])
				{
					case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
					case "--min-version": options.MinVersion = int.Parse(value, CultureInfo.InvariantCulture); break;
					case "--chat-minutes": options.ChatMinutes = double.Parse(value, CultureInfo.InvariantCulture); break;
					case "--photo-approval-seconds": options.PhotoApprovalSeconds = double.Parse(value, CultureInfo.InvariantCulture); break;
					case "--enable-ads": options.EnableAds = bool.Parse(value); break;
					case "--max-consecutive-messages": options.MaxConsecutiveMessages = int.Parse(value, CultureInfo.InvariantCulture); break;
					default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			var server = await StartAsync(port, options);
			Console.WriteLine("Seldania server listening on " + server.BaseUrl);
			await server._app.WaitForShutdownAsync();
		}

		public static async Task<SeldaniaServer> StartAsync(int port, ServerOptions options)
		{
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
			builder.Logging.ClearProviders();
			builder.Logging.AddConsole();
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
			var app = builder.Build();
			var server = new SeldaniaServer(app, new Store(options), options);
			server.MapRoutes();
			await app.StartAsync();
			var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			server.BaseUrl = address.TrimEnd('/').Replace("[::1]", "127.0.0.1");
			return server;
		}

		public async ValueTask DisposeAsync()
		{
			await _app.StopAsync();
			await _app.DisposeAsync();
		}

		/// <summary>
		/// One request: its body, the query and route values, and the user of its token.
		/// </summary>
		sealed class Call
		{
			public HttpContext Http;
			public string Body;
			public UserRecord User;

			public string Query(string name)
			{
				var value = Http.Request.Query[name];
				return value.Count == 0 ? null : value[0];
			}

			public string Route(string name)
			{
				return Http.Request.RouteValues[name] as string;
			}

			public string Header(string name)
			{
				var value = Http.Request.Headers[name];
				return value.Count == 0 ? null : value[0];
			}

			public string Token
			{
				get
				{
					var auth = Header("Authorization");
					if (!String.IsNullOrWhiteSpace(auth))
					{
						auth = auth.Trim();
						return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : auth;
					}
					return Header("X-Access-Token") ?? Header("Token") ?? Query("token");
				}
			}

			/// <summary>
			/// The body as T; an empty body is null.
			/// </summary>
			public T Json<T>() where T : class
			{
				if (String.IsNullOrWhiteSpace(Body))
				{
					return null;
				}
				try
				{
					return JsonConvert.DeserializeObject<T>(Body, JSON);
				}
				catch (JsonException e)
				{
					throw new ApiError(400, ErrorCode.GenericError, "Bad JSON: " + e.Message);
				}
			}

			/// <summary>
			/// A string body: a JSON string literal, or else the raw text.
			/// </summary>
			public string Text()
			{
				var body = Body == null ? "" : Body.Trim();
				if (body.StartsWith("\"") || body == "null")
				{
					return Json<string>();
				}
				return body.Length == 0 ? null : body;
			}
		}

		void Map(string method, string pattern, bool auth, Func<Call, object> handler)
		{
			_app.MapMethods("/api/v1" + pattern, new[] { method }, async (HttpContext http) =>
			{
				string body;
				using (var reader = new StreamReader(http.Request.Body, Encoding.UTF8))
				{
					body = await reader.ReadToEndAsync();
				}
				int status = 200;
				string json;
				lock (Store.Lock)
				{
					try
					{
						Store.Tick();
						var call = new Call { Http = http, Body = body };
						if (auth)
						{
							call.User = Store.Authenticate(call.Token);
						}
						json = JsonConvert.SerializeObject(handler(call) ?? new object(), JSON);
					}
					catch (ApiError e)
					{
						status = e.Status;
						json = JsonConvert.SerializeObject(new { ErrorCode = (int)e.Code, ErrorMessage = e.Message }, JSON);
					}
				}
				return Results.Content(json, "application/json", Encoding.UTF8, status);
			});
		}

		/// <summary>
		/// The configuration the client applies; IsAppExpired when the build number in the
		/// version query is below MinVersion.
		/// </summary>
		JsonConfiguration Configuration(Call call, UserRecord user)
		{
			int version;
			int.TryParse(call.Query("version"), NumberStyles.Integer, CultureInfo.InvariantCulture, out version);
			return new JsonConfiguration
			{
				UserId = user == null ? null : user.Id,
				Token = user == null ? null : Store.IssueToken(user),
				ApplicationMessages = new string[0],
				IsAppExpired = version < Options.MinVersion,
				BaseUrl = BaseUrl,
				SupportUrl = BaseUrl + "/support",
				PrivacyUrl = BaseUrl + "/privacy",
				ShareUrl = BaseUrl + "/share",
				TermsUrl = BaseUrl + "/terms",
				EnableAds = Options.EnableAds,
				AdMobUnitId_Android = "admob-banner-android",
				AdMobInterstitialUnitId_Android = "admob-interstitial-android",
				AdMobUnitId_iOS = "admob-banner-ios",
				AdMobInterstitialUnitId_iOS = "admob-interstitial-ios",
				RateAppUrl = BaseUrl + "/rate/ios/{0}\t" + BaseUrl + "/rate/android/{0}",
				UpgradeAppUrl = BaseUrl + "/upgrade/ios/{0}\t" + BaseUrl + "/upgrade/android/{0}",
				MaxConsecutiveSentMessages = Options.MaxConsecutiveMessages,
				UpdateFrequencyInMinutes = 30,
				EnableTelemetryForExceptions = false,
				EnableTelemetryForCrashes = false,
				RandomMinWaitLong = 1,
				RandomMaxWaitLong = 3,
				RandomMinWaitShort = 1,
				RandomMaxWaitShort = 2,
				RandomMinWaitConfiguration = 0,
				RandomMaxWaitConfiguration = 1
			};
		}

		sealed class LoginInput
		{
			public string Email;
			public string Password;
		}

		sealed class PasswordInput
		{
			public string UserId;
			public string OldPassword;
			public string NewPassword;
		}

		sealed class MessageInput
		{
			public string ChatId;
			public string Text;
			public JsonClientState State;
		}

		static int? Id(string value)
		{
			int id;
			if (value == null)
			{
				return null;
			}
			if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
			{
				throw new ApiError(400, ErrorCode.GenericError, "Invalid id");
			}
			return id;
		}

		/// <summary>
		/// An HTML page outside /api/v1; an ApiError is a page with its status.
		/// </summary>
		void Page(string pattern, Func<Call, string> render)
		{
			_app.MapGet(pattern, (HttpContext http) =>
			{
				lock (Store.Lock)
				{
					try
					{
						Store.Tick();
						return Results.Content(render(new Call { Http = http }), "text/html", Encoding.UTF8, 200);
					}
					catch (ApiError e)
					{
						return Results.Content("<html><body>" + WebUtility.HtmlEncode(e.Message) + "</body></html>", "text/html", Encoding.UTF8, e.Status);
					}
				}
			});
		}

		void MapRoutes()
		{
			var store = Store;

			Map("POST", "/login", false, c =>
			{
				var input = c.Json<LoginInput>() ?? new LoginInput();
				return Configuration(c, store.Login(input.Email, input.Password));
			});
			Map("POST", "/user/me", false, c =>
			{
				Store.CheckSignature(c.Header("X-Signature"));
				return store.Register(c.Json<JsonMyUser>()).Id;
			});
			Map("POST", "/user/verify", false, c =>
			{
				Store.CheckSignature(c.Header("X-Signature"));
				return Configuration(c, store.Verify(c.Text()));
			});
			Map("POST", "/user/mypassword", true, c =>
			{
				var input = c.Json<PasswordInput>() ?? new PasswordInput();
				store.ChangePassword(c.User, input.OldPassword, input.NewPassword);
				return Configuration(c, c.User);
			});
			Map("GET", "/validate-email", false, c => store.IsEmailFree(c.Query("email")));
			Map("GET", "/configuration", false, c => Configuration(c, null));
			Map("GET", "/logout", true, c =>
			{
				store.Logout(c.Token);
				return null;
			});
			Map("POST", "/forgot-password", false, c =>
			{
				var email = c.Text();
				var user = store.FindUserByEmail(email);
				Console.WriteLine(user != null ? "Password reset requested for " + user.Email : "Password reset requested for unknown email " + email);
				return null;
			});
			Map("GET", "/chat/request", true, c =>
			{
				store.RequestChat(c.User);
				return null;
			});
			Map("POST", "/sync", true, c => store.GetState(c.User, c.Json<JsonClientState>(), true));
			Map("POST", "/user/myphoto", true, c =>
			{
				store.UploadPhoto(c.User, c.Text());
				return null;
			});
			Map("GET", "/user/me", true, c => store.ToJsonMyUser(c.User));
			Map("PUT", "/user/me", true, c =>
			{
				store.Update(c.User, c.Json<JsonMyUser>());
				return store.ToJsonMyUser(c.User);
			});
			Map("DELETE", "/user/me", true, c =>
			{
				store.Delete(c.User);
				return null;
			});
			Map("GET", "/user/{id}", true, c => store.GetUser(c.User, c.Route("id")));
			Map("POST", "/user/photos", true, c => store.GetUserPhotos(c.User, c.Json<string[]>()));
			Map("POST", "/message", true, c =>
			{
				var input = c.Json<MessageInput>() ?? new MessageInput();
				store.SendMessage(c.User, input.ChatId, input.Text);
				return store.GetState(c.User, input.State, false);
			});
			Map("GET", "/chat/{id}/next", true, c =>
			{
				store.Next(c.User, c.Route("id"));
				return null;
			});
			Map("GET", "/chat/{id}/reveal", true, c =>
			{
				store.Reveal(c.User, c.Route("id"));
				return null;
			});
			Map("GET", "/user/{id}/report", true, c =>
			{
				int reason;
				if (!int.TryParse(c.Query("reason"), NumberStyles.Integer, CultureInfo.InvariantCulture, out reason))
				{
					throw new ApiError(400, ErrorCode.GenericError, "Invalid reason");
				}
				store.Report(c.User, c.Route("id"), reason);
				return null;
			});
			Map("GET", "/user/{id}/block", true, c =>
			{
				store.Block(c.User, c.Route("id"));
				return null;
			});
			Map("GET", "/chat", true, c => store.GetChats(c.User));
			Map("GET", "/quote", true, c => store.GetQuote(null, c.User.Culture));
			Map("GET", "/quote/{id}", true, c => store.GetQuote(Id(c.Route("id")), null));
			Map("GET", "/home", true, c => store.GetHome(c.Query("culture")));

			// The pages the app's web views show.
			Page("/articles", c => store.ArticlePage(Id(c.Query("id")), c.Query("culture")));
			Page("/search-status", c => store.SearchStatusPage(c.Query("user")));

			// The support, privacy, terms, share, rate and upgrade addresses of the configuration.
			_app.MapFallback((HttpContext http) =>
			{
				if (http.Request.Path.StartsWithSegments("/api"))
				{
					var error = JsonConvert.SerializeObject(new { ErrorCode = (int)ErrorCode.GenericError, ErrorMessage = "Not found" }, JSON);
					return Results.Content(error, "application/json", Encoding.UTF8, 404);
				}
				return Results.Content("Seldania " + http.Request.Path, "text/plain", Encoding.UTF8, 200);
			});
		}
	}
}
