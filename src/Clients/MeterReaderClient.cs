/*
 * Defines the stored meter reader client, its repository interface and an in-memory repository for
 * it. The entity is IMultiTenant, so the repository returns only the current tenant's clients
 * while that filter is on.
 */
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.MeterReader.Clients;

public class MeterReaderClient : Entity<Guid>, IMultiTenant
{
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public int CaptureIntervalDays { get; set; }
    public int CaptureTimeHour { get; set; }
    public int CaptureTimeMinute { get; set; }
    public int CaptureTimeSecond { get; set; }
    public double CurrentValue { get; set; }
    /// <summary>
    /// The setter is protected, so mapping skips TenantId, and CrudAppService.CreateAsync sets it
    /// by reflection to the current tenant's id.
    /// </summary>
    public Guid? TenantId { get; protected set; }
}

public interface IMeterReaderClientRepository : IRepository<MeterReaderClient, Guid>;

public class MeterReaderClientRepository(ICurrentTenant currentTenant, IDataFilter dataFilter)
    : InMemoryRepository<MeterReaderClient>(currentTenant, dataFilter), IMeterReaderClientRepository;
