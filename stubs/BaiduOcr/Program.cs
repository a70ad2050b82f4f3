// Stand-in for the Baidu OCR web service (not reachable here): issues tokens for client credentials
// and reads the digits of a meter image with tesseract (Debian's tesseract-ocr).
using System.Collections.Concurrent;
using System.Diagnostics;

// Issued tokens never expire and client_secret is ignored here, unlike Baidu, which checks client
// credentials and expires tokens after expires_in.
var tokens = new ConcurrentDictionary<string, string>();
var app = WebApplication.CreateBuilder(args).Build();

app.MapGet("/oauth/2.0/token", (string client_id, string client_secret) =>
{
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = client_id;
    return new { access_token = token, expires_in = 2592000 };
});

app.MapPost("/rest/2.0/ocr/v1/meter", async (string access_token, HttpRequest request) =>
{
    if (!tokens.ContainsKey(access_token))
        return Results.Json(new { error_code = 110, error_msg = "Access token invalid or no longer valid" });
    var file = Path.GetTempFileName();
    await File.WriteAllBytesAsync(file, Convert.FromBase64String((await request.ReadFormAsync())["image"].ToString()));
    var tesseract = Process.Start(new ProcessStartInfo("tesseract",
        [file, "stdout", "--psm", "7", "-c", "tessedit_char_whitelist=0123456789."]) { RedirectStandardOutput = true })!;
    var words = (await tesseract.StandardOutput.ReadToEndAsync()).Trim();
    await tesseract.WaitForExitAsync();
    File.Delete(file);
    var result = words == "" ? [] : new[] { new { words } };
    return Results.Json(new { log_id = Random.Shared.NextInt64(), words_result_num = result.Length, words_result = result });
});

app.Run();
