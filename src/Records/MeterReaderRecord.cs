/*
 * Defines a stored meter reading, with its alarm-close fields, plus its repository interface and
 * in-memory repository. Records are IMultiTenant, so reads see only the current tenant's records
 * while the filter is on.
 */
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderRecord : Entity<Guid>, IMultiTenant
{
    public Guid ClientId { get; set; }
    public string DeviceNo { get; set; } = "";
    public string Words { get; set; } = "";
    public double Value { get; set; }
    public DateTime RecordTime { get; set; }
    public string ImagePath { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public int BatteryLevel { get; set; }
    public bool IsAlarm { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string? CloserName { get; set; }
    public string? ProblemReason { get; set; }
    public string? TreatmentMethod { get; set; }
    public string? ProcessingResults { get; set; }
    /// <summary>
    /// The setter is protected, so mapping skips TenantId; it is set only when the record is
    /// created, by reflection, to the current tenant's id, or to null when no tenant is set.
    /// </summary>
    public Guid? TenantId { get; protected set; }
}

public interface IMeterReaderRecordRepository : IRepository<MeterReaderRecord, Guid>;

public class MeterReaderRecordRepository(ICurrentTenant currentTenant, IDataFilter dataFilter)
    : InMemoryRepository<MeterReaderRecord>(currentTenant, dataFilter), IMeterReaderRecordRepository;
