// Stand-in for ABP's Volo.Abp.Ddd.Application and .Application.Contracts packages (not served here):
// the DTOs and app service bases the module calls. There is no sign-in: every caller is allowed,
// and the policy names are kept but not checked.
using System.Linq.Dynamic.Core;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Caching;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddMemoryCache();
            context.Services.AddSingleton(typeof(IDistributedCache<,>), typeof(MemoryDistributedCache<,>));
        }
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class ListResultDto<T>(IReadOnlyList<T> items)
    {
        public IReadOnlyList<T> Items { get; } = items;
    }

    public class PagedResultDto<T>(long totalCount, IReadOnlyList<T> items) : ListResultDto<T>(items)
    {
        public long TotalCount { get; } = totalCount;
    }

    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }
        /// <summary>
        /// There is no range check here; ABP rejects a MaxResultCount below 1 or above its maximum
        /// of 1000.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;
        public string? Sorting { get; set; }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService;

    public interface IReadOnlyAppService<TDto, in TKey, in TGetListInput> : IApplicationService
    {
        Task<TDto> GetAsync(TKey id);
        Task<PagedResultDto<TDto>> GetListAsync(TGetListInput input);
    }

    public interface ICrudAppService<TDto, in TKey, in TGetListInput, in TCreateInput, in TUpdateInput> : IReadOnlyAppService<TDto, TKey, TGetListInput>
    {
        Task<TDto> CreateAsync(TCreateInput input);
        Task<TDto> UpdateAsync(TKey id, TUpdateInput input);
        Task DeleteAsync(TKey id);
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;
        protected Type? LocalizationResource { get; set; }
        /// <summary>
        /// This stub ignores ObjectMapperContext, so ObjectMapper always resolves the plain
        /// IObjectMapper. ABP's ObjectMapper resolves IObjectMapper&lt;TContext&gt; when a context
        /// is set. Likewise, LocalizationResource feeds no localizer here.
        /// </summary>
        protected Type? ObjectMapperContext { get; set; }
        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected IDataFilter DataFilter => LazyServiceProvider.LazyGetRequiredService<IDataFilter>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected ILogger Logger => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>().CreateLogger(GetType());
    }

    public abstract class ReadOnlyAppService<TEntity, TDto, TKey, TGetListInput>(IRepository<TEntity, TKey> repository)
        : ApplicationService, IReadOnlyAppService<TDto, TKey, TGetListInput>
        where TEntity : Entity<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; } = repository;
        /// <summary>
        /// These policy names are stored but never checked here, so every caller passes. ABP's
        /// read-only and CRUD services check a non-empty policy before each call.
        /// </summary>
        protected virtual string GetPolicyName { get; set; } = "";
        protected virtual string GetListPolicyName { get; set; } = "";

        public virtual async Task<TDto> GetAsync(TKey id) => await MapToGetOutputDtoAsync(await Repository.GetAsync(id));

        public virtual async Task<PagedResultDto<TDto>> GetListAsync(TGetListInput input)
        {
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = query.Count();
            if (input is PagedAndSortedResultRequestDto paged)
            {
                if (!paged.Sorting.IsNullOrWhiteSpace())
                    query = query.OrderBy(paged.Sorting);
                query = query.PageBy(paged.SkipCount, paged.MaxResultCount);
            }
            return new PagedResultDto<TDto>(totalCount, await MapToGetListOutputDtosAsync(query.ToList()));
        }

        protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => Repository.GetQueryableAsync();

        protected virtual Task<TDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TDto>(entity));

        protected virtual async Task<List<TDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
        {
            var dtos = new List<TDto>();
            foreach (var entity in entities)
                dtos.Add(await MapToGetOutputDtoAsync(entity));
            return dtos;
        }
    }

    public abstract class CrudAppService<TEntity, TDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(IRepository<TEntity, TKey> repository)
        : ReadOnlyAppService<TEntity, TDto, TKey, TGetListInput>(repository), ICrudAppService<TDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : Entity<TKey>
    {
        protected virtual string CreatePolicyName { get; set; } = "";
        protected virtual string UpdatePolicyName { get; set; } = "";
        protected virtual string DeletePolicyName { get; set; } = "";

        public virtual async Task<TDto> CreateAsync(TCreateInput input)
        {
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(input);
            typeof(TEntity).GetProperty(nameof(entity.Id))!.SetValue(entity, GuidGenerator.Create());
            if (entity is IMultiTenant)
                typeof(TEntity).GetProperty(nameof(IMultiTenant.TenantId))!.SetValue(entity, CurrentTenant.Id);
            return await MapToGetOutputDtoAsync(await Repository.InsertAsync(entity));
        }

        public virtual async Task<TDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            var entity = ObjectMapper.Map(input, await Repository.GetAsync(id));
            return await MapToGetOutputDtoAsync(await Repository.UpdateAsync(entity, true));
        }

        public virtual Task DeleteAsync(TKey id) => Repository.DeleteAsync(id);
    }
}
