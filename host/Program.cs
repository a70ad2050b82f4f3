/*
 * Hosts the meter reader module as a minimal-API web app. ABP modules configure the services on an
 * Autofac container, and the app is initialized against the built provider before any route runs.
 * A middleware turns the two ABP exceptions into JSON errors. The Read and Crud helpers map the
 * standard routes of a service interface under /api/app/, and the device-data and alarm-close
 * routes are mapped by hand.
 */
using Autofac;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Zalvotia.Ics.AlarmClose.Infos;
using Zalvotia.Ics.AlarmClose.Infos.Dtos;
using Zalvotia.Ics.MeterReader;
using Zalvotia.Ics.MeterReader.Clients;
using Zalvotia.Ics.MeterReader.Clients.Dtos;
using Zalvotia.Ics.MeterReader.Records;
using Zalvotia.Ics.MeterReader.Records.Dtos;

var builder = WebApplication.CreateBuilder(args);
// Autofac, with LazyServiceProvider injected into every application service as ABP's Autofac integration does.
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory(cb => cb.ComponentRegistryBuilder.Registered += (_, e) =>
{
    // LimitType is the concrete component type, so only services deriving from ApplicationService
    // get the extra pipeline step.
    if (e.ComponentRegistration.Activator.LimitType.IsAssignableTo(typeof(ApplicationService)))
        e.ComponentRegistration.PipelineBuilding += (_, pipeline) => pipeline.Use(PipelinePhase.Activation, (ctx, next) =>
        {
            // next(ctx) creates the instance, so ctx.Instance is only set after it; without the
            // assignment, ObjectMapper, GuidGenerator and the other helpers of the service would
            // read a null provider.
            next(ctx);
            ((ApplicationService)ctx.Instance!).LazyServiceProvider = ctx.Resolve<IAbpLazyServiceProvider>();
        });
}));
// Modules configure services here, but their initialization runs only in InitializeAsync below,
// after Build.
await builder.Services.AddApplicationAsync<MeterReaderApplicationModule>();
var app = builder.Build();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);

app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (Exception e) when (e is UserFriendlyException or EntityNotFoundException)
    {
        // A UserFriendlyException gives 403 and a missing entity gives 404, with a body such as
        // {"error":{"message":"..."}}; any other exception leaves this middleware unchanged.
        context.Response.StatusCode = e is UserFriendlyException ? 403 : 404;
        await context.Response.WriteAsJsonAsync(new { error = new { message = e.Message } });
    }
});

// This gives GET /api/app/meter-reader-client/all-list; it does not clash with GET /{id} because
// that route only matches a guid.
Crud<IMeterReaderClientAppService, MeterReaderClientDto, MeterReaderClientGetListInput, CreateMeterReaderClientDto, UpdateMeterReaderClientDto>("meter-reader-client")
    .MapGet("all-list", (IMeterReaderClientAppService service) => service.GetAllListAsync());
Crud<IMeterReaderPlanAppService, MeterReaderPlanDto, MeterReaderPlanGetListInput, MeterReaderPlanCreateDto, MeterReaderPlanUpdateDto>("meter-reader-plan");
// Records get only the get and list routes, so they cannot be created, changed or deleted over
// this API.
Read<IMeterReaderRecordAppService, MeterReaderRecordDto, MeterReaderRecordGetListInput>("meter-reader-record");

var data = app.MapGroup("/api/app/meter-reader-data");
// Scalar parameters bind from the query string, e.g.
// upload?deviceNo=A1&batteryLevel=80&value=12.5; a batteryLevel above 255 does not fit a byte and
// fails binding with a 400.
data.MapGet("client", (string deviceNo, IMeterReaderDataAppService service) => service.GetClientAsync(deviceNo));
data.MapPost("upload", (string deviceNo, byte batteryLevel, double value, IMeterReaderDataAppService service) =>
    service.UploadAsync(deviceNo, batteryLevel, value));
data.MapPost("upload-image", async (string deviceNo, byte batteryLevel, HttpRequest request, IMeterReaderDataAppService service) =>
{
    // The image is the raw request body, not a form, and it is read fully into memory before the
    // service is called.
    var image = new MemoryStream();
    await request.Body.CopyToAsync(image);
    return await service.UploadImageAsync(deviceNo, batteryLevel, image.ToArray());
});

// A non-guid id does not match the route, so it gives 404 before any service is looked up.
var alarmClose = app.MapGroup("/api/app/alarm-close/{module}/{id:guid}");
alarmClose.MapGet("", (string module, Guid id, HttpContext context) => AlarmClose(context, module).GetAsync(id));
alarmClose.MapPost("close", (string module, Guid id, CloseInfoInputDto input, HttpContext context) =>
    AlarmClose(context, module).CloseAsync(id, input));

app.Run();

// The module segment is matched exactly and case-sensitively against each registered service's
// Module; if no service matches, the middleware turns the exception into a 404 with the message
// "There is no entity IAlarmCloseAppService with id foo" for module foo.
IAlarmCloseAppService AlarmClose(HttpContext context, string module) =>
    context.RequestServices.GetServices<IAlarmCloseAppService>().FirstOrDefault(_ => _.Module == module)
    ?? throw new EntityNotFoundException(typeof(IAlarmCloseAppService), module);

// The routes of a read-only app service, named as ABP's auto API names them; the list binds its input from the query.
RouteGroupBuilder Read<TService, TDto, TGetListInput>(string name)
    where TService : IReadOnlyAppService<TDto, Guid, TGetListInput> where TGetListInput : new()
{
    var group = app.MapGroup("/api/app/" + name);
    group.MapGet("{id:guid}", (Guid id, TService service) => service.GetAsync(id));
    // Each query key becomes a configuration key, and the binder sets properties by name, ignoring
    // case and unknown keys, so ?skipCount=20&name=x gives SkipCount 20 and Name "x". An empty
    // query binds nothing, and the fallback gives the defaults: SkipCount 0, MaxResultCount 10. A
    // value that fails to convert throws, which the middleware does not catch.
    group.MapGet("", (HttpRequest request, TService service) => service.GetListAsync(new ConfigurationBuilder()
        .AddInMemoryCollection(request.Query.Select(_ => KeyValuePair.Create(_.Key, (string?)_.Value.ToString())))
        .Build().Get<TGetListInput>() ?? new TGetListInput()));
    return group;
}

// Builds on Read, so one group holds get and list plus POST, PUT /{id} and DELETE /{id}, with the
// create and update inputs read from the JSON body.
RouteGroupBuilder Crud<TService, TDto, TGetListInput, TCreateInput, TUpdateInput>(string name)
    where TService : ICrudAppService<TDto, Guid, TGetListInput, TCreateInput, TUpdateInput> where TGetListInput : new()
{
    var group = Read<TService, TDto, TGetListInput>(name);
    group.MapPost("", (TCreateInput input, TService service) => service.CreateAsync(input));
    group.MapPut("{id:guid}", (Guid id, TUpdateInput input, TService service) => service.UpdateAsync(id, input));
    group.MapDelete("{id:guid}", (Guid id, TService service) => service.DeleteAsync(id));
    return group;
}
