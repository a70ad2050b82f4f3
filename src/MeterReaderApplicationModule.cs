/*
 * Declares the modules the application layer depends on and registers AutoMapper as this module's
 * object mapper, loading the profiles found in this assembly.
 */
using Zalvotia.Abp.Upload;
using Zalvotia.Ics.AlarmClose;
using Zalvotia.Ics.MessageCenter;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MeterReader;

[DependsOn(
    typeof(MeterReaderDomainModule),
    typeof(MeterReaderApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)
)]
[DependsOn(typeof(UploadApplicationModule))]
[DependsOn(typeof(AlarmCloseApplicationModule))]
[DependsOn(typeof(MessageCenterDomainSharedModule))]
public class MeterReaderApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Ties the mapper to this module's type, matching the ObjectMapperContext set in the base
        // application service.
        context.Services.AddAutoMapperObjectMapper<MeterReaderApplicationModule>();

        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate: true, AutoMapper checks these maps for unmapped members.
            options.AddMaps<MeterReaderApplicationModule>(validate: true);
        });
    }
}
