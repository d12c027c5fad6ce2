/*
 * Declares the repository the app loads with Init, then reaches photos, chats and users through.
 */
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

namespace Seldania
{
    public interface IUserRepository : IEntityRepository<User, string>
    {
    }
}
