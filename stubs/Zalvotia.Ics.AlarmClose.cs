// Stand-in for the maker's Zalvotia.Ics.AlarmClose module (not served here): the contract that
// a module's alarm close service implements; the host picks the service by its Module.
using Volo.Abp.Application.Services;
using Volo.Abp.Modularity;
using Zalvotia.Ics.AlarmClose.Infos.Dtos;

namespace Zalvotia.Ics.AlarmClose
{
    public class AlarmCloseApplicationModule : AbpModule;
}

namespace Zalvotia.Ics.AlarmClose.Infos
{
    public interface IAlarmCloseAppService : IApplicationService
    {
        string Module { get; }
        Task<CloseInfoDto> CloseAsync(Guid id, CloseInfoInputDto input);
        Task<CloseInfoDto> GetAsync(Guid id);
    }
}

namespace Zalvotia.Ics.AlarmClose.Infos.Dtos
{
    public class CloseInfoInputDto
    {
        public bool IsClosed { get; set; }
        public DateTime? CloseTime { get; set; }
        public Guid? CloserId { get; set; }
        public string? CloserName { get; set; }
        public string? ProblemReason { get; set; }
        public string? TreatmentMethod { get; set; }
        public string? ProcessingResults { get; set; }
    }

    public class CloseInfoDto : CloseInfoInputDto
    {
        public Guid Id { get; set; }
    }
}
