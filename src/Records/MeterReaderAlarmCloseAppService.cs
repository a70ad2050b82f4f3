/*
 * Serves the close state of meter reader records to the alarm-close feature under the module name
 * "MeterReader". CloseAsync copies the close fields from the input onto a record, and GetAsync
 * reads a record. Both load the record with details through a lazily resolved repository and
 * return the same CloseInfoDto projection.
 */
using System;
using System.Threading.Tasks;
using Zalvotia.Ics.AlarmClose.Infos;
using Zalvotia.Ics.AlarmClose.Infos.Dtos;
using Volo.Abp.DependencyInjection;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderAlarmCloseAppService : MeterReaderAppService, IAlarmCloseAppService, ITransientDependency
{
    /// <summary>
    /// The repository is resolved on first use rather than through a constructor.
    /// </summary>
    private IMeterReaderRecordRepository Repository => LazyServiceProvider.LazyGetRequiredService<IMeterReaderRecordRepository>();
    public string Module { get; } = "MeterReader";

    public virtual async Task<CloseInfoDto> CloseAsync(Guid id, CloseInfoInputDto input)
    {
        // ABP's GetAsync throws when no record has this id, so a missing id never reaches the
        // assignments.
        var entity = await Repository.GetAsync(id, true);

        // Each close field is overwritten from the input, so a field left empty in the input
        // replaces the stored value.
        entity.IsClosed = input.IsClosed;
        entity.CloseTime = input.CloseTime;
        entity.CloserId = input.CloserId;
        entity.CloserName = input.CloserName;
        entity.ProblemReason = input.ProblemReason;
        entity.TreatmentMethod = input.TreatmentMethod;
        entity.ProcessingResults = input.ProcessingResults;

        // With autoSave false, the change is written when the unit of work completes.
        await Repository.UpdateAsync(entity, false);

        return MapToDto(entity);
    }

    public virtual async Task<CloseInfoDto> GetAsync(Guid id)
    {
        var result = await Repository.GetAsync(id, true);
        return MapToDto(result);
    }

    protected virtual CloseInfoDto MapToDto(MeterReaderRecord entity)
    {
        return new CloseInfoDto()
        {
            Id = entity.Id,
            IsClosed = entity.IsClosed,
            CloseTime = entity.CloseTime,
            CloserId = entity.CloserId,
            CloserName = entity.CloserName,
            ProblemReason = entity.ProblemReason,
            TreatmentMethod = entity.TreatmentMethod,
            ProcessingResults = entity.ProcessingResults,
        };
    }
}
