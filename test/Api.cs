/*
 * Wraps an HttpClient for the tests. It prefixes every URL with /api/app/, asserts the expected
 * status code, and parses the body as JSON. Without a factory, all instances share one static
 * host, so data created by one test is visible to the others. A test that passes its own factory
 * gets its own container, and so empty in-memory repositories.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Zalvotia.Ics.MeterReader.Tests;

/// <summary>Calls the host's routes; the tests share one host unless they make their own.</summary>
public class Api(WebApplicationFactory<Program> factory = null)
{
    public static readonly WebApplicationFactory<Program> Shared = new();
    /// <summary>
    /// Starts the shared server once, before any instance creates a client from it.
    /// </summary>
    static Api() => Shared.StartServer();
    private readonly HttpClient _client = (factory ?? Shared).CreateClient();

    public async Task<JsonNode> SendAsync(string method, string url, object body = null, HttpStatusCode status = HttpStatusCode.OK)
    {
        var response = await _client.SendAsync(new(new(method), "/api/app/" + url)
        {
            Content = body is byte[] bytes ? new ByteArrayContent(bytes) : body == null ? null : JsonContent.Create(body)
        });
        Assert.Equal(status, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body gives null instead of a JSON parse error.
        return text == "" ? null : JsonNode.Parse(text);
    }

    public Task<JsonNode> GetAsync(string url, HttpStatusCode status = HttpStatusCode.OK) => SendAsync("GET", url, null, status);

    public static string[] Items(JsonNode list, string name) => list["items"].AsArray().Select(_ => _[name].ToString()).ToArray();

    public async Task<string[]> ListAsync(string url, string name = "id") => Items(await GetAsync(url), name);

    /// <summary>
    /// ClientAsync("A1") creates a client named "Meter A1" with code A1 and returns its new id as a
    /// string.
    /// </summary>
    public async Task<string> ClientAsync(string code, int captureTimeHour = 0, double currentValue = 0) =>
        (await SendAsync("POST", "meter-reader-client", new { name = "Meter " + code, code, captureTimeHour, currentValue }))["id"].ToString();

    public Task<JsonNode> UploadAsync(string code, double value) =>
        SendAsync("POST", $"meter-reader-data/upload?deviceNo={code}&batteryLevel=80&value={value}");
}
