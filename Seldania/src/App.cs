/*
 * Sets up a Xamarin.Forms application: platform-dependent fonts, colours and sizes, a resource
 * dictionary of named and implicit styles, and a polling loop that keeps local state in step with
 * the server. The constructor builds the styles. Init must then run: it creates the dispatcher and
 * service locator, subscribes to login and offline events, and chooses the welcome or root page
 * once a first sync finishes. A 300 ms device timer, switched by Start, Sleep and Resume, starts
 * Sync whenever _nextSync has passed, and each Sync returns the wait before the next one. The same
 * tick hands over opened push notifications and refreshes configuration on its own schedule.
 */
using System;
using System.Linq;
using System.Net;

using System.Threading.Tasks;
using Newtonsoft.Json;

using Xamarin.Forms;
using XamSvg.Shared;
using System.Reflection;

namespace Seldania
{
	public class App : Application
	{
		/// <summary>
		/// Device.OnPlatform returns the argument for the running platform. iOS takes the font's
		/// name, Android the font file's name, and WP gets null.
		/// </summary>
		public static string FontAwesomeName = Device.OnPlatform<string> (
			"FontAwesome", // iOS
			"fontawesome.ttf", // Android
			null ); // WP

		public static string FontMaterialName = Device.OnPlatform<string>(
			"MaterialIcons-Regular", // iOS
			"MaterialIcons-Regular.ttf", // Android
			null); // WP

		public static Color PrimaryColor = Device.OnPlatform<Color> (
			Color.FromHex ("#ee0a42"), // iOS
			Color.FromHex ("#d41a45"), // Android
			Color.FromHex ("#000000")// WP
		);
		/// <summary>
		/// Static initialisers run in textual order, so PrimaryColor is already set when this
		/// copies its value.
		/// </summary>
		public static Color HeartColor = PrimaryColor;
		/// <summary>
		/// The status bar colour on Android: the primary colour, a fifth darker.
		/// </summary>
		public static Color DarkerPrimaryColor = PrimaryColor.WithLuminosity(PrimaryColor.Luminosity * 0.8);

		/// <summary>
		/// Legend size is also used for errors and premium labels; value size for labels, entries
		/// and clickable text. WP gets 0.
		/// </summary>
		public static double FieldLegendFontSize = Device.OnPlatform<double> (
			13, // iOS
			14, // Android
			0 // WP
		);
		public static double FieldValueFontSize = Device.OnPlatform<double> (
			17, // iOS
			17, // Android
			0 // WP
		);
		public static Color SeparatorColor = Color.FromHex ("#E8E4DD");
		public static Color ErrorColor = Color.FromHex("#DB1110");
		public static Color PrimaryActionColor = Color.FromHex("#007EE5");
		public static Color SecondaryActionColor = Color.FromHex("#676767");
		public static Color BodyColor = Color.FromHex("#333333");

		/// <summary>
		/// Both are null until Init runs; the constructor and SetupStyles do not touch them.
		/// </summary>
		public static IUIDispatcher UIDispatcher { get; private set; }
		public static IServiceLocator ServiceLocator { get; private set; }
		/// <summary>
		/// Set when the user opens a push notification; the timer takes it on the main thread.
		/// </summary>
		public static PushActionRequest PushActionRequest { get; set; }

		/// <summary>
		/// The main screen's navigation (the stack above the chat page) and its top page.
		/// </summary>
		public static INavigation Navigation => RootPage.Current?.MasterNavigation;
		/// <summary>
		/// Null when there is no RootPage or its navigation stack is empty.
		/// </summary>
		public static Page CurrentPage => Navigation?.NavigationStack.LastOrDefault();
		/// <summary>
		/// True between Start or Resume and the next Sleep on the constructed instance.
		/// </summary>
		public static bool IsRunning => Instance != null && Instance._isApplicationRunning;

		/// <summary>
		/// The page picked by RefreshMainPage; it becomes MainPage only after the following sync
		/// completes. PushModal works on this page.
		/// </summary>
		private static Page _mainPage;

