/*
 * Accepts meter readings from devices identified by their code, either as a photo to be OCR-read
 * or as a ready numeric value, and stores each reading as a record under the device's tenant. Both
 * upload paths first check a per-device distributed cache of the last record. If that record is
 * under an hour old, they return it and create nothing. Otherwise the device is looked up across
 * tenants, a record is created inside the device's tenant scope, and the new record replaces the
 * cache entry.
 */
using System;
using System.Threading.Tasks;
using Zalvotia.Abp.Upload.Uploads;
using Zalvotia.Ics.MeterReader.Baidubce;
using Zalvotia.Ics.MeterReader.Clients;
using Zalvotia.Ics.MeterReader.Clients.Dtos;
using Zalvotia.Ics.MeterReader.Records.Dtos;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.MeterReader.Records
{
    public class MeterReaderDataAppService : MeterReaderAppService, IMeterReaderDataAppService
    {
        private readonly IMeterReaderClientRepository _clientRepository;
        private readonly IUploadFileAppService _uploadService;
        private readonly IMeterReaderSuperRecordAppService _recordService;

        private readonly IDistributedCache<MeterReaderRecordDto, string> _lastRecordCache;

        public MeterReaderDataAppService(
            IMeterReaderClientRepository clientRepository,
            IUploadFileAppService uploadService,
            IMeterReaderSuperRecordAppService recordService,
            IDistributedCache<MeterReaderRecordDto, string> lastRecordCache)
        {
            _clientRepository = clientRepository;
            _uploadService = uploadService;
            _recordService = recordService;
            _lastRecordCache = lastRecordCache;
        }

        /// <summary>
        /// The tenant filter is off, so a code matches devices of any tenant and the first match is
        /// returned; an unknown code throws a user-facing exception that includes the code.
        /// </summary>
        protected virtual async Task<MeterReaderClient> GetClientEntityAsync(string deviceNo)
        {
            using (DataFilter.Disable<IMultiTenant>())
            {
                var client = await _clientRepository.FirstOrDefaultAsync(
                 _ => _.Code == deviceNo
                );
                if (client == null)
                {
                    throw new UserFriendlyException("设备号不存在：" + deviceNo);
                }
                return client;
            }
        }


        public virtual async Task<MeterReaderClientDto?> GetClientAsync(string deviceNo)
        {
            var client = await GetClientEntityAsync(deviceNo);

            return ObjectMapper.Map<MeterReaderClient, MeterReaderClientDto?>(client);
        }

        public virtual async Task<MeterReaderRecordDto> UploadImageAsync(string deviceNo, byte batteryLevel, byte[] imageData)
        {

            var lastRecord = await _lastRecordCache.GetAsync(deviceNo);
            // Both sides use local DateTime.Now, matching how RecordTime is set below; for
            // example, a record at 09:30 makes an upload at 10:10 return that record, since 09:30
            // is later than 09:10.
            if (lastRecord != null && lastRecord.RecordTime > DateTime.Now.AddHours(-1))
            {
                Logger.LogInformation("[UploadImageAsync]请勿重复上传数据");
                return lastRecord;
            }

            var client = await GetClientEntityAsync(deviceNo);
            // A null or empty image leaves both path and url empty and skips storage; otherwise
            // the file gets a new GUID name under the device code's folder.
            var filepath = imageData == null || imageData.Length == 0 ? "" : $"MeterReader/{client.Code}/" + GuidGenerator.Create().ToString() + ".jpg";
            var url = imageData == null || imageData.Length == 0 ? "" : await _uploadService.SaveImageAsync(filepath, imageData);
            var input = new CreateMeterReaderRecordDto()
            {
                ClientId = client.Id,
                DeviceNo = deviceNo,
                Words = "",
                Value = 0,
                RecordTime = DateTime.Now,
                ImagePath = filepath,
                ImageUrl = url,
                BatteryLevel = batteryLevel
            };

            // The service is resolved even when there is no image to read.
            var baidubceService = LazyServiceProvider.GetRequiredService<BaidubceService>();
            if (imageData != null && imageData.Length > 0)
            {
                // OCR errors are logged and swallowed, so the record is still saved, with Words ""
                // and Value 0.
                try
                {
                    input.Words = await baidubceService.GetOcrMeterAsync(imageData);
                    input.Words ??= "";
                    try
                    {
                        // The conversion uses the current culture; "00123.4" gives 123.4, while
                        // text like "12a3" keeps Value at 0 and leaves Words unchanged.
                        input.Value = Convert.ToDouble(input.Words);
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                }
            }
            // The stored value never drops below the device's current value: if OCR fails (Value
            // 0) and CurrentValue is 540, 540 is stored; UploadAsync does not apply this floor.
            if (input.Value < client.CurrentValue)
            {
                input.Value = client.CurrentValue;
            }
            // The record is created in the device's tenant, whatever the tenant of the current
            // call.
            using (CurrentTenant.Change(client.TenantId))
            {
                lastRecord = await _recordService.CreateAsync(input);
            }
            // The long expiry keeps the last record, keyed by device code, available to the
            // one-hour check on later uploads.
            await _lastRecordCache.SetAsync(deviceNo, lastRecord, new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(360),
            });

            return lastRecord;
        }


        /// <summary>
        /// The given value is stored as is, with no image, no OCR and no floor against the device's
        /// current value.
        /// </summary>
        public virtual async Task<MeterReaderRecordDto> UploadAsync(string deviceNo, byte batteryLevel, double value)
        {
            var lastRecord = await _lastRecordCache.GetAsync(deviceNo);
            if (lastRecord != null)
            {
                if (lastRecord.RecordTime > DateTime.Now.AddHours(-1))
                {
                    Logger.LogInformation("[UploadAsync]请勿重复上传数据");
                    return lastRecord;
                }

            }

            var client = await GetClientEntityAsync(deviceNo);

            using (CurrentTenant.Change(client.TenantId))
            {
                lastRecord = await _recordService.CreateAsync(new CreateMeterReaderRecordDto()
                {
                    ClientId = client.Id,
                    DeviceNo = deviceNo,
                    Words = "",
                    Value = value,
                    RecordTime = DateTime.Now,
                    ImagePath = "",
                    ImageUrl = "",
                    BatteryLevel = batteryLevel
                });
            }
            await _lastRecordCache.SetAsync(deviceNo, lastRecord, new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(360),
            });
            return lastRecord;
        }

    }
}
