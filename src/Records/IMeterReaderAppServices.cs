/*
 * Declares the services for plans (full CRUD), records (read only), device data and direct record
 * creation. Through the data service, a device looks up its client by device number and uploads
 * either a value or an image, together with its battery level. Each upload returns a record DTO.
 */
using Volo.Abp.Application.Services;
using Zalvotia.Ics.MeterReader.Clients.Dtos;
using Zalvotia.Ics.MeterReader.Records.Dtos;

namespace Zalvotia.Ics.MeterReader.Records;

public interface IMeterReaderPlanAppService
    : ICrudAppService<MeterReaderPlanDto, Guid, MeterReaderPlanGetListInput, MeterReaderPlanCreateDto, MeterReaderPlanUpdateDto>;

public interface IMeterReaderRecordAppService : IReadOnlyAppService<MeterReaderRecordDto, Guid, MeterReaderRecordGetListInput>;

public interface IMeterReaderDataAppService : IApplicationService
{
    Task<MeterReaderClientDto?> GetClientAsync(string deviceNo);
    Task<MeterReaderRecordDto> UploadImageAsync(string deviceNo, byte batteryLevel, byte[] imageData);
    Task<MeterReaderRecordDto> UploadAsync(string deviceNo, byte batteryLevel, double value);
}

public interface IMeterReaderSuperRecordAppService : IApplicationService
{
    Task<MeterReaderRecordDto> CreateAsync(CreateMeterReaderRecordDto input);
}