		/// <summary>
		/// Set by the constructor, so it holds the most recently created App.
		/// </summary>
		public static App Instance;

		/// <summary>
		/// True while a Device.StartTimer callback is still due to fire, so StartTimer can reuse a
		/// running timer rather than start a second one.
		/// </summary>
		private volatile bool _isNextTickScheduled;
		/// <summary>
		/// Returned by each tick; once false, the next tick ends the device timer.
		/// </summary>
		private volatile bool _isTimerActive;
		/// <summary>
		/// The time after which a tick starts a sync. Its default, DateTime.MinValue, makes the
		/// first tick sync at once.
		/// </summary>
		private DateTime _nextSync;
		/// <summary>
		/// True while Sync is talking to the server; the tick starts no other sync meanwhile.
		/// </summary>
		private bool _executingSync;
		/// <summary>
		/// Guards against a second configuration fetch while one is in flight.
		/// </summary>
		private bool _executingUpdateConfiguration;
		/// <summary>
		/// Seeded from the current millisecond, so the seed is between 0 and 999.
		/// </summary>
		private Random _random = new Random(DateTime.Now.Millisecond);
		private static TimeSpan SMALL_DELAY = new TimeSpan(0, 0, 2);
		private volatile bool _isApplicationRunning;
		private int TIMER_MILLISECONDS=300;

		/// <summary>
		/// Instance is set first, and Resources are built here so the styles exist before any page
		/// is created.
		/// </summary>
		public App ()
		{
			Instance = this;
			SetupStyles ();

			Config.ResourceAssembly = typeof(App).GetTypeInfo().Assembly;
		}

		/// <summary>
		/// The waiting page shows until RefreshMainPage's first sync completes. The handlers are
		/// attached before that call, so a login change during the first sync is seen.
		/// </summary>
		public void Init(IHttp http) {
			UIDispatcher = new UIDispatcher ();
			ServiceLocator = new ServiceLocator ();
			ServiceLocator.Init (http);
			MainPage = new WaitingEmptyPage();
			ServiceLocator.Api.IsLoggedChanged += HandleIsLoggedChanged;
			ServiceLocator.State.UserStatusChanged += HandleUserStatusChanged;
			ServiceLocator.State.IsOfflineChanged += HandleIsOfflineChanged;
			RefreshMainPage ();
		}

		/// <summary>
		/// A logged-out user gets the state cleared and a welcome page inside a NavigationPage with
		/// the same background; a logged-in user gets a RootPage. In both cases Sync runs first and
		/// the page is assigned on the captured synchronization context when it ends, whether it
		/// succeeded or failed. The delay Sync returns is dropped here, so _nextSync keeps its
		/// value.
		/// </summary>
		private void RefreshMainPage(bool popToRoot = false) {
			if (!ServiceLocator.Api.IsLogged) {
				ServiceLocator.State.Clear ();
				var welcomePage = new WelcomePage ();
				var navigationPage = new NavigationPage (welcomePage);
				navigationPage.BackgroundColor = welcomePage.BackgroundColor;
				_mainPage = navigationPage;
			} else {
				_mainPage = new RootPage ();
			}
			// Modal pages are closed first. Unwrap makes the page switch wait for Sync to finish,
			// not just for it to start.
			if (popToRoot) 
				PopModalToRoot ().ContinueWith (t => Sync ()).Unwrap ().ContinueWith (t => {
					MainPage = _mainPage;
					MainPage.SetValue (NavigationPage.BarTextColorProperty, Color.White);
				}, TaskScheduler.FromCurrentSynchronizationContext ());
			else
				Sync().ContinueWith(t => {
					MainPage = _mainPage;
					MainPage.SetValue (NavigationPage.BarTextColorProperty, Color.White);
				}, TaskScheduler.FromCurrentSynchronizationContext ());
				
			}

		/// <summary>
		/// Passing true closes open modal pages before the new main page is shown.
		/// </summary>
		private void HandleIsLoggedChanged(object sender, EventArgs args) {
			UIDispatcher.Dispatch (() => {
				RefreshMainPage (true);
			});
		}

