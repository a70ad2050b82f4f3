/*
 * Defines a reading plan, which gives a client (by ClientId) a planned value at a planned time,
 * with its repository interface and in-memory repository. Plans are not IMultiTenant, so no tenant
 * filter applies to them.
 */
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderPlan : Entity<Guid>
{
    public Guid ClientId { get; set; }
    public DateTime PlanTime { get; set; }
    public double Value { get; set; }
}

public interface IMeterReaderPlanRepository : IRepository<MeterReaderPlan, Guid>;

public class MeterReaderPlanRepository(ICurrentTenant currentTenant, IDataFilter dataFilter)
    : InMemoryRepository<MeterReaderPlan>(currentTenant, dataFilter), IMeterReaderPlanRepository;
