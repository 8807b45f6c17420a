// Stand-in for Volo.Abp.Ddd.Domain's repositories and Volo.Abp.EntityFrameworkCore's EF Core
// repository (not served), over the scoped DbContext service.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Domain.Repositories;

public interface IRepository<TEntity, TKey> where TEntity : class
{
    Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);

    Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

    Task<List<TEntity>> GetListAsync();
}

public class EfCoreRepository<TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency where TEntity : class
{
    protected DbContext DbContext { get; }

    public EfCoreRepository(DbContext dbContext)
    {
        DbContext = dbContext;
    }

    public Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return DbContext.Set<TEntity>().FirstOrDefaultAsync(predicate);
    }

    public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
    {
        await DbContext.Set<TEntity>().AddAsync(entity);
        if (autoSave)
        {
            await DbContext.SaveChangesAsync();
        }
        return entity;
    }

    public Task<List<TEntity>> GetListAsync()
    {
        return DbContext.Set<TEntity>().ToListAsync();
    }
}