		private void HandleUserStatusChanged(object sender, EventArgs e) {
			
		}

		/// <summary>
		/// When logged out, nothing is fetched. Failures propagate to the caller; the timer logs
		/// them.
		/// </summary>
		public async Task UpdateConfiguration() {
			if (!ServiceLocator.Api.IsLogged)
				return;
			var configuration = await ServiceLocator.Api.GetConfiguration ();
			ServiceLocator.Configuration.Update (configuration);
		}

		/// <summary>
		/// The next tick, within about 300 ms, starts a sync if none is running. If a timer-started
		/// sync is in flight, its completion overwrites this value with its own delay.
		/// </summary>
		public void QueueSync() {
			_nextSync = DateTime.Now;
		}

		/// <summary>
		/// Runs Sync directly, even while another one is in progress. On success the next timed
		/// sync is due after the returned delay; on failure _nextSync keeps its old value.
		/// </summary>
		public Task ForceSync() {
			return Sync ().ContinueWith (t => {
				if (t.Exception == null) {
					var delay = t.Result;
					_nextSync = DateTime.Now.Add (delay);
				}
			});
		}

		/// <summary>
		/// Sends the local state as JSON, applies the server's answer, and returns how long to wait
		/// before the next sync. Logged out: a registered push user is unregistered and the wait is
		/// 2 seconds.
		/// </summary>
		private async Task<TimeSpan> Sync() {
			if (!ServiceLocator.Api.IsLogged) {
				if (ServiceLocator.OneSignal.RegisteredUserId != null)
					ServiceLocator.OneSignal.UnregisterUser ();
				return SMALL_DELAY;
			}
			_executingSync = true;
			bool isError = false;
			bool isChatJustRequested = false;
			try {
				var newState = await ServiceLocator.Api.Sync (ServiceLocator.State.ToJson ());
				await ServiceLocator.State.Update (newState, true);
			} catch (ApiException e) {
				// A 401 logs the user out and does not count as an error; any other failure is
				// logged and marks the sync as failed.
				if (e.HttpStatusCode == HttpStatusCode.Unauthorized) {
					ServiceLocator.Api.Logout ();
				} else {
					ServiceLocator.Logger.LogException (e);
					isError = true;
				}
			} catch (Exception e) {
				ServiceLocator.Logger.LogException (e, "App.Sync");
				isError = true;
			}
			// A failure while offline is not reported as the server being down.
			ServiceLocator.State.IsServerDown = !ServiceLocator.State.IsOffline && isError;
			// A chat is requested only after a successful online sync. A failed request is just
			// logged.
			if (!ServiceLocator.State.IsOffline && !isError && CanRequestChat ()) {
				try {
					await ServiceLocator.Api.RequestChat ();
					isChatJustRequested = true;
				} catch (Exception e) {
					ServiceLocator.Logger.LogException (e, "App.Sync.RequestChat");
				}
			}
			// The wait is chosen in this order. A chat was just requested, a matching user has no
			// open unexpired chat, or the device is offline: 2 seconds. An error: a short random
			// wait. Otherwise: a long random wait.
			_executingSync = false;
			if (isChatJustRequested) {
				return SMALL_DELAY;
			}
			var hasCurrentChatClosedOrExpired = ServiceLocator.State.CurrentChat == null ||
				!ServiceLocator.State.CurrentChat.IsOpen || ServiceLocator.State.CurrentChat.IsExpired;
			if (ServiceLocator.State.User != null &&
				ServiceLocator.State.User.Status == UserStatus.Matching &&
				hasCurrentChatClosedOrExpired) {
				return SMALL_DELAY;
			}
			if (ServiceLocator.State.IsOffline) {
				return SMALL_DELAY;
			}
			if (isError) {
				// Random.Next excludes its upper bound: with 5 and 10 the wait is 5 to 9 seconds.
				// It throws if the minimum exceeds the maximum.
				return new TimeSpan (0, 0, _random.Next (ServiceLocator.Configuration.RandomMinWaitShort, ServiceLocator.Configuration.RandomMaxWaitShort));
			}
			// Reached only after a successful online sync. Permission is requested and the user
			// registered whenever the known id differs from the registered one.
			var userId = ServiceLocator.State != null && ServiceLocator.State.User != null ? ServiceLocator.State.User.Id : null;
			if (userId != null && !Object.Equals(ServiceLocator.OneSignal.RegisteredUserId, userId)) {
				ServiceLocator.OneSignal.RequestNotificationPermission ();
				ServiceLocator.OneSignal.RegisterUser (userId);
			}

			// With RandomMinWaitLong 30 and RandomMaxWaitLong 60, the next sync comes after 30 to
			// 59 seconds.
			return new TimeSpan (0, 0, _random.Next(
				ServiceLocator.Configuration.RandomMinWaitLong, 
				ServiceLocator.Configuration.RandomMaxWaitLong)
			);
		}

