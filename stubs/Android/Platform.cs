// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, Platform, the renderer
// bases, ToAndroid) and for the device's screen. The activity hosts the Forms application and sends
// its start, sleep and resume; Platform shows the main page and the modal pages, sends Appearing and
// Disappearing as pages are shown and hidden, creates the renderers the app exports for the
// elements of shown pages, and opens the alerts and action sheets pages send. Screen holds what is
// shown (pages, open dialogs, opened URIs) and prints each change through one event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
	public static class Screen
	{
		static readonly object s_lock = new object();
		static readonly List<Dialog> s_dialogs = new List<Dialog>();
		static readonly List<Uri> s_uris = new List<Uri>();

		// Each line the device shows or logs.
		public static event Action<string> Printed;


		// The shown pages, outermost first (a container, then the pages it shows).
		public static IReadOnlyList<Page> Pages { get; internal set; } = new Page[0];

		public static IReadOnlyList<Dialog> Dialogs
		{
			get { lock (s_lock) return s_dialogs.ToArray(); }
		}

		public static IReadOnlyList<Uri> OpenedUris
		{
			get { lock (s_lock) return s_uris.ToArray(); }
		}

		public static void Print(string line)
		{
			Printed?.Invoke(line);
		}

		internal static void Open(Dialog dialog)
		{
			lock (s_lock)
				s_dialogs.Add(dialog);
			Print(dialog.ToString());
		}

		internal static bool Close(Dialog dialog)
		{
			lock (s_lock)
				return s_dialogs.Remove(dialog);
		}

		internal static void OpenUri(Uri uri)
		{
			lock (s_lock)
				s_uris.Add(uri);
			Print("open uri: " + uri);
		}

		internal static void Clear()
		{
			lock (s_lock)
			{
				s_dialogs.Clear();
				s_uris.Clear();
			}
			Pages = new Page[0];
		}
	}

	// An open alert ("alert" with one button, "question" with two) or action sheet.
	public sealed class Dialog
	{
		readonly Action<string> _answer;

		internal Dialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer)
		{
			Kind = kind;
			Title = title;
			Message = message;
			Buttons = buttons.Where(b => b != null).ToArray();
			_answer = answer;
		}

		public string Kind { get; }
		public string Title { get; }
		public string Message { get; }
		public IReadOnlyList<string> Buttons { get; }

		// Taps a button; the dialog closes and the page gets the answer on the main loop.
		public void Answer(string button)
		{
			if (!Buttons.Contains(button))
				throw new ArgumentException("The dialog has no button \"" + button + "\": " + this);
			Close("answer: " + button, button);
		}

		// Taps outside it, or Back: an action sheet answers null, an alert its cancel button.
		public void Dismiss()
		{
			Close("dismissed", null);
		}

		void Close(string printed, string answer)
		{
			new Handler(Looper.MainLooper).Post(() =>
			{
				if (Screen.Close(this))
				{
					Screen.Print(printed);
					_answer(answer);
				}
			});
		}

		public override string ToString()
		{
			return Kind + ": \"" + Title + "\"" + (Message == null ? "" : " \"" + Message + "\"") + " [" + string.Join("] [", Buttons) + "]";
		}
	}

	public class Platform : INavigation
	{
		public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

		static readonly string[] ShownPageProperties = { "CurrentPage", "Detail", "Flyout", "Master", "Title" };

		// The screen of a phone in portrait, in device-independent units.
		static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

		readonly FormsApplication _application;
		readonly Handler _handler = new Handler(Looper.MainLooper);
		readonly List<Page> _modals = new List<Page>();
		Page _root;
		List<Page> _shown = new List<Page>();
		bool _refreshing;
		bool _dirty;
		string _screen;

		internal Platform(FormsApplication application)
		{
			_application = application;
			application.DescendantAdded += OnDescendantAdded;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
		}

		public static IVisualElementRenderer GetRenderer(VisualElement bindable)
		{
			return (IVisualElementRenderer)bindable.GetValue(RendererProperty);
		}

		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
		{
			bindable.SetValue(RendererProperty, value);
		}

		// A new process: nothing of an earlier run of the app is left in Xamarin.Forms.
		internal static void ResetProcess()
		{
			FormsApplication.ClearCurrent();
			Ticker.SetDefault(null);
			ClearField(typeof(DependencyService), null, "DependencyImplementations");
			ClearField(typeof(MessagingCenter), MessagingCenter.Instance, "_subscriptions");
			Screen.Clear();
		}

		static void ClearField(Type type, object instance, string name)
		{
			((IDictionary)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(instance)).Clear();
		}

		internal void Dispose()
		{
			_application.DescendantAdded -= OnDescendantAdded;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			foreach (var page in _shown)
				page.PropertyChanged -= OnPagePropertyChanged;
		}

		internal void SetPage(Page page)
		{
			_modals.Clear();
			_root = page;
			_application.NavigationProxy.Inner = this;
			Refresh();
		}

		public IReadOnlyList<Page> ModalStack
		{
			get { return _modals.ToList(); }
		}

		public IReadOnlyList<Page> NavigationStack
		{
			get { return new List<Page>(); }
		}

		public Task PushModalAsync(Page modal)
		{
			return PushModalAsync(modal, true);
		}

		public Task PushModalAsync(Page modal, bool animated)
		{
			// animated is ignored, so the modal is shown at once and the returned task is already
			// complete, where Xamarin.Forms first animates the page in when animated is true.
			// PopModalAsync below works the same way.
			_modals.Add(modal);
			Refresh();
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync()
		{
			return PopModalAsync(true);
		}

		public Task<Page> PopModalAsync(bool animated)
		{
			var modal = _modals.Last();
			_modals.RemoveAt(_modals.Count - 1);
			Refresh();
			return Task.FromResult(modal);
		}

		public void InsertPageBefore(Page page, Page before)
		{
			throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
		}

		public Task<Page> PopAsync()
		{
			return PopAsync(true);
		}

		public Task<Page> PopAsync(bool animated)
		{
			throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
		}

		public Task PopToRootAsync()
		{
			return PopToRootAsync(true);
		}

		public Task PopToRootAsync(bool animated)
		{
			throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
		}

		public Task PushAsync(Page page)
		{
			return PushAsync(page, true);
		}

		public Task PushAsync(Page page, bool animated)
		{
			throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
		}

		public void RemovePage(Page page)
		{
			throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
		}

		// Works out which pages are shown now (the top modal, else the main page, with the pages a
		// container shows), sends Disappearing to the pages no longer shown, prints the screen when
		// it changed, then creates the renderers of the new pages, lays the pages out on the screen
		// and sends them Appearing. A change made while this runs (from an Appearing handler) is
		// taken in another round.
		void Refresh()
		{
			if (Looper.MyLooper() != _handler.Looper)
			{
				_handler.Post(Refresh);
				return;
			}
			if (_refreshing)
			{
				_dirty = true;
				return;
			}
			_refreshing = true;
			try
			{
				do
				{
					_dirty = false;
					var top = _modals.LastOrDefault() ?? _root;
					var shown = new List<Page>();
					if (top != null)
						Collect(top, shown);
					var hidden = _shown.Where(p => !shown.Contains(p)).ToList();
					var added = shown.Where(p => !_shown.Contains(p)).ToList();
					foreach (var page in hidden)
						page.PropertyChanged -= OnPagePropertyChanged;
					foreach (var page in added)
						page.PropertyChanged += OnPagePropertyChanged;
					_shown = shown;
					Screen.Pages = shown.ToArray();
					foreach (var page in Enumerable.Reverse(hidden))
						page.SendDisappearing();
					var screen = top == null ? "(nothing)" : Describe(top);
					if (screen != _screen)
					{
						_screen = screen;
						Screen.Print("screen: " + screen);
					}
					foreach (var page in added)
						Show(page);
					// Every shown page is laid out to the fixed 360 by 640 screen, whatever the
					// device, where Xamarin.Forms takes the size from the device's screen.
					foreach (var page in shown.Where(p => p.Bounds != ScreenBounds))
						page.Layout(ScreenBounds);
					foreach (var page in added)
						page.SendAppearing();
				}
				while (_dirty);
			}
			finally
			{
				_refreshing = false;
			}
		}

		static void Collect(Page page, List<Page> shown)
		{
			shown.Add(page);
			if (page is FlyoutPage flyout)
			{
				if (flyout.Flyout != null)
					Collect(flyout.Flyout, shown);
				if (flyout.Detail != null)
					Collect(flyout.Detail, shown);
			}
			else if (page is IPageContainer<Page> container && container.CurrentPage != null)
				Collect(container.CurrentPage, shown);
		}

		static string Describe(Page page)
		{
			if (page is FlyoutPage flyout)
				return Name(page) + " { menu: " + (flyout.Flyout == null ? "-" : Describe(flyout.Flyout)) + (flyout.IsPresented ? " (open)" : "") + ", detail: " + (flyout.Detail == null ? "-" : Describe(flyout.Detail)) + " }";
			if (page is IPageContainer<Page> container && container.CurrentPage != null)
				return Describe(container.CurrentPage);
			return Name(page);
		}

		static string Name(Page page)
		{
			return page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");
		}

		void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (ShownPageProperties.Contains(e.PropertyName) || e.PropertyName == FlyoutPage.IsPresentedProperty.PropertyName)
				Refresh();
		}

		// An element of a shown page gets its renderer; the pages it holds are shown on their own.
		void Show(Element element)
		{
			if (element is VisualElement visual)
			{
				if (GetRenderer(visual) == null)
				{
					var type = Registrar.Registered.GetHandlerTypeForObject(visual);
					// An element whose type has no exported renderer gets none here, yet it is
					// still marked platform-enabled, where Xamarin.Forms gives such an element a
					// default renderer.
					if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
					{
						var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
						SetRenderer(visual, renderer);
						renderer.SetElement(visual);
					}
				}
				visual.IsPlatformEnabled = true;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				if (!(child is Page))
					Show(child);
		}

		void OnDescendantAdded(object sender, ElementEventArgs e)
		{
			if (e.Element is Page)
				return;
			if (Looper.MyLooper() != _handler.Looper)
			{
				_handler.Post(() => OnDescendantAdded(sender, e));
				return;
			}
			var parent = e.Element.Parent;
			while (parent != null && !(parent is Page))
				parent = parent.Parent;
			if (parent != null && _shown.Contains(parent))
				Show(e.Element);
		}

		void OnAlert(Page sender, AlertArguments args)
		{
			var kind = args.Accept != null && args.Cancel != null ? "question" : "alert";
			Screen.Open(new Dialog(kind, args.Title, args.Message, new[] { args.Accept, args.Cancel }, button => args.SetResult(button == args.Accept)));
		}

		void OnActionSheet(Page sender, ActionSheetArguments args)
		{
			var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel });
			Screen.Open(new Dialog("action sheet", args.Title, null, buttons, button => args.SetResult(button)));
		}
	}

	public class FormsAppCompatActivity : Activity
	{
		// Read and written by apps through reflection, as in the real activity.
		int _statusBarHeight = -1;
		FormsApplication _application;
		Platform _platform;
		bool _created;
		bool _restarted;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected internal override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_created = true;
			FormsApplication.ClearCurrent();
		}

		protected void LoadApplication(FormsApplication application)
		{
			if (!_created)
				throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
			if (_application != null)
				_application.PropertyChanged -= OnApplicationPropertyChanged;
			_platform?.Dispose();
			_application = application ?? throw new ArgumentNullException(nameof(application));
			FormsApplication.SetCurrentApplication(application);
			application.PropertyChanged += OnApplicationPropertyChanged;
			_platform = new Platform(application);
			_platform.SetPage(application.MainPage);
		}

		void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(FormsApplication.MainPage))
				_platform.SetPage(_application.MainPage);
		}

		// As on Android: the app starts when its activity first starts, sleeps when it stops and
		// resumes when it starts again.
		protected internal override void OnStart()
		{
			base.OnStart();
			if (_restarted)
				_application?.SendResume();
			else
				_application?.SendStart();
		}

		protected internal override void OnRestart()
		{
			base.OnRestart();
			_restarted = true;
		}

		protected internal override void OnStop()
		{
			base.OnStop();
			_application?.SendSleep();
		}

		protected internal override void OnDestroy()
		{
			_platform?.Dispose();
			base.OnDestroy();
		}
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer()
			: base(Forms.Context)
		{
		}

		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element
		{
			get { return Element; }
		}

		global::Android.Views.View IVisualElementRenderer.View
		{
			get { return this; }
		}

		void IVisualElementRenderer.SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TElement)element;
			if (Element != null)
				Element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
		}
	}

	public class FormsEditText : EditText
	{
		public FormsEditText(Context context)
			: base(context)
		{
		}
	}

	// The EditText keeps what the user types and hands each edit to the Entry; a change of the
	// Entry's text is shown in the EditText.
	public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			if (Control == null)
			{
				var editText = new FormsEditText(Context);
				editText.TextChanged += OnNativeTextChanged;
				SetNativeControl(editText);
			}
			UpdateText();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Only Text is carried between the Entry and the EditText here, where Xamarin.Forms's
			// EntryRenderer also carries the placeholder, colors, font, keyboard and the Entry's
			// other properties.
			if (e.PropertyName == Entry.TextProperty.PropertyName)
				UpdateText();
		}

		void UpdateText()
		{
			var text = Element.Text ?? "";
			if (Control.Text != text)
				Control.Text = text;
		}

		void OnNativeTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
		{
			if (Element != null && (Element.Text ?? "") != Control.Text)
				((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, Control.Text);
		}
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color color)
		{
			return new global::Android.Graphics.Color((int)(255 * color.R), (int)(255 * color.G), (int)(255 * color.B), (int)(255 * color.A));
		}
	}
}
