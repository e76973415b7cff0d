using System.IO.Compression;
using System.Net;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>J0, J17, J18: the started program's root, token rule, units, logs and monitoring.</summary>
[Collection("app")]
public class HostJobTests(AppFixture app)
{
    [Fact]
    public async Task Root_is_open_and_other_paths_need_the_token()
    {
        var anonymous = app.Client(withToken: false);
        Assert.Equal("This is XbrlCore!", await anonymous.GetStringAsync("/"));
        Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync("/swagger/index.html")).StatusCode);
        var denied = await anonymous.GetAsync("/api/Document/AllUnits");
        Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
        Assert.Contains("Unauthorized", await denied.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AllUnits_lists_the_shipped_catalogue()
    {
        var body = await app.Client().GetStringAsync("/api/Document/AllUnits");
        Assert.Equal("[\"RUB\",\"USD\",\"EUR\",\"pure\",\"shares\"]", body);
    }

    [Fact]
    public async Task Log_and_monitoring_endpoints_answer()
    {
        var client = app.Client();
        foreach (var path in new[] { "/api/Log/Version", "/api/Log/GetLogFile", "/api/Log/GetMonitoringInfo", "/api/Log/GlusterFSTest", "/api/Document/CheckDisk" })
        {
            var response = await client.GetAsync(path);
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        }
    }

    [Fact]
    public async Task Report_zips_and_test_info_are_served_for_a_stored_report()
    {
        var id = await app.UploadAsync("valid.xml");
        var client = app.Client();
        async Task<string[]> Entries(string path)
        {
            var response = await client.GetAsync(path);
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode}");
            using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
            return zip.Entries.Select(e => e.FullName).ToArray();
        }

        Assert.NotEmpty(await Entries($"/api/Log/GetReportFile?reportId={id}"));
        Assert.NotEmpty(await Entries("/api/Log/GetCacheFiles?taxonomyId=1.0&entryPoint=" + Uri.EscapeDataString(ReportEntryPoint)));
        var info = await Entries($"/api/Log/GetTestInfo?reportId={id}");
        Assert.Contains($"reportUnidata_{id}.zip", info);
        Assert.Contains("cashe.zip", info);
        Assert.Contains($"xbrlReport_{id}.xml", info);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Log/GetReportFile?reportId=none")).StatusCode);
    }

    private const string ReportEntryPoint = "http://www.example.com/xbrl/ep/2024-01-01/ep_test.xsd";
}
