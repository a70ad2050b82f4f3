/*
 * An empty marker type that names the module's localization resource.
 */
namespace Zalvotia.Ics.MeterReader.Localization;

public class MeterReaderResource;
