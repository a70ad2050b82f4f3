/*
 * Defines the API shapes of a meter reader client. The create input holds the editable fields, and
 * the update input and the output reuse them by inheritance. The output adds the id, PlanValue and
 * MonthSum, none of which the entity stores. The list input adds optional filters to paging and
 * sorting.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.MeterReader.Clients.Dtos;

public class MeterReaderClientDto : CreateMeterReaderClientDto
{
    public Guid Id { get; set; }
    public double PlanValue { get; set; }
    public double MonthSum { get; set; }
}

public class MeterReaderClientGetListInput : PagedAndSortedResultRequestDto
{
    public string? Name { get; set; }
    public string? Code { get; set; }
    public int? CaptureIntervalDays { get; set; }
    public int? CaptureTimeHour { get; set; }
    public int? CaptureTimeMinute { get; set; }
    public int? CaptureTimeSecond { get; set; }
}

public class CreateMeterReaderClientDto
{
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public int CaptureIntervalDays { get; set; }
    public int CaptureTimeHour { get; set; }
    public int CaptureTimeMinute { get; set; }
    public int CaptureTimeSecond { get; set; }
    public double CurrentValue { get; set; }
}

public class UpdateMeterReaderClientDto : CreateMeterReaderClientDto;
