// Stand-in for the maker's Zalvotia.Abp.Upload module (not served here): saves a file under the
// folder of the setting Upload:Folder and returns its URL.
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Zalvotia.Abp.Upload
{
    public class UploadApplicationModule : AbpModule;
}

namespace Zalvotia.Abp.Upload.Uploads
{
    public interface IUploadFileAppService
    {
        Task<string> SaveImageAsync(string filepath, byte[] bytes);
    }

    public class UploadFileAppService(IConfiguration configuration) : IUploadFileAppService, ITransientDependency
    {
        public async Task<string> SaveImageAsync(string filepath, byte[] bytes)
        {
            var file = Path.GetFullPath(Path.Combine(configuration["Upload:Folder"] ?? "upload", filepath));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await File.WriteAllBytesAsync(file, bytes);
            return new Uri(file).AbsoluteUri;
        }
    }
}