		/// <summary>
		/// Only going offline queues a sync. While offline each sync then returns 2 seconds, so
		/// retries follow every few seconds.
		/// </summary>
		private void HandleIsOfflineChanged(object sender, EventArgs e) {
			if (ServiceLocator.State.IsOffline) {
				QueueSync ();
			}
		}

		/// <summary>
		/// Device.StartTimer callback; its return value decides whether the timer keeps firing.
		/// </summary>
		private bool onTimerTick() {
			if (_isTimerActive) {
				if (!_executingSync && _nextSync < DateTime.Now) {
					// No later tick starts a second sync while this one waits for a thread or has
					// already cleared _executingSync; the lambda sets the real next time.
					_nextSync = DateTime.MaxValue;
					// StartNew with an async lambda returns once the lambda reaches its first
					// await, so the tick never blocks on the server. Errors are handled inside.
					Task.Factory.StartNew (async () => {
						try {
							var delay = await Sync ();
							_nextSync = DateTime.Now.Add (delay);
						} catch(Exception e) {
							ServiceLocator.Logger.LogException (e, "onTimerTick.Sync");
							// A sync that throws is retried after one minute.
							_nextSync = DateTime.Now.AddMinutes(1);
						}
					});
				}
				// An expired current chat queues a sync on every tick until it is replaced or
				// refreshed.
				if (ServiceLocator.State.CurrentChat != null && ServiceLocator.State.CurrentChat.IsExpired) {
					QueueSync ();
				}
				// An opened notification opens its screen once the main screen shows.
				var pushActionRequest = PushActionRequest;
				// The request waits for later ticks until the root page is the main page. It is
				// cleared before navigating so it runs once, and an unlisted action is dropped.
				if (pushActionRequest != null && RootPage.Current != null && MainPage == RootPage.Current) {
					PushActionRequest = null;
					var navigation = DependencyService.Get<INavigationService> ();
					switch (pushActionRequest.Action) {
					case PushAction.OpenChat:
						// The id is a string for chats and an int? for quotes and articles; an id
						// of another type arrives as null.
						navigation.NavigateToChat (pushActionRequest.Id as string);
						break;
					case PushAction.OpenQuote:
						navigation.NavigateToDailyQuote (pushActionRequest.Id as int?);
						break;
					case PushAction.OpenArticle:
						navigation.NavigateToArticles (pushActionRequest.Id as int?);
						break;
					case PushAction.GoToSubscribe:
						navigation.NavigateToSubscribe ();
						break;
					}
				}
				// The next refresh time is pushed forward by a random number of minutes before the
				// fetch starts, so it is not retried on every tick. For example, a frequency of 60
				// minutes and a draw of 5 make the next refresh due 65 minutes from now, whether
				// or not this fetch succeeds.
				if (!_executingUpdateConfiguration) {
					if (ServiceLocator.Configuration.LastUpdateTime.Add (ServiceLocator.Configuration.FrequencyUpdateConfiguration) <= DateTime.Now) {
						_executingUpdateConfiguration = true;
						ServiceLocator.Configuration.LastUpdateTime = DateTime.Now.AddMinutes (_random.Next (ServiceLocator.Configuration.RandomMinWaitConfiguration, ServiceLocator.Configuration.RandomMaxWaitConfiguration));
						Task.Factory.StartNew (async () => {
							try {
								await this.UpdateConfiguration ();
							} catch(Exception e) {
								ServiceLocator.Logger.LogException (e, "onTimerTick.UpdateConfiguration");
							}
							finally {
								// Cleared in finally, so a failed fetch does not block later
								// refreshes.
								_executingUpdateConfiguration = false;
							}
						});
					}
				}
			}
			// Once the timer is stopped, this tick ends it and records that no tick is pending, so
			// StartTimer must create a new timer.
			_isNextTickScheduled = _isTimerActive;
			return _isTimerActive;
		}

