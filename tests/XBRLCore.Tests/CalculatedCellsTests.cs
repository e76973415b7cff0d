/*
 * Registers a version 3.0 copy of the test package that lists ep_calc as an entry point, creates
 * an empty report on it and posts cell updates to table T3. It then reads the table and the
 * exported XBRL back to check the AutoCalc results. Cells turns the opened table JSON into a map
 * keyed by plain open value and column id, so the assertions don't depend on generated ids. The
 * finally block deletes the report and the package whether or not the assertions pass.
 */
using System.Text;
using System.Text.Json;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>Cell updates with recalculation: T3 of ep_calc has the AutoCalc concept egc:Equity, computed by the AGC control of t3-for.xml.</summary>
[Collection("app")]
public class CalculatedCellsTests(AppFixture app)
{
    /// <summary>
    /// Version 3.0 keeps this package apart from the shared 1.0 one, so deleting it at the end
    /// leaves the other job tests their package.
    /// </summary>
    private const string Version = "3.0", EntryPoint = "http://www.example.com/xbrl/ep/2024-01-01/ep_calc.xsd", T3 = "http://www.example.com/xbrl/egc/role/T3";
    private readonly HttpClient client = app.Client();

    /// <summary>The test package with ep_calc listed in entry_point.xml (the shared version 1.0 leaves it out).</summary>
    private static byte[] CalcPackage() => AppFixture.TaxonomyZip(Version, ("META-INF/entry_point.xml", "</ArrayOfEntryPoint>",
        "<EntryPoint><NFOType>test</NFOType><ReportType>calc</ReportType><ReportPeriodType>quarter</ReportPeriodType>" +
        "<PathToXsd>../www.example.com/xbrl/ep/2024-01-01/ep_calc.xsd</PathToXsd></EntryPoint></ArrayOfEntryPoint>"));

    /// <summary>
    /// The role name is a URI, so it is escaped before it goes into the query string.
    /// </summary>
    private async Task<JsonElement> OpenAsync(string id) =>
        JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Open?reportId={id}&roleName={Uri.EscapeDataString(T3)}"))).RootElement;

    /// <summary>Cell values as "open row value|column id" -> value.</summary>
    private static Dictionary<string, string> Cells(JsonElement table) => table.GetProperty("cellValues").EnumerateArray().ToDictionary(x =>
    {
        // The row header carries the open-value id. openDimensions maps a row header id to a map
        // from open-value id to plain value, so a key reads like ORG1|<column id>. ToDictionary
        // throws on a duplicate key, so two stored values for one row and column fail the test.
        var row = x.GetProperty("key").GetProperty("row");
        return table.GetProperty("openDimensions").GetProperty(row.GetProperty("id").GetString()).GetProperty(row.GetProperty("value").GetString()).GetString()
            + "|" + x.GetProperty("key").GetProperty("column").GetProperty("id").GetString();
    }, x => x.GetProperty("value").GetProperty("value").GetString());

    /// <summary>
    /// Fails the test unless the update answers with a success status.
    /// </summary>
    private async Task UpdateAsync(string id, object update) =>
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", new StringContent(JsonSerializer.Serialize(update), Encoding.UTF8, "application/json")));

    [Fact]
    public async Task Update_recomputes_the_calculated_cell_of_the_table()
    {
        // Removes a 3.0 package left by an earlier run. The result is not checked because there
        // may be none, while Register below must succeed outright and not merely answer 409.
        await client.GetAsync($"/api/Taxonomy/Delete?taxonomyId={Version}");
        await AppFixture.OkAsync(await client.PostAsync("/api/Taxonomy/Register", AppFixture.FileForm("taxonomy", CalcPackage(), "calc.zip")));
        var id = $"test_calc_{Guid.NewGuid():N}";
        try
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in new[] { ("PredefinedId", id), ("Identifier", "7700000000"), ("EntryPoint", EntryPoint), ("ContextPeriod.Instant", "2024-12-31"), ("Parameters", "{\"refPeriodEnd\":\"2024-12-31\"}") })
                form.Add(new StringContent(value), name);
            await AppFixture.OkAsync(await client.PostAsync("/api/Document/Create", form));

