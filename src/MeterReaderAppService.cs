/*
 * Abstract base for the module's application services that sets their localization resource and
 * object-mapping context.
 */
using Zalvotia.Ics.MeterReader.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.MeterReader;

/* Inherit your application services from this class.
 */
public abstract class MeterReaderAppService : ApplicationService
{
    protected MeterReaderAppService()
    {
        LocalizationResource = typeof(MeterReaderResource);
        ObjectMapperContext = typeof(MeterReaderApplicationModule);
    }
}