		/// <summary>
		/// A chat is requested only for an Idle user who has a photo and whose app version has not
		/// expired.
		/// </summary>
		private bool CanRequestChat() {
			// A null user gives false before any of its properties is read.
			return ServiceLocator.State.User != null &&
				ServiceLocator.State.User.Status == UserStatus.Idle &&
				!ServiceLocator.Configuration.IsAppExpired &&
				ServiceLocator.State.User.PhotoStatus != UserPhotoStatus.Missing;
		}


		/// <summary>
		/// After a stop, the last tick may still be due. For example, with Sleep then Resume within
		/// 300 ms, setting the flag is enough, and the same timer keeps running.
		/// </summary>
		private void StartTimer() {
			if (_isNextTickScheduled) {
				_isTimerActive = true;
				return;
			}
			_isTimerActive = true;
			Device.StartTimer (new TimeSpan (0, 0, 0, 0, TIMER_MILLISECONDS), onTimerTick);
		}

		/// <summary>
		/// Nothing is cancelled; the next tick sees the flag and ends the timer.
		/// </summary>
		private void StopTimer() {
			_isTimerActive = false;
		}

		/// <summary>
		/// Does nothing if the app is already running. The first tick syncs if _nextSync has
		/// passed.
		/// </summary>
		public void Start() {
			if (!_isApplicationRunning) {
				_isApplicationRunning = true;
				ServiceLocator.OneSignal.ClearNotifications ();
				StartTimer ();
			}
		}

		public void Sleep() {
			if (_isApplicationRunning) {
				_isApplicationRunning = false;
				StopTimer ();
			}
		}

		/// <summary>
		/// Like Start, but it also queues a sync so data is refreshed right after the app returns.
		/// </summary>
		public void Resume() {
			if (!_isApplicationRunning) {
				_isApplicationRunning = true;
				ServiceLocator.OneSignal.ClearNotifications ();
				QueueSync ();
				StartTimer ();
			}
		}


		/// <summary>
		/// On other platforms these three overrides do nothing.
		/// </summary>
		protected override void OnStart() {
			if (Device.OS == TargetPlatform.Android) {
				Start();
			}
		}
			
		protected override void OnSleep() {
			if (Device.OS == TargetPlatform.Android) {
				Sleep ();
			}
		}

		protected override void OnResume() {
			if (Device.OS == TargetPlatform.Android) {
				Resume ();
			}
		}

