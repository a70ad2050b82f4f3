// Stand-in for ABP's Volo.Abp.MultiTenancy, Volo.Abp.Data and Volo.Abp.Guids packages (not served here):
// the current tenant and the data filter live in the async flow of each call.
using System.Collections.Immutable;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _id = new();
        public Guid? Id => _id.Value;

        /// <summary>
        /// Only the id changes here; ABP's Change also takes a tenant name.
        /// </summary>
        public IDisposable Change(Guid? id)
        {
            var parent = _id.Value;
            _id.Value = id;
            return new DisposeAction(() => _id.Value = parent);
        }
    }
}

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;
        bool IsEnabled<TFilter>() where TFilter : class;
    }

    public class DataFilter : IDataFilter, ISingletonDependency
    {
        private readonly AsyncLocal<ImmutableHashSet<Type>> _disabled = new();

        public IDisposable Disable<TFilter>() where TFilter : class
        {
            var parent = _disabled.Value;
            _disabled.Value = (parent ?? []).Add(typeof(TFilter));
            return new DisposeAction(() => _disabled.Value = parent!);
        }

        public bool IsEnabled<TFilter>() where TFilter : class => _disabled.Value?.Contains(typeof(TFilter)) != true;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator, ITransientDependency
    {
        /// <summary>
        /// Gives random GUIDs; ABP's default generator makes sequential ones.
        /// </summary>
        public Guid Create() => Guid.NewGuid();
    }
}
