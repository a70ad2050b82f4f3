/*
 * Defines the API shapes of meter readings and of reading plans. For each, the create input holds
 * the fields, the update input reuses them unchanged, and the output adds the id; the record
 * output also adds the client's name. The list inputs add optional filters to paging and sorting.
 * A record carries both the reading and its alarm-close details.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.MeterReader.Records.Dtos;

public class MeterReaderRecordDto : CreateMeterReaderRecordDto
{
    public Guid Id { get; set; }
    public string ClientName { get; set; } = "";
}

public class MeterReaderRecordGetListInput : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// This is a plain bool, so leaving it out of the query gives false rather than null.
    /// </summary>
    public bool OnlyAlarm { get; set; }
    public Guid? ClientId { get; set; }
    public string? DeviceNo { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

public class CreateMeterReaderRecordDto
{
    public Guid ClientId { get; set; }
    public string DeviceNo { get; set; } = "";
    public string Words { get; set; } = "";
    public double Value { get; set; }
    public DateTime RecordTime { get; set; }
    public string ImagePath { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    /// <summary>
    /// This is an int here, while the upload routes take the level as a byte from 0 to 255.
    /// </summary>
    public int BatteryLevel { get; set; }
    public bool IsAlarm { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string? CloserName { get; set; }
    public string? ProblemReason { get; set; }
    public string? TreatmentMethod { get; set; }
    public string? ProcessingResults { get; set; }
}

public class UpdateMeterReaderRecordDto : CreateMeterReaderRecordDto;

public class MeterReaderPlanDto : MeterReaderPlanCreateDto
{
    public Guid Id { get; set; }
}

public class MeterReaderPlanGetListInput : PagedAndSortedResultRequestDto
{
    public Guid? ClientId { get; set; }
    public DateTime? PlanTime { get; set; }
    public double? Value { get; set; }
}

public class MeterReaderPlanCreateDto
{
    public Guid ClientId { get; set; }
    public DateTime PlanTime { get; set; }
    public double Value { get; set; }
}

public class MeterReaderPlanUpdateDto : MeterReaderPlanCreateDto;
