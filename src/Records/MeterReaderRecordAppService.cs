/*
 * Serves read-only access to meter reader records, as single lookups and filtered lists. List
 * queries start from the base query and add only the filters the input supplies. Each returned
 * list record then gets its client's name.
 */
using Zalvotia.Ics.MeterReader.Clients;
using Zalvotia.Ics.MeterReader.Records.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderRecordAppService : ReadOnlyAppService<
MeterReaderRecord,
MeterReaderRecordDto,
Guid,
MeterReaderRecordGetListInput>,
IMeterReaderRecordAppService
{
    private readonly IMeterReaderRecordRepository _repository;
    private readonly IMeterReaderClientRepository _clientRepository;

    /// <summary>
    /// Single reads and list reads both check this one policy name.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "MeterReader.MeterReaderRecord";

    protected override string GetListPolicyName { get; set; } = "MeterReader.MeterReaderRecord";
    public MeterReaderRecordAppService(IMeterReaderRecordRepository repository, IMeterReaderClientRepository clientRepository) : base(repository)
    {
        _repository = repository;
        _clientRepository = clientRepository;
    }

    protected override async Task<IQueryable<MeterReaderRecord>> CreateFilteredQueryAsync(MeterReaderRecordGetListInput input)
    {
        // Each WhereIf applies only when its condition holds, so an empty input matches every
        // record. The time range is half-open: StartTime 08:00 and EndTime 09:00 keep 08:00 but
        // drop 09:00.
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(input.OnlyAlarm, x => x.IsAlarm)
            .WhereIf(input.ClientId.HasValue, x => x.ClientId == input.ClientId)
            .WhereIf(!input.DeviceNo.IsNullOrWhiteSpace(), x => x.DeviceNo.Contains(input.DeviceNo!))
            .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime!)
            .WhereIf(input.EndTime.HasValue, x => x.RecordTime < input.EndTime!);
    }

    protected override async Task<List<MeterReaderRecordDto>> MapToGetListOutputDtosAsync(List<MeterReaderRecord> entities)
    {
        // Clients are loaded once per call and matched in memory, not queried per record.
        var clients = await _clientRepository.GetListAsync();
        var dtos = await base.MapToGetListOutputDtosAsync(entities);
        foreach (var dto in dtos)
        {
            var client = clients.FirstOrDefault(x => x.Id == dto.ClientId);
            // A record matching no client gets an empty name, never null.
            dto.ClientName = client?.Name ?? string.Empty;
        }
        return dtos;
    }
}
