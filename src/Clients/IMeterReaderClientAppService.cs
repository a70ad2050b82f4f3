/*
 * Declares the client service: create, get, update, delete and a paged list by Guid id, plus
 * GetAllListAsync, served at all-list, whose ListResultDto carries no total count.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.MeterReader.Clients.Dtos;

namespace Zalvotia.Ics.MeterReader.Clients;

public interface IMeterReaderClientAppService
    : ICrudAppService<MeterReaderClientDto, Guid, MeterReaderClientGetListInput, CreateMeterReaderClientDto, UpdateMeterReaderClientDto>
{
    Task<ListResultDto<MeterReaderClientDto>> GetAllListAsync();
}