            var table = await OpenAsync(id);
            var row = table.GetProperty("rows")[0].GetProperty("id").GetString();
            var columns = table.GetProperty("columns").EnumerateArray().Select(x => x.GetProperty("id").GetString()).ToArray();
            // Builds one update cell. The row key is a new open-value id, an existing one or a
            // plain value. Column indexes 0 and 1 are the inputs, and 2 holds the computed Equity.
            object Cell(string key, int column, string value) => new { Key = new { Row = new { Id = row, Value = key }, Column = new { Id = columns[column], Value = "" } }, Value = new { Value = value, UnitId = "RUB", Decimal = "0" } };

            // Two rows in one update: the control fails for each, and each gets its result.
            string added = Guid.NewGuid().ToString(), added2 = Guid.NewGuid().ToString();
            // UpdatedOpenValues gives the two new ids their plain values ORG1 and ORG2 in the same
            // request that fills their cells.
            await UpdateAsync(id, new
            {
                RoleName = T3,
                UpdatedOpenValues = new Dictionary<string, Dictionary<string, string>> { [row] = new() { [added] = "ORG1", [added2] = "ORG2" } },
                CellValues = new[] { Cell(added, 0, "1000"), Cell(added, 1, "300"), Cell(added2, 0, "777"), Cell(added2, 1, "800") }
            });
            // Reassigning table means the later openDimensions lookup sees the ids as stored.
            var cells = Cells(table = await OpenAsync(id));
            // Equity is the first input minus the second: 1000 - 300 = 700 and 777 - 800 = -23.
            Assert.Equal(("700", "-23"), (cells["ORG1|" + columns[2]], cells["ORG2|" + columns[2]]));

            // A changed input recomputes the stored result instead of adding a second one.
            var key = table.GetProperty("openDimensions").GetProperty(row).EnumerateObject().Single(x => x.Value.GetString() == "ORG1").Name;
            // Only ORG1's first input changes, addressed by its stored id: 1500 - 300 = 1200,
            // while ORG2 keeps -23.
            await UpdateAsync(id, new { RoleName = T3, CellValues = new[] { Cell(key, 0, "1500") } });
            Assert.Equal(new Dictionary<string, string> { ["ORG1|" + columns[0]] = "1500", ["ORG1|" + columns[1]] = "300", ["ORG1|" + columns[2]] = "1200",
                ["ORG2|" + columns[0]] = "777", ["ORG2|" + columns[1]] = "800", ["ORG2|" + columns[2]] = "-23" }, Cells(await OpenAsync(id)));
            // The computed facts carry the unit of their inputs.
            var xml = await AppFixture.OkAsync(await client.GetAsync($"/api/Document/GetXmlXbrlFile?reportId={id}"));
            // Two Equity facts exist at this point, one for ORG1 and one for ORG2.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(xml, "<egc:Equity[^>]*unitRef=\"RUB\"").Count);
            // A row entered by its plain value, with no open-value id behind it, is computed too.
            await UpdateAsync(id, new { RoleName = T3, CellValues = new[] { Cell("ORG3", 0, "10"), Cell("ORG3", 1, "4") } });
            // 10 - 4 = 6 for the row known only by the plain value ORG3.
            Assert.Contains(">6</egc:Equity>", await AppFixture.OkAsync(await client.GetAsync($"/api/Document/GetXmlXbrlFile?reportId={id}")));
        }
        finally
        {
            // Cleanup responses are not checked, so a failed delete does not hide the assertion
            // that failed first.
            await client.GetAsync($"/api/Document/Delete?reportId={id}");
            await client.GetAsync($"/api/Taxonomy/Delete?taxonomyId={Version}");
        }
    }
}
