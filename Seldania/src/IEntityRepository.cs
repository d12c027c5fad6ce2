/*
 * Generic repository contract to fetch, check, insert-or-replace and delete entities by key.
 */
namespace Seldania
{
    public interface IEntityRepository<TEntity, TKey>
    {
        TEntity Get(TKey id);
        bool Contains(TKey id);
        void InsertOrReplace(TEntity item);
        void Delete(TKey id);
    }
}
