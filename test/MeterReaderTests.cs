/*
 * Integration tests drive the meter-reader HTTP API for clients, monthly plans, readings, device
 * data upload and alarm closing, mostly through the Api helper. xUnit builds a new class instance
 * per test, so every test gets its own _api and a fresh _code prefix. Tests tag every client and
 * device number they create with that prefix, which keeps their filters and counts separate from
 * rows left by other tests. The ocr alias lets one test start a separate OCR web app alongside the
 * main host.
 */
extern alias ocr;
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Zalvotia.Ics.MeterReader.Records;
using Zalvotia.Ics.MeterReader.Records.Dtos;

namespace Zalvotia.Ics.MeterReader.Tests;

public class MeterReaderTests
{
    private readonly Api _api = new();
    /// <summary>
    /// "N" formats the Guid as 32 hex digits without dashes, and the first 12 are kept, giving
    /// something like "D3f2a9c01b7e4".
    /// </summary>
    private readonly string _code = "D" + Guid.NewGuid().ToString("N")[..12];

    [Fact]
    public async Task Get_shows_this_months_plan_and_record_sum()
    {
        var id = await _api.ClientAsync(_code);
        var other = await _api.ClientAsync(_code + "-2");
        // This is the first day of the current month: on the 17th, AddDays(1 - 17) steps back 16
        // days to the 1st.
        var monthStart = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        // This plan falls on the last day of the previous month, so its 50 must not count and the
        // expected plan value is 120.
        await _api.SendAsync("POST", "meter-reader-plan", new { clientId = id, planTime = monthStart.AddDays(-1), value = 50 });
        await _api.SendAsync("POST", "meter-reader-plan", new { clientId = id, planTime = monthStart, value = 120 });
        await _api.UploadAsync(_code, 12.5);

        var client = await _api.GetAsync("meter-reader-client/" + id);
        Assert.Equal((120, 12.5), ((double)client["planValue"], (double)client["monthSum"]));
        client = await _api.GetAsync("meter-reader-client/" + other);
        // A client with no plan and no readings reports 0 for both values.
        Assert.Equal((0, 0), ((double)client["planValue"], (double)client["monthSum"]));
    }

    [Fact]
    public async Task List_filters_sorts_and_pages_and_all_list_takes_every_client()
    {
        foreach (var (suffix, hour) in new[] { ("a", 6), ("c", 6), ("b", 7) })
            await _api.ClientAsync(_code + suffix, hour);

        // Sorting by code descending orders a, b, c as c, b, a; skipping one and taking one leaves
        // b. totalCount is still 3 because it counts matches before paging.
        var page = await _api.GetAsync($"meter-reader-client?Code={_code}&Sorting=Code desc&SkipCount=1&MaxResultCount=1");
        Assert.Equal((3, _code + "b"), ((int)page["totalCount"], Api.Items(page, "code").Single()));
        // Only the two clients captured at hour 6 match, and they come back in ascending code
        // order.
        Assert.Equal([_code + "a", _code + "c"], await _api.ListAsync($"meter-reader-client?Code={_code}&CaptureTimeHour=6", "code"));
        // The all-list route has no paging, so all three of this test's clients are counted among
        // every client returned.
        Assert.Equal(3, (await _api.ListAsync("meter-reader-client/all-list", "code")).Count(_ => _.StartsWith(_code)));
    }

