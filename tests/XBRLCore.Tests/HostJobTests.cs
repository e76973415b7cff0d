/*
 * Drives the started program over HTTP through the fixture shared by the app collection, so every
 * test here talks to one host and one registered taxonomy package. Clients are built with or
 * without the token header, and answers are checked by status code, exact text, regular
 * expressions or the entry names of returned zips. The monitoring test allocates a large array
 * between two calls so that the process figures change, and the zip test first uploads valid.xml
 * so that a stored report exists.
 */
using System.Net;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>The started program's root and token rule, the units catalogue, logs, monitoring and report zips.</summary>
[Collection("app")]
public class HostJobTests(AppFixture app)
{
    [Fact]
    public async Task Root_is_open_and_other_paths_need_the_token()
    {
        var anonymous = app.Client(withToken: false);
        Assert.Equal("This is XbrlCore!", await anonymous.GetStringAsync("/"));
        Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync("/swagger/index.html")).StatusCode);
        // The same anonymous client is refused here with 401, and the body still names the reason.
        var denied = await anonymous.GetAsync("/api/Document/AllUnits");
        Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
        Assert.Contains("Unauthorized", await denied.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AllUnits_lists_the_shipped_catalogue()
    {
        var body = await app.Client().GetStringAsync("/api/Document/AllUnits");
        // Compared as exact JSON text, so the order of the catalogue and the absence of spacing
        // both matter.
        Assert.Equal("[\"RUB\",\"USD\",\"EUR\",\"pure\",\"shares\"]", body);
    }

    [Fact]
    public async Task Log_and_monitoring_endpoints_answer()
    {
        var client = app.Client();
        Assert.Matches(@"^\d{2}\.\d{2}\.\d{4} \d{2}:\d{2}:\d{2}$", await client.GetStringAsync("/api/Log/Version"));
        var marker = "marker" + Guid.NewGuid().ToString("N");
        // The unique marker goes in the query string only so this request can be found in the log
        // file read next.
        await client.GetAsync("/api/Document/AllUnits?" + marker);
        Assert.Contains(marker, await client.GetStringAsync("/api/Log/GetLogFile"));
        Assert.Matches($@"^BaseDirectory: {System.Text.RegularExpressions.Regex.Escape(AppContext.BaseDirectory)} size=[1-9]\d*$", await client.GetStringAsync("/api/Log/GlusterFSTest"));

        // The process figures are read anew on each call: memory taken between two calls shows in the second.
        async Task<System.Text.Json.Nodes.JsonNode> Monitoring() => System.Text.Json.Nodes.JsonNode.Parse(await client.GetStringAsync("/api/Log/GetMonitoringInfo"));
        var before = await Monitoring();
        // 256 << 20 is 268,435,456 bytes, or 256 MiB. Filling the array writes every page, so the
        // memory is really taken and not only reserved.
        var ballast = new byte[256 << 20];
        Array.Fill(ballast, (byte)1);
        var after = await Monitoring();
        // Keeps the array reachable until after the second call, so a collection cannot free it
        // before the figures are read.
        GC.KeepAlive(ballast);
        Assert.NotEqual((long)before["memoryUsageBytes"], (long)after["memoryUsageBytes"]);
        Assert.True((long)after["gcMemoryBytes"] > 256 << 20);
        Assert.InRange((DateTime)after["lastUpdated"], DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        Assert.NotNull(after["completedTasks"]?.AsArray());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/Document/CheckDisk")).StatusCode);
    }

    [Fact]
    public async Task Report_zips_and_test_info_are_served_for_a_stored_report()
    {
        var id = await app.UploadAsync("valid.xml");
        var client = app.Client();
        Task<string[]> Entries(string path) => AppFixture.ZipEntriesAsync(client, path);

        Assert.NotEmpty(await Entries($"/api/Log/GetReportFile?reportId={id}"));
        // taxonomyId 1.0 is the version the fixture registered, and the entry point is escaped as
        // a query value.
        Assert.NotEmpty(await Entries("/api/Log/GetCacheFiles?taxonomyId=1.0&entryPoint=" + Uri.EscapeDataString(ReportEntryPoint)));
        var info = await Entries($"/api/Log/GetTestInfo?reportId={id}");
        Assert.Contains($"reportUnidata_{id}.zip", info);
        Assert.Contains("cashe.zip", info);
        Assert.Contains($"xbrlReport_{id}.xml", info);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Log/GetReportFile?reportId=none")).StatusCode);
    }

    private const string ReportEntryPoint = "http://www.example.com/xbrl/ep/2024-01-01/ep_test.xsd";
}
