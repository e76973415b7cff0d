using System.Net;
using System.Text.Json;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>Validation of instances and stored reports with the formula linkbase of the test package.</summary>
[Collection("app")]
public class ValidationJobTests(AppFixture app)
{
    private async Task<(HttpStatusCode code, JsonElement body)> ValidateFileAsync(string instance, string flags = "")
    {
        await app.EnsureTaxonomyAsync();
        var bytes = File.ReadAllBytes(AppFixture.DataPath("instances", instance));
        var response = await app.Client().PostAsync("/api/Document/ValidateFile" + flags, AppFixture.FileForm("report", bytes, instance));
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    [Fact]
    public async Task Instances_validate_against_the_value_and_existence_assertions()
    {
        // va_other_numeric takes the facts outside a complemented orFilter of OrgName and Status: only numbers.
        // va_assets_simple_unit: a simple unit such as RUB has no unit-denominator.
        // va_no_kind_north fails any fact it gets: KindAxis defaults to North, a member of RegionAxis only, so none is taken.
        // ea_item_exists finds facts through a non-strict substitution group filter of xbrli:item.
        // ea_year_end_exists finds facts through a period filter whose test reads the context's xbrli:instant.
        // ea_north_exists names the dimension and member under another prefix than the instance's.
        var (code, body) = await ValidateFileAsync("valid.xml");
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal(0, body.GetArrayLength());

        // Its c_north Assets carries precision="4", which va_assets_precision compares as an integer.
        (code, body) = await ValidateFileAsync("value-assertion-fails.xml");
        Assert.Equal(HttpStatusCode.OK, code);
        var error = Assert.Single(body.EnumerateArray());
        Assert.Equal("va_assets_nonneg", error.GetProperty("id").GetString());
        Assert.False(error.GetProperty("isSatisfied").GetBoolean());
        Assert.Equal("Активы не могут быть отрицательными: -250", error.GetProperty("messages")[0].GetProperty("taxonomyMessageString").GetString());
        var variable = Assert.Single(error.GetProperty("variables").EnumerateArray());
        Assert.Equal("a", variable.GetProperty("name").GetString());
        Assert.Equal("-250", variable.GetProperty("value").GetString());

        (_, body) = await ValidateFileAsync("value-assertion-fails.xml", "?hideVariable=true");
        Assert.False(Assert.Single(body.EnumerateArray()).TryGetProperty("variables", out _));

        // The obsolete Validate reads the instance from a server path.
        var path = Uri.EscapeDataString(AppFixture.DataPath("instances", "existence-assertion-fails.xml"));
        body = JsonDocument.Parse(await app.Client().GetStringAsync("/api/Document/Validate?fileName=" + path)).RootElement;
        Assert.Equal("ea_orgname_exists", Assert.Single(body.EnumerateArray()).GetProperty("id").GetString());
    }

    [Fact]
    public async Task Stored_reports_validate_by_id()
    {
        var client = app.Client();
        var valid = await app.UploadAsync("valid.xml");
        var response = await client.GetAsync($"/api/Document/ValidateById?reportId={valid}");
        Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/Document/ValidateReportById?reportId={valid}")).StatusCode);

        var broken = await app.UploadAsync("value-assertion-fails.xml");
        response = await client.GetAsync($"/api/Document/ValidateReportById?reportId={broken}");
        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
        Assert.Contains("va_assets_nonneg", await response.Content.ReadAsStringAsync());
    }
}
