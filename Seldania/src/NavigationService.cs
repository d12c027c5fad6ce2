/*
 * Declares the async screen-opening contract and a push-action enum, then NavigationService, which
 * implements both Xamarin.Forms.INavigation and that contract. Every screen method except chat
 * builds a page and sends it through PushAsync into the push delegate given at construction. Pops,
 * modal calls, page insertion and removal, and the stack lists are forwarded unchanged to the
 * wrapped navigation. The chat screen bypasses both and goes through the static RootPage.Current,
 * so the wrapper and the root page must both be set up before navigation starts.
 */
using System.Threading.Tasks;

namespace Seldania
{
    public interface INavigationService
    {
        Task NavigateToChatList();
        Task NavigateToSettings();
        Task NavigateToSearchStatus();
        Task NavigateToChat(string chatId = null);
        Task NavigateToDailyQuote(int? quoteId = null);
        Task NavigateToArticles(int? articleId = null);
        Task NavigateToMyProfile();
        Task NavigateToSubscribe(Chat chat = null, User user = null);
    }
    
    public enum PushAction
    {
        OpenChat,
        OpenChatAndInsertMessage,
        OpenQuote,
        OpenArticle,
        GoToSubscribe
    }
}

namespace Seldania
{
    /// <summary>
    /// The INavigation that RootPage hands to the side menu: pushes go through the push action
    /// (the detail stack, closing the menu); everything else goes to the wrapped navigation. As
    /// the INavigationService it opens each screen on that detail stack.
    /// </summary>
    public class NavigationService : Xamarin.Forms.INavigation, INavigationService
    {
        /// <summary>
        /// Wrapped navigation that handles pops, modals, page insert and remove, and the stack
        /// lists.
        /// </summary>
        readonly Xamarin.Forms.INavigation _inner;
        /// <summary>
        /// Push action from the constructor; it receives every non-modal push, including each page
        /// opened by a NavigateTo method.
        /// </summary>
        readonly System.Action<Xamarin.Forms.Page, bool> _push;

        public NavigationService(Xamarin.Forms.INavigation inner, System.Action<Xamarin.Forms.Page, bool> push)
        {
            _inner = inner;
            _push = push;
        }

        /// <summary>
        /// Defaults to animated, so every NavigateTo push except chat is animated.
        /// </summary>
        public Task PushAsync(Xamarin.Forms.Page page) { return PushAsync(page, true); }
        /// <summary>
        /// Returns an already-completed task as soon as the action returns, so awaiting callers do
        /// not wait on anything the action starts asynchronously.
        /// </summary>
        public Task PushAsync(Xamarin.Forms.Page page, bool animated) { _push(page, animated); return Task.CompletedTask; }

        public System.Collections.Generic.IReadOnlyList<Xamarin.Forms.Page> NavigationStack => _inner.NavigationStack;
        public System.Collections.Generic.IReadOnlyList<Xamarin.Forms.Page> ModalStack => _inner.ModalStack;
        public void InsertPageBefore(Xamarin.Forms.Page page, Xamarin.Forms.Page before) { _inner.InsertPageBefore(page, before); }
        public Task<Xamarin.Forms.Page> PopAsync() { return _inner.PopAsync(); }
        public Task<Xamarin.Forms.Page> PopAsync(bool animated) { return _inner.PopAsync(animated); }
        public Task<Xamarin.Forms.Page> PopModalAsync() { return _inner.PopModalAsync(); }
        public Task<Xamarin.Forms.Page> PopModalAsync(bool animated) { return _inner.PopModalAsync(animated); }
        public Task PopToRootAsync() { return _inner.PopToRootAsync(); }
        public Task PopToRootAsync(bool animated) { return _inner.PopToRootAsync(animated); }
        public Task PushModalAsync(Xamarin.Forms.Page page) { return _inner.PushModalAsync(page); }
        public Task PushModalAsync(Xamarin.Forms.Page page, bool animated) { return _inner.PushModalAsync(page, animated); }
        public void RemovePage(Xamarin.Forms.Page page) { _inner.RemovePage(page); }

        /// <summary>
        /// Shows the chat through the static RootPage.Current instead of pushing a page, so that
        /// page must exist before this is called.
        /// </summary>
        public Task NavigateToChat(string chatId = null) { RootPage.Current.ShowChat(); return Task.CompletedTask; }
        /// <summary>
        /// A new page is built on each call, so repeated navigation pushes a fresh instance every
        /// time; null IDs are handed straight to the page constructors.
        /// </summary>
        public Task NavigateToDailyQuote(int? quoteId = null) { return PushAsync(new DailyQuotePage(quoteId)); }
        public Task NavigateToArticles(int? articleId = null) { return PushAsync(new ArticlesPage(articleId)); }
        public Task NavigateToSubscribe(Chat chat = null, User user = null) { return PushAsync(new SubscribePage(chat, user)); }
        public Task NavigateToMyProfile() { return PushAsync(new MyProfile()); }
        public Task NavigateToSettings() { return PushAsync(new Settings()); }
        public Task NavigateToSearchStatus() { return PushAsync(new SearchStatusPage()); }
        public Task NavigateToChatList() { return PushAsync(new ChatListPage()); }
    }
}
