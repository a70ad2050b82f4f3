/*
 * Provides CRUD operations for meter reading plans through ABP's CrudAppService, which supplies
 * get, list, create, update and delete. Each operation is checked against the permission name in
 * the matching policy property. The only custom code is list filtering, where each supplied filter
 * narrows the plans by exact match.
 */
using Zalvotia.Ics.MeterReader.Records.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Entities;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderPlanAppService : CrudAppService<MeterReaderPlan, MeterReaderPlanDto, Guid, MeterReaderPlanGetListInput, MeterReaderPlanCreateDto, MeterReaderPlanUpdateDto>,
    IMeterReaderPlanAppService
{
    /// <summary>
    /// Get and list share the base permission, while create, update and delete each require their
    /// own child permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "MeterReader.MeterReaderPlan";
    protected override string GetListPolicyName { get; set; } = "MeterReader.MeterReaderPlan";
    protected override string CreatePolicyName { get; set; } = "MeterReader.MeterReaderPlan.Create";
    protected override string UpdatePolicyName { get; set; } = "MeterReader.MeterReaderPlan.Update";
    protected override string DeletePolicyName { get; set; } = "MeterReader.MeterReaderPlan.Delete";

    private readonly IMeterReaderPlanRepository _repository;

    public MeterReaderPlanAppService(IMeterReaderPlanRepository repository)
        : base(repository)
    {
        _repository = repository;
    }

    protected override async Task<IQueryable<MeterReaderPlan>> CreateFilteredQueryAsync(MeterReaderPlanGetListInput input)
    {
        // WhereIf adds a condition only when its flag is true, so a null filter adds nothing. For
        // example, a ClientId with a null PlanTime and a null Value filters on client alone.
        return (await Repository.WithDetailsAsync()).WhereIf(input.ClientId.HasValue, x => x.ClientId == input.ClientId)
            .WhereIf(input.PlanTime.HasValue, x => x.PlanTime == input.PlanTime)
            .WhereIf(input.Value.HasValue, x => x.Value == input.Value);
    }
}
