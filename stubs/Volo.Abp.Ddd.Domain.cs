// Stand-in for ABP's Volo.Abp.Ddd.Domain package (not served here): entities and repositories,
// with an in-memory repository base that stands in for the database: data lives while the host runs.
using System.Linq.Expressions;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;
    }

    public class EntityNotFoundException(Type entityType, object? id)
        : AbpException($"There is no entity {entityType.Name} with id {id}");
}

namespace Volo.Abp.Linq
{
    public class AsyncQueryableExecuter
    {
        public Task<double> SumAsync(IQueryable<double> queryable) => Task.FromResult(queryable.Sum());
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        AsyncQueryableExecuter AsyncExecuter => new();
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true);
        Task<List<TEntity>> GetListAsync();
        Task<IQueryable<TEntity>> GetQueryableAsync();
        /// <summary>
        /// This returns the plain query; ABP's EF Core repositories also load the entity's
        /// configured details here.
        /// </summary>
        Task<IQueryable<TEntity>> WithDetailsAsync() => GetQueryableAsync();
        Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task DeleteAsync(TKey id);
    }

    /// <summary>Keeps the entities in memory, filtered by the current tenant while that filter is on.</summary>
    public abstract class InMemoryRepository<TEntity>(ICurrentTenant currentTenant, IDataFilter dataFilter)
        : IRepository<TEntity, Guid>, ISingletonDependency where TEntity : Entity<Guid>
    {
        /// <summary>
        /// This list is the only store, and it lasts as long as the singleton repository; each new
        /// host starts empty, where ABP repositories would read a database.
        /// </summary>
        private readonly List<TEntity> _entities = [];

        public Task<IQueryable<TEntity>> GetQueryableAsync()
        {
            lock (_entities)
            {
                var query = _entities.ToList().AsQueryable();
                if (typeof(IMultiTenant).IsAssignableFrom(typeof(TEntity)) && dataFilter.IsEnabled<IMultiTenant>())
                    query = query.Where(_ => ((IMultiTenant)_).TenantId == currentTenant.Id);
                return Task.FromResult(query);
            }
        }

        public async Task<TEntity> GetAsync(Guid id, bool includeDetails = true) =>
            await FirstOrDefaultAsync(_ => _.Id == id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<List<TEntity>> GetListAsync() => (await GetQueryableAsync()).ToList();

        public async Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate) =>
            (await GetQueryableAsync()).FirstOrDefault(predicate);

        public Task<TEntity> InsertAsync(TEntity entity)
        {
            lock (_entities)
                _entities.Add(entity);
            return Task.FromResult(entity);
        }

        public Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            lock (_entities)
                _entities[_entities.FindIndex(_ => _.Id == entity.Id)] = entity;
            return Task.FromResult(entity);
        }

        public Task DeleteAsync(Guid id)
        {
            lock (_entities)
                _entities.RemoveAll(_ => _.Id == id);
            return Task.CompletedTask;
        }
    }
}
