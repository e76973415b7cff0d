/*
 * Drives the app started by AppFixture over HTTP through a report's life: creation or upload,
 * listing and deletion, opening tables, updates, imports and exports. Most tests upload valid.xml
 * as a fresh report on the shared 1.0 package. Its T1 table has one row and a parent column over
 * the North and South Assets columns. T2 is an open-row table with name and status columns. Cells,
 * Leaf and T1Ids turn opened table JSON into maps keyed by plain open value and leaf column id.
 * T1Cell and the local Cell helpers build update keys the other way. Each report gets a fresh id
 * because all tests share the app's storage.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>A report's life from creation or upload through open, update, import and export.</summary>
[Collection("app")]
public class ReportJobTests(AppFixture app)
{
    /// <summary>
    /// The entry point of the shared package. Create uses it, and Info is expected to report it
    /// back.
    /// </summary>
    private const string EntryPoint = "http://www.example.com/xbrl/ep/2024-01-01/ep_test.xsd";
    private const string T1 = "http://www.example.com/xbrl/eg/role/T1", T2 = "http://www.example.com/xbrl/eg/role/T2";
    private readonly HttpClient client = app.Client();

    /// <summary>
    /// A Guid per id keeps each report apart from the others in the shared storage.
    /// </summary>
    private static string NewId(string kind) => $"test_{kind}_{Guid.NewGuid():N}";
    private static StringContent Json(object body) => new(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
    private static byte[] Instance(string name = "valid.xml") => File.ReadAllBytes(AppFixture.DataPath("instances", name));

    /// <summary>
    /// Makes sure the shared package is registered first, then uploads valid.xml under the given
    /// id. The upload must answer no warnings, and the answered id is returned.
    /// </summary>
    private async Task<string> UploadAsync(string id)
    {
        await app.EnsureTaxonomyAsync();
        var form = AppFixture.FileForm("report", Instance(), "valid.xml");
        form.Add(new StringContent(id), "PredefinedId");
        form.Add(new StringContent("{\"refPeriodEnd\":\"2024-12-31\"}"), "Parameters");
        var body = JsonDocument.Parse(await AppFixture.OkAsync(await client.PostAsync("/api/Document/UploadFile", form))).RootElement;
        Assert.Equal(0, body.GetProperty("warnings").GetArrayLength());
        return body.GetProperty("id").GetString();
    }

    /// <summary>
    /// The instant parameter lets a test pass a non-ISO date to check rejection. Units maps the
    /// report's own unit THS to iso4217:RUB, which later tests read back from the stored report.
    /// </summary>
    private static MultipartFormDataContent CreateForm(string id, string instant = "2024-12-31")
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in new[] { ("PredefinedId", id), ("Identifier", "7700000000"), ("EntryPoint", EntryPoint), ("ContextPeriod.Instant", instant),
                     ("Parameters", "{\"refPeriodEnd\":\"2024-12-31\"}"), ("Units", "{\"THS\":\"iso4217:RUB\"}") })
            form.Add(new StringContent(value), name);
        return form;
    }

    /// <summary>
    /// Role names are URIs and are escaped for the query string.
    /// </summary>
    private async Task<JsonElement> OpenAsync(string id, string role) =>
        JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Open?reportId={id}&roleName={Uri.EscapeDataString(role)}"))).RootElement;

    /// <summary>Cell values of an opened table as "open row value|column id" -> value.</summary>
    private static Dictionary<string, string> Cells(JsonElement table) => table.GetProperty("cellValues").EnumerateArray().ToDictionary(x =>
    {
        // T1 cell keys nest the leaf column under its parent, so Leaf descends to the innermost
        // header before the id is read.
        var row = Leaf(x.GetProperty("key").GetProperty("row"));
        // Rows without an open dimension, as in T1, get an empty prefix, so T1 keys read as
        // |<column id>. T2 rows map their open-value id to a plain value such as ORG1.
        var open = table.GetProperty("openDimensions").TryGetProperty(row.GetProperty("id").GetString(), out var values) ? values.GetProperty(row.GetProperty("value").GetString()).GetString() : "";
        return open + "|" + Leaf(x.GetProperty("key").GetProperty("column")).GetProperty("id").GetString();
    }, x => x.GetProperty("value").GetProperty("value").GetString());

    private static string Id(JsonElement header) => header.GetProperty("id").GetString();

    /// <summary>
    /// Follows child links until none is left; a coordinate without a child is its own leaf.
    /// </summary>
    private static JsonElement Leaf(JsonElement coordinate) => coordinate.TryGetProperty("child", out var child) ? Leaf(child) : coordinate;

    /// <summary>Leaf column ids of T1 (North, South) and the row id.</summary>
    private static (string north, string south, string row) T1Ids(JsonElement table)
    {
        // columns[0] is the parent column, and its first and second children are North and South.
        var regions = table.GetProperty("columns")[0].GetProperty("children");
        return (regions[0].GetProperty("id").GetString(), regions[1].GetProperty("id").GetString(), table.GetProperty("rows")[0].GetProperty("id").GetString());
    }

    /// <summary>
    /// Builds an update cell for T1 whose key names the parent column with the region as its child.
    /// A null value clears the cell, as the update test shows.
    /// </summary>
    private static object T1Cell(JsonElement table, bool north, object value)
    {
        var (n, s, row) = T1Ids(table);
        return new { Key = new { Row = new { Id = row, Value = "" }, Column = new { Id = Id(table.GetProperty("columns")[0]), Value = "", Child = new { Id = north ? n : s, Value = "" } } }, Value = value };
    }

    /// <summary>
    /// Checks each part separately, so the failure message names the missing part along with the
    /// whole text.
    /// </summary>
    private static void Has(string text, params string[] parts)
    {
        foreach (var part in parts) Assert.True(text.Contains(part), $"'{part}' not in: {text}");
    }

    private async Task<string> ExportAsync(string id) => await AppFixture.OkAsync(await client.GetAsync($"/api/Document/GetXmlXbrlFile?reportId={id}"));

    [Fact]
    public async Task Create_makes_an_empty_report_whose_units_can_be_set()
    {
        await app.EnsureTaxonomyAsync();
        // A dotted date in ContextPeriod.Instant is expected to be rejected with 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await client.PostAsync("/api/Document/Create", CreateForm(NewId("bad"), "31.12.2024"))).StatusCode);

        var id = NewId("create");
        // Create answers with the report id as its body.
        Assert.Equal(id, await AppFixture.OkAsync(await client.PostAsync("/api/Document/Create", CreateForm(id))));
        var info = JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Info?reportId={id}"))).RootElement;
        // Version 1.0 is the shared package registered by the fixture.
        Assert.Equal(("7700000000", EntryPoint, "1.0"), (info.GetProperty("identifier").GetString(), info.GetProperty("entryPoint").GetString(), info.GetProperty("taxonomyVersion").GetString()));
        // The Units of the Create form are expected in the stored Report.json.
        Has(File.ReadAllText(StoredReport(id)), "\"Units\":{\"THS\":\"iso4217:RUB\"}");
        var table = await OpenAsync(id, T1);
        Assert.Empty(Cells(table));

        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/SetUnits?reportId={id}", Json(new { Monetary = new { Decimal = "-3", UnitId = "RUB" } })));
        // The value carries no unit or decimals, so the export is expected to show the RUB and -3
        // that SetUnits set for monetary facts.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new { RoleName = T1, CellValues = new[] { T1Cell(table, true, new { Value = "5000" }) } })));
        var xml = await ExportAsync(id);
        Has(xml, "unitRef=\"RUB\" decimals=\"-3\">5000</eg:Assets>", ">7700000000</xbrli:identifier>");
    }

    [Fact]
    public async Task Uploads_turn_an_instance_into_a_report()
    {
        // Three routes take the same instance: a multipart file, the raw body with its parameters
        // in the query, and a file path that the in-process app reads from this machine.
        var file = await UploadAsync(NewId("file"));
        // A dotted refPeriodEnd is rejected with 422, as in Create.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await client.PostAsync("/api/Document/UploadStream?refPeriodEnd=31.12.2024", new ByteArrayContent(Instance()))).StatusCode);
        var stream = await AppFixture.OkAsync(await client.PostAsync($"/api/Document/UploadStream?refPeriodEnd=2024-12-31&predefinedId={NewId("stream")}", new ByteArrayContent(Instance())));
        var form = new MultipartFormDataContent { { new StringContent(NewId("path")), "PredefinedId" } };
        var path = await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Upload?report={Uri.EscapeDataString(AppFixture.DataPath("instances", "valid.xml"))}", form));
        // Each of the three reports must export the instance's facts: both Assets values, an
        // organisation name and a status.
        foreach (var id in new[] { file, stream, path })
            Has(await ExportAsync(id), ">1000</eg:Assets>", ">250</eg:Assets>", ">ООО Ромашка</eg:OrgName>", ">eg:Closed</eg:Status>");
    }

    [Fact]
    public async Task Reports_are_listed_inspected_and_deleted()
    {
        string a = await UploadAsync(NewId("list")), b = await UploadAsync(NewId("list")), c = await UploadAsync(NewId("list"));
        Has(await AppFixture.OkAsync(await client.GetAsync("/api/Document/List")), a, b, c);
        // This identifier comes from valid.xml, not from a Create form.
        Assert.Equal("1027700000000", JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Info?reportId={a}"))).RootElement.GetProperty("identifier").GetString());
        // An empty role list answers every role, including T1 and T2.
        var roles = await AppFixture.OkAsync(await client.PostAsync($"/api/Document/RoleList?reportId={a}", Json(Array.Empty<string>())));
        Has(roles, T1, T2);
        // With LinkedRoles=true and only T2 asked for, only T2 is expected back.
        roles = await AppFixture.OkAsync(await client.PostAsync($"/api/Document/RoleList?reportId={a}&LinkedRoles=true", Json(new[] { T2 })));
        Assert.Equal(T2, Assert.Single(JsonDocument.Parse(roles).RootElement.EnumerateArray()).GetProperty("name").GetString());

        // Clear removes the values but keeps the report, so it still opens, with no cells.
        await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Clear?reportId={a}"));
        Assert.Empty(Cells(await OpenAsync(a, T1)));
        await AppFixture.OkAsync(await client.GetAsync($"/api/Document/Delete?reportId={a}"));
        // Both a second delete of the same id and Info answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Document/Delete?reportId={a}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Document/Info?reportId={a}")).StatusCode);
        // DeleteBatch takes its ids in the body of a DELETE request. b is removed, and the answer
        // lists only a, which was already gone.
        var batch = new HttpRequestMessage(HttpMethod.Delete, "/api/Document/DeleteBatch") { Content = Json(new[] { b, a }) };
        Assert.Equal($"[\"{a}\"]", await AppFixture.OkAsync(await client.SendAsync(batch)));

        var today = DateTime.Now.ToString("yyyy-MM-dd");
        // DeleteAll takes the date as yyyy-MM-dd; a value that is not a date gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync("/api/Document/DeleteAll?mask=Test&date=someday")).StatusCode);
        // With mask Nika, c is expected to survive, as the existence check then shows.
        await AppFixture.OkAsync(await client.DeleteAsync($"/api/Document/DeleteAll?mask=Nika&date={today}"));
        var existence = $"/api/Document/ExistenceCheck?packageIds={a}&packageIds={c}";
        // a is counted as neutral, not as an error, because it was deleted above.
        Assert.Equal($"{{\"existing\":[\"{c}\"],\"errors\":[],\"neutral\":[\"{a}\"]}}", await AppFixture.OkAsync(await client.GetAsync(existence)));
        // Mask Test with today's date is expected to remove c as well, leaving both ids neutral.
        await AppFixture.OkAsync(await client.DeleteAsync($"/api/Document/DeleteAll?mask=Test&date={today}"));
        Assert.Equal($"{{\"existing\":[],\"errors\":[],\"neutral\":[\"{a}\",\"{c}\"]}}", await AppFixture.OkAsync(await client.GetAsync(existence)));
    }

    [Fact]
    public async Task Open_fills_the_tables_with_the_report_values()
    {
        var id = await UploadAsync(NewId("open"));
        // First answers the first table, T1, filled with the report's values.
        var first = JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/First?reportId={id}"))).RootElement;
        var (north, south, _) = T1Ids(first);
        // valid.xml holds 1000 for North and 250 for South.
        Assert.Equal(new Dictionary<string, string> { ["|" + north] = "1000", ["|" + south] = "250" }, Cells(first));

        // Open also accepts a POST with a role list in the body.
        var t2 = JsonDocument.Parse(await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Open?reportId={id}&roleName={Uri.EscapeDataString(T2)}", Json(new[] { T2 })))).RootElement;
        string name = Id(t2.GetProperty("columns")[0]), status = Id(t2.GetProperty("columns")[1]);
        Assert.Equal(new Dictionary<string, string> { ["ORG1|" + name] = "ООО Ромашка", ["ORG1|" + status] = "eg:Active", ["ORG2|" + name] = "АО Василек", ["ORG2|" + status] = "eg:Closed" }, Cells(t2));

        // OpenRoles answers one table per requested role, with the same cells as Open.
        var opened = JsonDocument.Parse(await AppFixture.OkAsync(await client.PostAsync($"/api/Document/OpenRoles?reportId={id}", Json(new[] { T2 })))).RootElement;
        Assert.Equal(Cells(t2), Cells(Assert.Single(opened.EnumerateArray())));
        // OpenAllRoles answers T1 and T2 in that order.
        var all = JsonDocument.Parse(await AppFixture.OkAsync(await client.GetAsync($"/api/Document/OpenAllRoles?reportId={id}"))).RootElement.EnumerateArray().ToList();
        Assert.Equal(new[] { T1, T2 }, all.Select(x => x.GetProperty("role").GetProperty("name").GetString()));
        // There are 6 cells: 2 in T1 and 4 in T2 (two organisations with two columns each).
        Assert.Equal(6, all.Sum(x => Cells(x).Count));
    }

    [Fact]
    public async Task Update_stores_entered_cells_and_open_rows()
    {
        var id = await UploadAsync(NewId("update"));
        var t1 = await OpenAsync(id, T1);
        // North gets 1500 with a unit and decimals, and South gets null, which removes its value.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new
        {
            RoleName = T1, CellValues = new[] { T1Cell(t1, true, new { Value = "1500", UnitId = "RUB", Decimal = "0" }), T1Cell(t1, false, null) }
        })));
        // Only North is left after the update.
        Assert.Equal(new Dictionary<string, string> { ["|" + T1Ids(t1).north] = "1500" }, Cells(await OpenAsync(id, T1)));

        var t2 = await OpenAsync(id, T2);
        string row = Id(t2.GetProperty("rows")[0]), name = Id(t2.GetProperty("columns")[0]), status = Id(t2.GetProperty("columns")[1]);
        // The open-value id whose plain value is ORG2, which the update below renames.
        var org2 = t2.GetProperty("openDimensions").GetProperty(row).EnumerateObject().Single(x => x.Value.GetString() == "ORG2").Name;
        // A new open-value id for a row that does not exist yet.
        var added = Guid.NewGuid().ToString();
        object Cell(string column, string value) => new { Key = new { Row = new { Id = row, Value = added }, Column = new { Id = column, Value = "" } }, Value = new { Value = value } };
        // In one update, ORG2 is renamed ORG9 and keeps its facts, and the new id is named ORG3
        // and given two cells.
        var update = new
        {
            RoleName = T2,
            UpdatedOpenValues = new Dictionary<string, Dictionary<string, string>> { [row] = new() { [org2] = "ORG9", [added] = "ORG3" } },
            CellValues = new[] { Cell(name, "ООО Новая"), Cell(status, "eg:Active") }
        };
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(update)));
        Assert.Equal(new Dictionary<string, string>
        {
            ["ORG1|" + name] = "ООО Ромашка", ["ORG1|" + status] = "eg:Active", ["ORG9|" + name] = "АО Василек", ["ORG9|" + status] = "eg:Closed",
            ["ORG3|" + name] = "ООО Новая", ["ORG3|" + status] = "eg:Active"
        }, Cells(await OpenAsync(id, T2)));

        // An open-value map under an empty row id is expected to be answered with 415.
        var empty = new { RoleName = T2, UpdatedOpenValues = new Dictionary<string, Dictionary<string, string>> { [""] = new() { [added] = "ORG4" } } };
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await client.PostAsync($"/api/Document/Update?reportId={id}", Json(empty))).StatusCode);

        // The production log masks the values of an update body, also one without open values or with a cleared cell.
        Environment.SetEnvironmentVariable("ZONE_TYPE", "Prod");
        try
        {
            await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new { RoleName = T1, CellValues = new[] { T1Cell(t1, true, null) } })));
        }
        finally
        {
            // The variable is reset so later requests in this process do not run with it.
            Environment.SetEnvironmentVariable("ZONE_TYPE", null);
        }
        // North is cleared by the null value above and South was cleared earlier, so T1 has no
        // cells.
        Assert.Empty(Cells(await OpenAsync(id, T1)));
    }

    /// <summary>
    /// The app runs from the test binary folder, so its stored report is expected under
    /// reports/&lt;id&gt;/Report.json there.
    /// </summary>
    private static string StoredReport(string id) => Path.Combine(AppContext.BaseDirectory, "reports", id, "Report.json");

    [Fact]
    public async Task Imports_bring_facts_into_the_target()
    {
        await app.EnsureTaxonomyAsync();
        var target = NewId("target");
        // The empty report that the imports below fill.
        await AppFixture.OkAsync(await client.PostAsync("/api/Document/Create", CreateForm(target)));
        var form = AppFixture.FileForm("ImportedReport", Instance(), "valid.xml");
        // Rewrite and CheckBelonging are sent as form fields; a successful import answers an empty
        // JSON array.
        foreach (var (field, value) in new[] { ("ReportId", target), ("Rewrite", "true"), ("CheckBelonging", "true") })
            form.Add(new StringContent(value), field);
        Assert.Equal("[]", await AppFixture.OkAsync(await client.PostAsync("/api/Document/Import", form)));
        var (north, south, _) = T1Ids(await OpenAsync(target, T1));
        Assert.Equal(new Dictionary<string, string> { ["|" + north] = "1000", ["|" + south] = "250" }, Cells(await OpenAsync(target, T1)));

        // The same instance with the North value changed from 1000 to 7.
        var changed = Encoding.UTF8.GetString(Instance()).Replace(">1000<", ">7<");
        // With rewrite=true the imported 7 replaces 1000.
        Assert.Equal("[]", await AppFixture.OkAsync(await client.PostAsync($"/api/Document/ImportStream?reportId={target}&rewrite=true", new StringContent(changed))));
        Assert.Equal("7", Cells(await OpenAsync(target, T1))["|" + north]);
        // A fact on an open row entered by its plain value, with no open-value id behind it, stays through an import.
        var t2 = await OpenAsync(target, T2);
        var org3 = new { Key = new { Row = new { Id = Id(t2.GetProperty("rows")[0]), Value = "ORG3" }, Column = new { Id = Id(t2.GetProperty("columns")[0]), Value = "" } }, Value = new { Value = "ООО Новая" } };
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={target}", Json(new { RoleName = T2, CellValues = new[] { org3 } })));
        // A second import of the same text is expected to keep the ORG3 name entered in between.
        Assert.Equal("[]", await AppFixture.OkAsync(await client.PostAsync($"/api/Document/ImportStream?reportId={target}&rewrite=true", new StringContent(changed))));
        Has(await ExportAsync(target), ">ООО Новая</eg:OrgName>", ">7</eg:Assets>");

        var source = await UploadAsync(NewId("source"));
        // Each action imports the source report into a new empty one, and the result must carry
        // both Assets values.
        foreach (var action in new[] { "ImportReports", "Сonsolidated", "Summary" })
        {
            var into = NewId(action.ToLowerInvariant());
            await AppFixture.OkAsync(await client.PostAsync("/api/Document/Create", CreateForm(into)));
            Assert.Equal("[]", await AppFixture.OkAsync(await client.PostAsync($"/api/Document/{action}?reportId={into}", Json(new[] { source }))));
            Has(await ExportAsync(into), ">1000</eg:Assets>", ">250</eg:Assets>");
        }

        // The stored units are expected to keep THS from Create and add MLN, while the RUB entry
        // with value x does not appear.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/ImportUnits?reportId={target}&rewrite=true", Json(new Dictionary<string, string> { ["RUB"] = "x", ["MLN"] = "iso4217:RUB" })));
        Has(File.ReadAllText(StoredReport(target)), "\"Units\":{\"THS\":\"iso4217:RUB\",\"MLN\":\"iso4217:RUB\"}");
    }

    [Fact]
    public async Task Export_writes_the_report_as_XBRL()
    {
        var id = await UploadAsync(NewId("export"));
        var t1 = await OpenAsync(id, T1);
        // Declares THS for this report so South can use it.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/ImportUnits?reportId={id}&rewrite=true", Json(new Dictionary<string, string> { ["THS"] = "iso4217:RUB" })));
        // North takes USD, which is not among the report's units, and South takes THS.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new { RoleName = T1, CellValues = new[] { T1Cell(t1, true, new { Value = "4321", UnitId = "USD" }), T1Cell(t1, false, new { Value = "250", UnitId = "THS" }) } })));
        var xml = System.Xml.Linq.XDocument.Parse(await ExportAsync(id));
        // Every unit a fact refers to is declared: USD from the units catalogue, THS from the report's own units.
        Assert.Equal(new[] { "THS=iso4217:RUB", "USD=iso4217:USD" }, xml.Root.Elements().Where(x => x.Name.LocalName == "unit").Select(x => x.Attribute("id").Value + "=" + x.Value).Order());
        // The Assets facts keep North-then-South order, each with its own unit.
        Assert.Equal(new[] { "USD", "THS" }, xml.Root.Elements().Where(x => x.Name.LocalName == "Assets").Select(x => x.Attribute("unitRef")?.Value));
        // All facts in the eg namespace in document order: two Assets values, then name and status
        // for each organisation.
        Assert.Equal(new[] { "4321", "250", "ООО Ромашка", "eg:Active", "АО Василек", "eg:Closed" }, xml.Root.Elements().Where(x => x.Name.NamespaceName == "http://www.example.com/xbrl/eg").Select(x => x.Value));
        // An unknown id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Document/GetXmlXbrlFile?reportId={NewId("none")}")).StatusCode);

        // Exports every report matching mask Test and today's date as one zip.
        var all = $"/api/Document/GetAllXmlXbrlFiles?mask=Test&date={DateTime.Now:yyyy-MM-dd}";
        // Checks the status and that this test's report is in the zip with its North value, then
        // returns the zip for further checks.
        async Task<ZipArchive> ZipAsync(HttpStatusCode expected)
        {
            var response = await client.GetAsync(all);
            Assert.Equal(expected, response.StatusCode);
            // The body is buffered in memory so the archive can still be read after the response
            // is done.
            var zip = new ZipArchive(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
            using var reader = new StreamReader(zip.GetEntry(id + ".xml").Open());
            Has(reader.ReadToEnd(), ">4321</eg:Assets>");
            return zip;
        }
        await ZipAsync(HttpStatusCode.OK);
        // A report whose Report.json is removed cannot be exported.
        var broken = await UploadAsync(NewId("broken"));
        File.Delete(StoredReport(broken));
        try
        {
            // The zip is still answered, with 207, and holds this test's report but no entry for
            // the broken one.
            Assert.Null((await ZipAsync(HttpStatusCode.MultiStatus)).GetEntry(broken + ".xml"));
        }
        finally
        {
            // Deletes the broken report whether or not the check passed.
            await client.GetAsync($"/api/Document/Delete?reportId={broken}");
        }
    }

    [Fact]
    public async Task MatrixExport_holds_the_entered_values()
    {
        var id = await UploadAsync(NewId("matrix"));
        var t1 = await OpenAsync(id, T1);
        // A fractional value, used to show the decimal separator in the matrix.
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new { RoleName = T1, CellValues = new[] { T1Cell(t1, true, new { Value = "1500.5" }) } })));
        // An open row entered by its plain value, which has no open-value id behind it.
        var t2 = await OpenAsync(id, T2);
        object Org3(int column, string value) => new { Key = new { Row = new { Id = Id(t2.GetProperty("rows")[0]), Value = "ORG3" }, Column = new { Id = Id(t2.GetProperty("columns")[column]), Value = "" } }, Value = new { Value = value } };
        await AppFixture.OkAsync(await client.PostAsync($"/api/Document/Update?reportId={id}", Json(new { RoleName = T2, CellValues = new[] { Org3(0, "ООО Новая"), Org3(1, "eg:Active") } })));
        // Each body string names a group of table parts, and the answer has one property per
        // string. Here the decimal separator is a comma.
        var matrix = await AppFixture.OkAsync(await client.PostAsync($"/api/Document/MatrixExport?reportId={id}&decimalSeparator=,", Json(new[] { "T1:1-1:1 T1:1-2:1", "T2:1:1N T2:2:1N" })));
        var sheets = JsonDocument.Parse(matrix).RootElement;
        // Expects a single sheet per group and joins the key values and then the cell values of
        // each row with spaces.
        List<string> Rows(string concatenation) => Assert.Single(sheets.GetProperty(concatenation).EnumerateArray()).GetProperty("Value").EnumerateArray()
            .Select(row => string.Join(" ", row.GetProperty("Key").EnumerateArray().Concat(row.GetProperty("Value").EnumerateArray()).Select(x => x.GetProperty("Value").GetString()))).ToList();
        // 1500.5 comes back as 1500,5, with South's 250 beside it.
        Assert.Equal(new[] { "1500,5 250" }, Rows("T1:1-1:1 T1:1-2:1"));
        // The status column shows the status labels rather than the eg: names, and ORG3, entered
        // by its plain value, appears as a row.
        Assert.Equal(new[] { "ORG1 ООО Ромашка Действующая", "ORG2 АО Василек Ликвидирована", "ORG3 ООО Новая Действующая" }, Rows("T2:1:1N T2:2:1N"));
        // A semicolon as decimal separator is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"/api/Document/MatrixExport?reportId={id}&decimalSeparator=;", Json(new[] { "T1:1-1:1" }))).StatusCode);
    }
}
