/*
 * Declares two ABP modules that add no configuration of their own.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MeterReader;

public class MeterReaderDomainModule : AbpModule;

public class MeterReaderApplicationContractsModule : AbpModule;
