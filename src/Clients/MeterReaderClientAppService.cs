/*
 * Serves create, read, update and delete for meter reader clients on ABP's CRUD base, with
 * permission names set per operation. List queries narrow the base query by optional filters from
 * the input. A single client's DTO is extended with the current month's plan value and the sum of
 * that month's record values, both read from repositories. GetAllListAsync returns every client
 * with no paging or filtering.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Zalvotia.Ics.MeterReader.Clients.Dtos;
using Zalvotia.Ics.MeterReader.Records;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.MeterReader.Clients;

public class MeterReaderClientAppService : CrudAppService<MeterReaderClient, MeterReaderClientDto, Guid, MeterReaderClientGetListInput, CreateMeterReaderClientDto, UpdateMeterReaderClientDto>, IMeterReaderClientAppService
{
    /// <summary>
    /// Reading one client and reading lists share one permission, while create, update and delete
    /// each need their own child permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "MeterReader.MeterReaderClient";
    protected override string GetListPolicyName { get; set; } = "MeterReader.MeterReaderClient";
    protected override string CreatePolicyName { get; set; } = "MeterReader.MeterReaderClient.Create";
    protected override string UpdatePolicyName { get; set; } = "MeterReader.MeterReaderClient.Update";
    protected override string DeletePolicyName { get; set; } = "MeterReader.MeterReaderClient.Delete";
    
    /// <summary>
    /// Both repositories are resolved from the lazy provider when the property is read, so the
    /// constructor needs only the client repository.
    /// </summary>
    private IMeterReaderPlanRepository PlanRepository => LazyServiceProvider.GetRequiredService<IMeterReaderPlanRepository>();
    private IMeterReaderRecordRepository RecordRepository => LazyServiceProvider.GetRequiredService<IMeterReaderRecordRepository>();
    
    public MeterReaderClientAppService(IMeterReaderClientRepository repository)
        : base(repository)
    {

    }

    /// <summary>
    /// Each filter applies only when its input value is set; name and code match substrings, and
    /// the capture settings must match exactly.
    /// </summary>
    protected override async Task<IQueryable<MeterReaderClient>> CreateFilteredQueryAsync(MeterReaderClientGetListInput input)
    {
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(!input.Name.IsNullOrWhiteSpace(), x => x.Name.Contains(input.Name!))
            .WhereIf(!input.Code.IsNullOrWhiteSpace(), x => x.Code.Contains(input.Code!))
            .WhereIf(input.CaptureIntervalDays.HasValue, x => x.CaptureIntervalDays == input.CaptureIntervalDays)
            .WhereIf(input.CaptureTimeHour.HasValue, x => x.CaptureTimeHour == input.CaptureTimeHour)
            .WhereIf(input.CaptureTimeMinute.HasValue, x => x.CaptureTimeMinute == input.CaptureTimeMinute)
            .WhereIf(input.CaptureTimeSecond.HasValue, x => x.CaptureTimeSecond == input.CaptureTimeSecond);
    }
    
    protected override async Task<MeterReaderClientDto> MapToGetOutputDtoAsync(MeterReaderClient entity)
    {
        var dto = ObjectMapper.Map<MeterReaderClient, MeterReaderClientDto>(entity);
        var clientId = entity.Id;
        // The window runs from midnight on the first of the current local month up to, but not
        // including, the first of the next month; on the 17th the window therefore covers days 1
        // through the month's end.
        var startTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var endTime = startTime.AddMonths(1);
        // Only the first matching plan is used; with no plan, PlanValue keeps whatever the mapper
        // assigned.
        var plan = await PlanRepository.FirstOrDefaultAsync(_ => _.ClientId == clientId && _.PlanTime >= startTime && _.PlanTime < endTime);
        if (plan != null)
            dto.PlanValue = plan.Value;
        // The sum runs as one query over the same month window, so records stamped exactly at
        // endTime fall into the next month.
        dto.MonthSum =  await RecordRepository.AsyncExecuter.SumAsync((await RecordRepository.GetQueryableAsync())
                .Where(_ => _.ClientId == clientId && _.RecordTime >= startTime && _.RecordTime < endTime)
            .Select(_ => _.Value));
        return dto;
    }

    /// <summary>
    /// Loads every client in one call, then maps them with the list mapping.
    /// </summary>
    public virtual async Task<ListResultDto<MeterReaderClientDto>> GetAllListAsync()
    {
        var list = await Repository.GetListAsync();
        return new ListResultDto<MeterReaderClientDto>(
            await MapToGetListOutputDtosAsync(list)
        );
    }
}
