/*
 * Derives a ListView that recycles row elements and chooses message templates through
 * ChatMessageTemplateSelector.
 */
using Xamarin.Forms;
namespace Seldania
{
    public class ChatListView : ListView
    {
        public ChatListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            ItemTemplate = new ChatMessageTemplateSelector();
        }
    }
}
