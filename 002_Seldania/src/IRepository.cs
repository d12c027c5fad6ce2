using System.Threading.Tasks;

namespace Seldania
{
    public interface IRepository
    {
        Task Init();
        
        IPhotoRepository Photos { get; }
        IChatRepository Chats { get; }
        IUserRepository Users { get; }
    }
}
