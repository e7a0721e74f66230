/*
 * Integration tests for the print service. A shared fixture runs the app on a real loopback
 * Kestrel port, so its requests come from a local address. Separate in-memory factories have no
 * remote address and are used to check behaviour that depends on the environment. The tests cover
 * the health route, Swagger, HTML-to-PDF output in a folder per printer, refusal of callers not on
 * this machine, and CORS preflight replies.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using UglyToad.PdfPig;

namespace PrintBridgeService.Tests;

/// <summary>The service on a real loopback port, in Development, shared by the tests of one class.</summary>
public class LoopbackService : WebApplicationFactory<Program>
{
    public LoopbackService()
    {
        // Port 0 lets the operating system pick a free port, and the app is served over real
        // sockets instead of the in-memory test server.
        UseKestrel(0);
        // The server starts in the constructor, so the test class's call to CreateClient targets
        // the running address.
        StartServer();
    }
}

public class PrintBridgeTests(LoopbackService service) : IClassFixture<LoopbackService>
{
    private readonly HttpClient _client = service.CreateClient();

    // In memory, so the caller has no remote address.
    private static WebApplicationFactory<Program> InMemory(string environment) =>
        new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment(environment));

    /// <summary>
    /// Printed PDFs are expected in one folder per printer name, under the test output directory.
    /// </summary>
    private static string Printed(string printer) => Path.Combine(AppContext.BaseDirectory, "printed", printer);

    [Fact]
    public async Task HealthAnswersHealthy()
    {
        var response = await _client.GetAsync("/print/health");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Healthy", body.GetProperty("status").GetString());
        Assert.True(body.GetProperty("timestamp").TryGetDateTime(out _));
    }

    [Fact]
    public async Task SwaggerListsThePrintRoutesInDevelopmentOnly()
    {
        var json = await _client.GetStringAsync("/swagger/v1/swagger.json");
        // Quoting each route matches it as a path key in the Swagger JSON rather than as any
        // substring.
        foreach (var route in new[] { "/print/health", "/print/label/{printerName}", "/print/{printerName}" })
            Assert.Contains($"\"{route}\"", json);

        using var production = InMemory("Production");
        var response = await production.CreateClient().GetAsync("/swagger/v1/swagger.json");
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Theory]
    [InlineData("label/", 82, 255)] // 29 x 90 mm
    [InlineData("", 595, 842)] // A4
    public async Task PrintsTheHtmlAsOnePdfPage(string route, double width, double height)
    {
        // A fresh GUID keeps the folder unique, so Assert.Single sees only this request's file.
        // The space checks that such names pass through the route.
        var printer = "Printer " + Guid.NewGuid();
        var response = await _client.PostAsJsonAsync($"/print/{route}{printer}", new { html = "<p>Hello café</p>" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var pdf = Assert.Single(Directory.GetFiles(Printed(printer)));
        // No file of the same name may remain in the system temp folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), Path.GetFileName(pdf))));
        using var document = PdfDocument.Open(pdf);
        var page = Assert.Single(document.GetPages());
        // Sizes are PDF points rounded to whole numbers: 29 mm is about 82.2 points and rounds to
        // 82, and 90 mm is about 255.1 points and rounds to 255.
        Assert.Equal(width, page.Width, 0);
        Assert.Equal(height, page.Height, 0);
        Assert.Equal(["Hello", "café"], page.GetWords().Select(word => word.Text));
    }

    [Fact]
    public async Task CallerOffThisMachineIsForbiddenAndNothingPrints()
    {
        using var factory = InMemory("Development");
        var client = factory.CreateClient();
        var printer = "Printer " + Guid.NewGuid();

        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/print/health")).StatusCode);
        var response = await client.PostAsJsonAsync($"/print/{printer}", new { html = "<p>Hello</p>" });
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        // No folder must appear, which shows the rejection happens before any printing.
        Assert.False(Directory.Exists(Printed(printer)));
    }

    [Theory]
    [InlineData("Production", "http://localhost:3000")] // the JSON array
    [InlineData("Development", "http://localhost:5173")] // the second origin of the string
    public async Task CorsLetsOnlyTheConfiguredOriginsIn(string environment, string origin)
    {
        using var factory = InMemory(environment);
        var client = factory.CreateClient();

        Assert.Equal(origin, await AllowedOrigin(client, origin));
        // An unlisted origin gets no Access-Control-Allow-Origin header, so the helper returns
        // null.
        Assert.Null(await AllowedOrigin(client, "http://elsewhere.test"));
    }

    private static async Task<string?> AllowedOrigin(HttpClient client, string origin)
    {
        var preflight = new HttpRequestMessage(HttpMethod.Options, "/print/Office");
        preflight.Headers.Add("Origin", origin);
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        var response = await client.SendAsync(preflight);
        // Single throws if the header holds more than one value.
        return response.Headers.TryGetValues("Access-Control-Allow-Origin", out var values) ? values.Single() : null;
    }
}