		/// <summary>
		/// Replaces the whole resource dictionary. Later styles build on earlier ones through
		/// BasedOn, so the order of these statements matters.
		/// </summary>
		private void SetupStyles() {
			Resources = new ResourceDictionary ();
			Resources.Add ("FontAwesomeName", FontAwesomeName);
			Resources.Add ("FontMaterialName", FontMaterialName);
			Resources.Add ("PrimaryColor", PrimaryColor);
			Resources.Add ("ErrorColor", ErrorColor);
			Resources.Add ("HeartColor", HeartColor);
			Resources.Add ("SeparatorColor", SeparatorColor);
			Resources.Add ("BodyColor", BodyColor);
			Resources.Add ("PrimaryActionColor", PrimaryActionColor);
			Resources.Add ("SecondaryActionColor", SecondaryActionColor);

			var pageBackgroundColor = Color.White;
			Resources.Add ("PageBackgroundColor", pageBackgroundColor);

			Color inputBackgroundColor = Color.Transparent;
			Color transparentBackgroundColor = Color.Transparent;
			Color invertedBackgroundColor = Color.FromHex ("#1F323232");

			Color invertedTextColor = Color.FromHex ("#c8FFFFFF");
			Color invertedBodyColor = Color.FromHex ("#ffffff");

			Color primaryTextColor = PrimaryColor;
			Color secondaryTextColor = invertedTextColor;

			Resources.Add ("ButtonSpacing", Device.OnPlatform<double>(20, 16, 0));

			Resources.Add ("FieldPadding", Device.OnPlatform<Thickness>(
				new Thickness(20), // iOS
				new Thickness(16), // Android
				new Thickness(0) // WP
			));
			Resources.Add ("FieldSpacing", 10d);
			// Field labels share the value size; errors share the legend size.
			Resources.Add ("FieldLabelFontSize", FieldValueFontSize);
			Resources.Add ("FieldValueFontSize", FieldValueFontSize);
			Resources.Add ("FieldErrorFontSize", FieldLegendFontSize);
			Resources.Add ("FieldLegendFontSize", FieldLegendFontSize);
			Resources.Add ("LogoHeight", Device.OnPlatform<double>(28,30,0));

			Resources.Add ("MessageToFormattedTextConverter", new MessageToFormattedTextConverter ());

			var styleText = new Style(typeof (Label)) {
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = BodyColor },
				}
			};
			// Added without a key, so it applies to every Label without an explicit style and
			// gives body text its colour.
			Resources.Add (styleText);
			// Targets Layout so that StackLayout styles can be based on it.
			var styleForm = new Style (typeof (Layout)) {
				Setters =
				{
					new Setter { Property = Layout.PaddingProperty, Value = 
						Device.OnPlatform<Thickness>(
							new Thickness(20), // iOS
							new Thickness(16), // Android
							new Thickness(0) // WP
						)
					},
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
				}
			};
			Resources.Add ("StyleField", styleForm);
			var styleGridForm = new Style (typeof (Grid)) {
				Setters =
				{
					new Setter { Property = Layout.PaddingProperty, Value = 0d },
					new Setter { Property = Grid.ColumnSpacingProperty, Value = 5d },
				}
			};
			Resources.Add ("StyleGridField", styleGridForm);
			// BasedOn requires a target type that derives from the base style's, and StackLayout
			// derives from Layout.
			var styleStackForm = new Style (typeof (StackLayout)) {
				BasedOn = styleForm,
				Setters =
				{
					new Setter { Property = StackLayout.SpacingProperty, Value = 10d },
				}
			};

