// Stand-in for the maker's Zalvotia.Ics.MessageCenter domain-shared module (not served here): an empty module.
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MessageCenter;

public class MessageCenterDomainSharedModule : AbpModule;
