// Stand-in for Xamarin.Forms.Platform.Android's start-up (Xamarin.Forms.Forms, ExportRenderer):
// Forms.Init installs the device's platform services (the main loop for BeginInvokeOnMainThread,
// timers and animations, named font sizes, the app's file store, opening a URI), the system
// styles Application needs, and registers the renderers the app exports.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices(new Handler(Looper.MainLooper));
			// The idiom is fixed at Phone here, where Xamarin.Forms works it out from the device
			// and gives Tablet on a large screen.
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Registrar.Registered.Register(typeof(Entry), typeof(EntryRenderer));
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

		}

		sealed class AndroidPlatformServices : IPlatformServices
		{
			static readonly HttpClient s_http = new HttpClient();
			readonly Handler _handler;

			public AndroidPlatformServices(Handler handler)
			{
				_handler = handler;
			}

			public bool IsInvokeRequired
			{
				get { return Looper.MyLooper() != _handler.Looper; }
			}

			public OSAppTheme RequestedTheme
			{
				// Always Light here, whatever the device's setting, where Xamarin.Forms reads the
				// night mode of the device's configuration and can give Dark.
				get { return OSAppTheme.Light; }
			}

			public string RuntimePlatform
			{
				get { return Device.Android; }
			}

			public void BeginInvokeOnMainThread(Action action)
			{
				_handler.Post(action);
			}

			public Ticker CreateTicker()
			{
				return new LooperTicker();
			}

			public Assembly[] GetAssemblies()
			{
				return AppDomain.CurrentDomain.GetAssemblies();
			}

			public string GetHash(string input)
			{
				return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			}

			public string GetMD5Hash(string input)
			{
				return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			}

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Default:
						return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
					case NamedSize.Micro:
						return 10;
					case NamedSize.Small:
						return 14;
					case NamedSize.Medium:
						return 18;
					case NamedSize.Large:
						return 22;
					case NamedSize.Body:
					case NamedSize.Subtitle:
						return 16;
					case NamedSize.Caption:
						return 12;
					case NamedSize.Header:
						return 14;
					case NamedSize.Title:
						return 24;
					default:
						throw new ArgumentOutOfRangeException(nameof(size));
				}
			}

			public Color GetNamedColor(string name)
			{
				// Every name gives Color.Default here, where Xamarin.Forms looks the name up among
				// Android's system colors.
				return Color.Default;
			}

			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				return s_http.GetStreamAsync(uri, cancellationToken);
			}

			public IIsolatedStorageFile GetUserStoreForApplication()
			{
				return new AppStorage(IsolatedStorageFile.GetUserStoreForApplication());
			}

			// The browser or the app that handles the URI opens.
			public void OpenUriAction(Uri uri)
			{
				Screen.OpenUri(uri);
			}

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				var delay = (long)interval.TotalMilliseconds;
				Action tick = null;
				tick = () =>
				{
					if (callback())
						_handler.PostDelayed(tick, delay);
				};
				_handler.PostDelayed(tick, delay);
			}

			public void QuitApplication()
			{
				Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
			}

			// Nothing is drawn, so a native view takes no room of its own.
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				return new SizeRequest(Size.Zero);
			}
		}

		// Animation frames, about 60 a second, on the main loop.
		sealed class LooperTicker : Ticker
		{
			int _generation;

			protected override void EnableTimer()
			{
				var handler = new Handler(Looper.MainLooper);
				var generation = ++_generation;
				Action frame = null;
				frame = () =>
				{
					if (generation != _generation)
						return;
					SendSignals();
					handler.PostDelayed(frame, 16);
				};
				handler.PostDelayed(frame, 16);
			}

			protected override void DisableTimer()
			{
				_generation++;
			}
		}

		sealed class AppStorage : IIsolatedStorageFile
		{
			readonly IsolatedStorageFile _store;

			public AppStorage(IsolatedStorageFile store)
			{
				_store = store;
			}

			public Task CreateDirectoryAsync(string path)
			{
				_store.CreateDirectory(path);
				return Task.CompletedTask;
			}

			public Task<bool> GetDirectoryExistsAsync(string path)
			{
				return Task.FromResult(_store.DirectoryExists(path));
			}

			public Task<bool> GetFileExistsAsync(string path)
			{
				return Task.FromResult(_store.FileExists(path));
			}

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
			{
				return Task.FromResult(_store.GetLastWriteTime(path));
			}

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
			{
				return Task.FromResult<Stream>(_store.OpenFile(path, mode, access));
			}

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				return Task.FromResult<Stream>(_store.OpenFile(path, mode, access, share));
			}
		}

		// The device's text styles (Device.Styles).
		sealed class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources()
			{
				var resources = new ResourceDictionary();
				var sizes = new Dictionary<string, double>
				{
					{ Device.Styles.TitleStyleKey, 24 },
					{ Device.Styles.SubtitleStyleKey, 16 },
					{ Device.Styles.BodyStyleKey, 16 },
					{ Device.Styles.CaptionStyleKey, 12 },
					{ Device.Styles.ListItemTextStyleKey, 16 },
					{ Device.Styles.ListItemDetailTextStyleKey, 14 }
				};
				foreach (var size in sizes)
					resources[size.Key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size.Value } } };
				return resources;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target)
			: base(handler, target)
		{
		}
	}
}
