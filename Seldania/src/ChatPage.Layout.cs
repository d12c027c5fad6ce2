/*
 * Handles the layout side of the chat page. It loads the page's XAML, looks up each named element
 * into a field, and then gives the emoji list its item template. All these fields are null until
 * InitializeComponent has run.
 */
using Xamarin.Forms;

namespace Seldania
{
	public partial class ChatPage : KeyboardResizingAwareContentPage
	{
		/// <summary>
		/// Each field is filled by a FindByName lookup on the same string, so each field name must
		/// match an element name in the markup.
		/// </summary>
		ContentView spacer, adContainer, emojiPicker, emojiToggler;
		Grid navigationBar;
		Label btnLike;
		StackLayout _countdown;
		XScrollView emojiList;
		Entry txtEntryIOS;
		ChatEntry txtEntryAndroid;
		XamSvg.XamForms.SvgImage sendIcon;
		ChatStateWait panelWait;
		ChatStateMissingPhoto panelMissingPhoto;
		ChatStateExpired panelExpired;
		ChatView panelChat;

		/// <summary>
		/// The template is set after loading because emojiList is only assigned once the XAML has
		/// been loaded and its elements looked up.
		/// </summary>
		private void InitializeComponent()
		{
			__InitComponentRuntime();
			emojiList.ItemTemplate = CreateEmojiTemplate();
		}

		private void __InitComponentRuntime() {
			// Builds the element tree from the XAML tied to ChatPage; the FindByName lookups below
			// depend on it having run first.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(global::Seldania.ChatPage));
			spacer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "spacer");
			navigationBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "navigationBar");
			btnLike = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "btnLike");
			_countdown = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "_countdown");
			adContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "adContainer");
			emojiPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "emojiPicker");
			emojiList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.XScrollView> (this, "emojiList");
			emojiToggler = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "emojiToggler");
			txtEntryIOS = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "txtEntryIOS");
			txtEntryAndroid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.ChatEntry> (this, "txtEntryAndroid");
			sendIcon = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::XamSvg.XamForms.SvgImage> (this, "sendIcon");
			panelWait = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.ChatStateWait> (this, "panelWait");
			panelMissingPhoto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.ChatStateMissingPhoto> (this, "panelMissingPhoto");
			panelExpired = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.ChatStateExpired> (this, "panelExpired");
			panelChat = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Seldania.ChatView> (this, "panelChat");
		}

		/// <summary>
		/// Each emoji cell is a ContentView with 7-unit padding whose tap goes to
		/// HandleEmojiTapped. It holds a 20-point label centered both ways.
		/// </summary>
		private DataTemplate CreateEmojiTemplate()
		{
			return new DataTemplate(() =>
			{
				var content = new ContentView { Padding = new Thickness(7) };

				var tap = new TapGestureRecognizer();
				// Every cell the template creates subscribes the same page handler.
				tap.Tapped += HandleEmojiTapped;
				content.GestureRecognizers.Add(tap);

				var label = new Label
				{
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				// Binding to "." shows the list item itself as the label's text.
				label.SetBinding(Label.TextProperty, new Binding("."));

				content.Content = label;
				return new ViewCell { View = content };
			});
		}
	}
}