    [Fact]
    public async Task Update_changes_the_client_and_delete_removes_it()
    {
        var url = "meter-reader-client/" + await _api.ClientAsync(_code);
        await _api.SendAsync("PUT", url, new { name = "Renamed", code = _code });
        Assert.Equal("Renamed", (await _api.GetAsync(url))["name"].ToString());
        await _api.SendAsync("DELETE", url);
        await _api.GetAsync(url, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Plans_are_created_filtered_updated_and_deleted()
    {
        // The plans use a random client id with no client behind it, and the endpoint still
        // accepts them.
        var clientId = Guid.NewGuid();
        var planTime = DateTime.Today;
        var first = (await _api.SendAsync("POST", "meter-reader-plan", new { clientId, planTime, value = 10 }))["id"].ToString();
        var second = (await _api.SendAsync("POST", "meter-reader-plan", new { clientId, planTime, value = 20 }))["id"].ToString();
        await _api.SendAsync("POST", "meter-reader-plan", new { clientId = Guid.NewGuid(), planTime, value = 10 });
        Assert.Equal([first, second], await _api.ListAsync($"meter-reader-plan?ClientId={clientId}"));
        Assert.Equal([second], await _api.ListAsync($"meter-reader-plan?ClientId={clientId}&Value=20"));

        await _api.SendAsync("PUT", "meter-reader-plan/" + first, new { clientId, planTime, value = 30 });
        Assert.Equal(30, (double)(await _api.GetAsync("meter-reader-plan/" + first))["value"]);
        await _api.SendAsync("DELETE", "meter-reader-plan/" + second);
        Assert.Equal([first], await _api.ListAsync($"meter-reader-plan?ClientId={clientId}"));
    }

    [Fact]
    public async Task List_filters_by_device_client_and_half_open_time_range_with_client_names()
    {
        var clientId = await _api.ClientAsync(_code + "-1");
        await _api.ClientAsync(_code + "-2");
        // The first reading's time is escaped because a timestamp holds characters such as ':'
        // that cannot go raw in a query string.
        var time = Uri.EscapeDataString((await _api.UploadAsync(_code + "-1", 1))["recordTime"].ToString());
        await _api.UploadAsync(_code + "-2", 2);
        var list = $"meter-reader-record?DeviceNo={_code}&Sorting=DeviceNo";

        Assert.Equal([$"Meter {_code}-1", $"Meter {_code}-2"], await _api.ListAsync(list, "clientName"));
        Assert.Equal([_code + "-1"], await _api.ListAsync($"{list}&ClientId={clientId}", "deviceNo"));
        // An EndTime equal to the record time excludes the record, while a StartTime equal to it
        // includes it, so the range is half-open.
        Assert.Empty(await _api.ListAsync($"{list}&ClientId={clientId}&EndTime={time}"));
        Assert.Single(await _api.ListAsync($"{list}&ClientId={clientId}&StartTime={time}"));
    }

    [Fact]
    public async Task OnlyAlarm_returns_only_alarm_records()
    {
        // The record service is resolved from the shared host so IsAlarm can be set directly,
        // which the upload routes do not offer.
        var service = Api.Shared.Services.GetRequiredService<IMeterReaderSuperRecordAppService>();
        var alarm = await service.CreateAsync(new CreateMeterReaderRecordDto { DeviceNo = _code, IsAlarm = true });
        await service.CreateAsync(new CreateMeterReaderRecordDto { DeviceNo = _code });
        Assert.Equal([alarm.Id.ToString()], await _api.ListAsync($"meter-reader-record?DeviceNo={_code}&OnlyAlarm=true"));
    }

    [Fact]
    public async Task Client_is_found_by_device_number_and_an_unknown_number_is_refused()
    {
        var id = await _api.ClientAsync(_code);
        Assert.Equal(id, (await _api.GetAsync("meter-reader-data/client?deviceNo=" + _code))["id"].ToString());
        // An unknown device number is refused with 403, and the error message names that number.
        var refused = await _api.GetAsync("meter-reader-data/client?deviceNo=X", HttpStatusCode.Forbidden);
        Assert.Equal("设备号不存在：X", refused["error"]["message"].ToString());
    }

    [Fact]
    public async Task A_second_upload_within_the_hour_returns_the_first_record()
    {
        await _api.ClientAsync(_code);
        var first = await _api.UploadAsync(_code, 3.5);
        var second = await _api.UploadAsync(_code, 4.5);
        // The second upload returns the first record's id and its value 3.5, not the new 4.5.
        Assert.Equal((first["id"].ToString(), 3.5), (second["id"].ToString(), (double)second["value"]));
    }

    [Fact]
    public async Task Image_is_read_by_the_ocr_service_and_the_value_never_goes_below_current_value()
    {
        using var ocrService = new WebApplicationFactory<ocr::Program>();
        // Port 0 lets Kestrel choose a free port, and the factory's base address then reports the
        // actual address.
        ocrService.UseKestrel(0);
        ocrService.StartServer();
        // A derived host points the Baidubce:Url setting at the running OCR app, so image reads go
        // there.
        var api = new Api(Api.Shared.WithWebHostBuilder(_ => _.UseSetting("Baidubce:Url", ocrService.ClientOptions.BaseAddress.ToString())));
        var image = await File.ReadAllBytesAsync("digits.png");
        foreach (var (code, currentValue) in new[] { (_code, 1), (_code + "-high", 5000) })
        {
            await api.ClientAsync(code, currentValue: currentValue);
            var record = await api.SendAsync("POST", $"meter-reader-data/upload-image?deviceNo={code}&batteryLevel=50", image);
            // The image is expected to read as "1234.5"; with a current value of 1 the stored
            // value is 1234.5, but with 5000 it stays 5000.
            Assert.Equal(("1234.5", Math.Max(1234.5, currentValue)), (record["words"].ToString(), (double)record["value"]));
        }
    }

    [Fact]
    public async Task Close_stores_the_close_info_on_the_record()
    {
        await _api.ClientAsync(_code);
        var id = (await _api.UploadAsync(_code, 1))["id"].ToString();
        var input = new { isClosed = true, closeTime = "2026-12-01T08:00:00", closerId = Guid.NewGuid().ToString(),
            closerName = "Li", problemReason = "leak", treatmentMethod = "valve", processingResults = "fixed" };
        await _api.SendAsync("POST", $"alarm-close/MeterReader/{id}/close", input);

        // Every property of the close input must come back both from the alarm-close view and on
        // the record itself. The case-insensitive compare lets a boolean printed as "True" match
        // "true".
        foreach (var closed in new[] { await _api.GetAsync($"alarm-close/MeterReader/{id}"), await _api.GetAsync("meter-reader-record/" + id) })
            foreach (var property in input.GetType().GetProperties())
                Assert.Equal(property.GetValue(input).ToString(), closed[property.Name].ToString(), ignoreCase: true);
        // Only the MeterReader alarm type finds this record; any other type gives 404.
        await _api.GetAsync($"alarm-close/Other/{id}", HttpStatusCode.NotFound);
    }
}
