// Stand-in for ABP's Volo.Abp.AutoMapper and Volo.Abp.ObjectMapping packages (not served here):
// IObjectMapper over AutoMapper, built from the profiles of the assemblies given to AddMaps.
using System.Reflection;
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public HashSet<Assembly> Assemblies { get; } = [];
        public bool Validate { get; set; }

        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add(typeof(TModule).Assembly);
            Validate |= validate;
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
        // Builds the mapper at start, so that a map that fails validation stops the start.
        public override void OnApplicationInitialization(ApplicationInitializationContext context) =>
            context.ServiceProvider.GetRequiredService<IObjectMapper>();
    }

    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options)
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                cfg.AddMaps(options.Value.Assemblies);
                // Id and TenantId have non-public setters: they are not mapped, as in ABP.
                cfg.Internal().ForAllMaps((map, expression) =>
                {
                    foreach (var property in map.DestinationType.GetProperties().Where(_ => _.GetSetMethod() == null))
                        expression.ForMember(property.Name, _ => _.Ignore());
                });
            });
            if (options.Value.Validate)
                configuration.AssertConfigurationIsValid();
            _mapper = configuration.CreateMapper();
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();
    }
}
