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
}
