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