			Resources.Add ("StyleStackField", styleStackForm);
			var styleLabel = new Style (typeof (Label)) {
				BasedOn = styleText,
				Setters =
				{
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Start },
					new Setter { Property = Label.FontSizeProperty, Value = FieldValueFontSize },
					new Setter { Property = Label.BackgroundColorProperty, Value = transparentBackgroundColor }
				}
			};
			Resources.Add ("StyleLabelField", styleLabel);
			var styleLabelClickable = new Style (typeof (Label)) {
				BasedOn = styleText,
				Setters =
				{
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
					new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = Label.BackgroundColorProperty, Value = transparentBackgroundColor },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.FontSizeProperty, Value = FieldValueFontSize },
					new Setter { Property = Label.TextColorProperty, Value = PrimaryActionColor }
				}
			};
			Resources.Add ("StyleLabelClickable", styleLabelClickable);
			// Keeps the clickable label's layout and colour but switches to the icon font and
			// drops bold.
			var styleIconClickable = new Style (typeof (Label)) {
				BasedOn = styleLabelClickable,
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = FontAwesomeName },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None }
				}
			};
			Resources.Add ("StyleIconClickable", styleIconClickable);
			var styleEntry = new Style (typeof (Entry)) {
				Setters =
				{
					new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
					new Setter { Property = Entry.BackgroundColorProperty, Value = inputBackgroundColor },
					new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Entry.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = Entry.FontSizeProperty, Value = FieldValueFontSize },
					new Setter { Property = Entry.TextColorProperty, Value = BodyColor }
				}
			};
			Resources.Add ("StyleEntryField", styleEntry);
			var styleEditable = new Style (typeof (Label)) {
				BasedOn = styleText,
				Setters =
				{
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
					new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = Label.FontSizeProperty, Value = FieldValueFontSize }
				}
			};
			Resources.Add ("StyleLabelEditable", styleEditable);
			var styleSeparator = new Style (typeof (BoxView)) {
				Setters =
				{
					new Setter { Property = BoxView.BackgroundColorProperty, Value = SeparatorColor },
					new Setter { Property = BoxView.HeightRequestProperty, Value = 1d },
				}
			};
			Resources.Add ("StyleSeparatorField", styleSeparator);
			var styleLegend = new Style (typeof (Label)) {
				BasedOn = styleText,
				Setters =
				{
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.FontSizeProperty, Value = FieldLegendFontSize },
				}
			};
			Resources.Add ("StyleLabelFieldLegend", styleLegend);
			var styleError = new Style (typeof (Label)) {
				BasedOn = styleText,
				Setters =
				{
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.FontSizeProperty, Value = FieldLegendFontSize },
					new Setter { Property = Label.TextColorProperty, Value = ErrorColor },
				}
			};
			Resources.Add ("StyleLabelFieldError", styleError);

			// Legend rows are horizontal and drawn at 60% opacity.
			Resources.Add ("StyleStackLegend", new Style (typeof (StackLayout))
				{
					
					Setters =
					{
						new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
						new Setter { Property = StackLayout.PaddingProperty, Value = 0 },
						new Setter { Property = StackLayout.SpacingProperty, Value = 5},
						new Setter { Property = VisualElement.OpacityProperty, Value = 0.6},
					}
				}
			);
			var styleStackError = new Style (typeof (StackLayout))
				{
					Setters =
					{
						new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
						new Setter { Property = StackLayout.PaddingProperty, Value = 0 },
						new Setter { Property = StackLayout.SpacingProperty, Value = 5},
					}
				};
			Resources.Add ("StyleStackError", styleStackError);
			Resources.Add ("StylePrimaryButtonInverted", new Style(typeof(Button))
				{
					Setters = {
						new Setter { Property = Button.BackgroundColorProperty, Value = invertedBodyColor },
						new Setter { Property = Button.TextColorProperty, Value = primaryTextColor },
					}
				}
			);
			Resources.Add ("StyleSecondaryButtonInverted", new Style(typeof(Button))
				{
					Setters = {
						new Setter { Property = Button.BorderColorProperty, Value = transparentBackgroundColor },
						new Setter { Property = Button.BackgroundColorProperty, Value = transparentBackgroundColor },

						new Setter { Property = Button.TextColorProperty, Value = secondaryTextColor },
					}
				}
			);
			// The inverted variants below keep their base style's layout and change only colours
			// and padding.
			Resources.Add ("StyleStackFieldInverted", new Style (typeof (StackLayout)) 
				{
					BasedOn = styleStackForm,
					Setters =
					{
						new Setter { Property = StackLayout.BackgroundColorProperty, Value = invertedBackgroundColor },
					}
				}
			);
			Resources.Add ("StyleStackErrorInverted", new Style (typeof (StackLayout)) 
				{
					BasedOn = styleStackError,
					Setters =
					{
						new Setter { Property = StackLayout.BackgroundColorProperty, Value = invertedTextColor },
						new Setter { Property = StackLayout.PaddingProperty, Value = 5 },
					}
				}
			);
			Resources.Add ("StyleLabelFieldInverted", new Style (typeof (Label)) 
				{
					BasedOn = styleLabel,
					Setters =
					{
						new Setter { Property = Label.TextColorProperty, Value = invertedTextColor },
					}
				}
			);
			Resources.Add ("StyleLabelClickableInverted", new Style (typeof (Label)) {
				BasedOn = styleLabelClickable,
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#ffffff") },
				}
			});
			Resources.Add ("StyleLabelFieldLegendInverted", new Style (typeof (Label)) 
				{
					BasedOn = styleLegend,
					Setters =
					{
						new Setter { Property = Label.TextColorProperty, Value = invertedTextColor },
					}
				}
			);
			Resources.Add ("StyleEntryFieldInverted", new Style (typeof (Entry))
				{
					BasedOn = styleEntry,
					Setters =
					{
						new Setter { Property = Entry.TextColorProperty, Value = Color.FromHex("#FFFFFF") },
						new Setter { Property = Entry.PlaceholderColorProperty, Value = invertedTextColor },
					}
				}
			);
			Resources.Add ("StyleDownArrowInverted", new Style (typeof (Label))
				{
					Setters =
					{
						new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#FFFFFF") },
						new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
						new Setter { Property = Label.FontSizeProperty, Value = 22 },
						new Setter { Property = Label.FontFamilyProperty, Value = FontMaterialName },
					}
				}
			);
			// The logo's white artwork in the primary colour.
			Resources.Add ("LogoPrimaryColorMapping", "ffffff=" + PrimaryColor.ToHexString ());
			// The red artwork (DC1D3D) in white and in the primary colour; the cards' arrows.
			Resources.Add ("WhiteColorMapping", "DC1D3D=ffffff");
			Resources.Add ("PrimaryColorMapping", "DC1D3D=" + PrimaryColor.ToHexString ());
			// Card arrows use the secondary action colour.
			Resources.Add ("ArrowColor", SecondaryActionColor);
			// Filled buttons and premium frames use the primary colour with white text.
			Resources.Add ("StylePrimaryButton", new Style (typeof (Button))
				{
					Setters = {
						new Setter { Property = Button.BackgroundColorProperty, Value = PrimaryColor },
						new Setter { Property = Button.TextColorProperty, Value = Color.White },
					}
				}
			);
			Resources.Add ("StyleFramePremium", new Style (typeof (Frame))
				{
					Setters = {
						new Setter { Property = Frame.BackgroundColorProperty, Value = PrimaryColor },
						new Setter { Property = Frame.HasShadowProperty, Value = false },
					}
				}
			);
			Resources.Add ("StyleLabelPremium", new Style (typeof (Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value = Color.White },
						new Setter { Property = Label.FontSizeProperty, Value = FieldLegendFontSize },
						new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					}
				}
			);
		}

		/// <summary>
		/// Pops from the current MainPage until at most one modal remains; 3 modals take two pops.
		/// RefreshMainPage calls this before replacing MainPage, so it closes the old page's
		/// modals.
		/// </summary>
		public static async Task PopModalToRoot(bool animated=false) {
			Page mainPage = Xamarin.Forms.Application.Current.MainPage;
			while (mainPage != null && mainPage.Navigation.ModalStack.Count > 1) {
				await mainPage.Navigation.PopModalAsync (animated);
			}
		}

		/// <summary>
		/// Pushes a new T onto _mainPage's modal stack unless a T is already on top, then returns a
		/// completed task. T needs a public parameterless constructor for Activator. _mainPage must
		/// already be set.
		/// </summary>
		private static Task PushModal<T>() where T : Page {
			var lastModalOfCurrentType = _mainPage.Navigation.ModalStack.LastOrDefault () as T;
			if (lastModalOfCurrentType != null) {
				return Task.FromResult<T> (null);
			}
			Page modalPage = (Page)Activator.CreateInstance (typeof(T));
			return _mainPage.Navigation.PushModalAsync (modalPage);
		}
			
		/// <summary>
		/// Only Android and iOS take the device culture from the ILocalize service; it is given to
		/// AppResources and passed back to the platform locale.
		/// </summary>
		public static void InitLocalization() {
			if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS) {
				var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
				AppResources.Culture = culture;
				DependencyService.Get<ILocalize>().SetLocale(culture);
			}
		}
	}
}
