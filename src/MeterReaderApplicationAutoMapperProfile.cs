/*
 * Declares the AutoMapper maps between the client, record and plan entities and their DTOs. The
 * application module registers this profile with validation on, so every destination member must
 * be mapped or ignored.
 */
using AutoMapper;
using Zalvotia.Ics.MeterReader.Clients;
using Zalvotia.Ics.MeterReader.Clients.Dtos;
using Zalvotia.Ics.MeterReader.Records;
using Zalvotia.Ics.MeterReader.Records.Dtos;

namespace Zalvotia.Ics.MeterReader;

public class MeterReaderApplicationAutoMapperProfile : Profile
{
    public MeterReaderApplicationAutoMapperProfile()
    {
        // The map never sets PlanValue and MonthSum, so they keep their default values.
        CreateMap<MeterReaderClient, MeterReaderClientDto>()
            .ForMember(_ => _.PlanValue, opts => opts.Ignore())
            .ForMember(_ => _.MonthSum, opts => opts.Ignore())
            ;
        // With MemberList.Destination, validation checks that each entity member has a source in
        // the input DTO.
        CreateMap<CreateMeterReaderClientDto, MeterReaderClient>(MemberList.Destination);
        CreateMap<UpdateMeterReaderClientDto, MeterReaderClient>(MemberList.Destination);
        // The map never sets ClientName.
        CreateMap<MeterReaderRecord, MeterReaderRecordDto>()
            .ForMember(_ => _.ClientName, opts => opts.Ignore())
            ;
        CreateMap<CreateMeterReaderRecordDto, MeterReaderRecord>(MemberList.Destination);
        CreateMap<UpdateMeterReaderRecordDto, MeterReaderRecord>(MemberList.Destination);

        CreateMap<MeterReaderPlan, MeterReaderPlanDto>();
        CreateMap<MeterReaderPlanCreateDto, MeterReaderPlan>(MemberList.Destination);
        CreateMap<MeterReaderPlanUpdateDto, MeterReaderPlan>(MemberList.Destination);
    }
}
