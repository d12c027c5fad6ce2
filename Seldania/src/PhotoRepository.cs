/*
 * Contract storing and fetching a user's photo as a string, keyed by user ID and size.
 */
namespace Seldania
{
    public interface IPhotoRepository
    {
        string Get(string userId, UserPhotoSize size);
        void InsertOrReplace(string userId, UserPhotoSize size, string photo);
    }

    public enum UserPhotoSize
    {
        Normal,
        Small
    }
}
