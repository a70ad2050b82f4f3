/*
 * Provides create, get, update, delete and paged list for meter records through the generic CRUD
 * base over the record repository; its own interface declares only CreateAsync.
 */
using Volo.Abp.Application.Services;
using Zalvotia.Ics.MeterReader.Records.Dtos;

namespace Zalvotia.Ics.MeterReader.Records;

public class MeterReaderSuperRecordAppService(IMeterReaderRecordRepository repository)
    : CrudAppService<MeterReaderRecord, MeterReaderRecordDto, Guid, MeterReaderRecordGetListInput, CreateMeterReaderRecordDto, UpdateMeterReaderRecordDto>(repository),
    IMeterReaderSuperRecordAppService;
