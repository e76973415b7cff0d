/*
 * Drives the taxonomy, entry point, parameter and XPath endpoints of the shared app fixture over
 * HTTP. Small helpers parse a response as JSON, assert a status with the body in the failure
 * message, build zip packages in memory and post them to Register. Most tests first call
 * EnsureTaxonomyAsync so package 1.0 exists. Tests that register 2.0, 2.1 or 2.2 delete them
 * again. delete_taxonomy_and_caches backs up the Cache folder and restores it afterwards.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>Taxonomy intake, listing, deletion, XSD store, table structure and parameters.</summary>
[Collection("app")]
public class TaxonomyJobTests(AppFixture app)
{
    private const string Ep = "http://www.example.com/xbrl/ep/2024-01-01/ep_test.xsd";
    private const string ShortEp = "http://www.example.com/xbrl/ep/2024-01-01/ep_short.xsd";
    /// <summary>
    /// Role names are this prefix plus the table code, e.g. Role + "T1".
    /// </summary>
    private const string Role = "http://www.example.com/xbrl/eg/role/";

    /// <summary>
    /// Parses the text returned by AppFixture.OkAsync into a JsonNode for indexing by property
    /// name.
    /// </summary>
    private static async Task<JsonNode> Json(HttpResponseMessage response) => JsonNode.Parse(await AppFixture.OkAsync(response));

    /// <summary>
    /// Puts the actual numeric status and the body into the failure message instead of just two
    /// enum names.
    /// </summary>
    private static async Task Status(HttpStatusCode expected, Task<HttpResponseMessage> call)
    {
        var response = await call;
        Assert.True(expected == response.StatusCode, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
    }

    /// <summary>
    /// Builds a zip in memory from name and text pairs; a null text makes an empty entry, used for
    /// folder entries ending in '/'.
    /// </summary>
    private static byte[] Zip(params (string Name, string Text)[] entries)
    {
        using var ms = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed, and disposal must come
        // before ToArray because that is when the archive is written out.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (name, text) in entries)
            {
                var entry = zip.CreateEntry(name);
                if (text != null) { using var w = new StreamWriter(entry.Open()); w.Write(text); }
            }
        return ms.ToArray();
    }

    /// <summary>
    /// The query is appended raw, e.g. "?taxonomyHash=h1".
    /// </summary>
    private Task<HttpResponseMessage> Register(byte[] zip, string query = "") =>
        app.Client().PostAsync("/api/Taxonomy/Register" + query, AppFixture.FileForm("taxonomy", zip, "taxonomy.zip"));

    [Fact]
    public async Task register_conflict_update_and_bad_archives()
    {
        var client = app.Client();
        // Registering returns the description read from the package, plus the hash passed in the
        // query.
        var registered = await Json(await Register(AppFixture.TaxonomyZip("2.1"), "?taxonomyHash=h1"));
        Assert.Equal("2.1", (string)registered["version"]);
        Assert.Equal("Тестовая таксономия", (string)registered["comments"]);
        Assert.Equal("2030-12-31T00:00:00", (string)registered["dateEnd"]);
        Assert.Equal("h1", (string)registered["taxonomyHash"]);
        // Registering an existing version again is refused with 409.
        await Status(HttpStatusCode.Conflict, Register(AppFixture.TaxonomyZip("2.1")));

        // Update overwrites 2.1. No hash was sent, so the stored hash becomes null, as the next
        // line checks.
        await Status(HttpStatusCode.OK, client.PostAsync("/api/Taxonomy/Update", AppFixture.FileForm("taxonomy", AppFixture.TaxonomyZip("2.1"), "t.zip")));
        Assert.Null((string)(await Json(await client.GetAsync("/api/Taxonomy/Info?taxonomyId=2.1")))["taxonomyHash"]);
        // Update of a version that is not registered gives 404.
        await Status(HttpStatusCode.NotFound, client.PostAsync("/api/Taxonomy/Update", AppFixture.FileForm("taxonomy", AppFixture.TaxonomyZip("9.1"), "t.zip")));
        await Status(HttpStatusCode.OK, client.GetAsync("/api/Taxonomy/Delete?taxonomyId=2.1"));

        // Only META-INF has a folder entry of its own; the other folders are made while unpacking.
        byte[] sparse;
        // Keeps every file entry but only the pkg/META-INF/ folder entry. For example, "pkg/" is
        // dropped while its files stay, and registration must still succeed.
        using (var full = new ZipArchive(new MemoryStream(AppFixture.TaxonomyZip("2.2"))))
            sparse = Zip(full.Entries.Where(e => !e.FullName.EndsWith('/') || e.FullName == "pkg/META-INF/")
                .Select(e => (e.FullName, e.FullName.EndsWith('/') ? null : new StreamReader(e.Open()).ReadToEnd())).ToArray());
        await Status(HttpStatusCode.OK, Register(sparse));
        await Status(HttpStatusCode.OK, client.GetAsync("/api/Taxonomy/Delete?taxonomyId=2.2"));

        // A package without description.xml fails inside ReadTaxonomyDescription, which maps to 500;
        // a zip with neither META-INF nor an XSD is refused by the XSD branch with 400.
        await Status(HttpStatusCode.InternalServerError, Register(Zip(("pkg/", null), ("pkg/META-INF/", null), ("pkg/META-INF/catalog.xml", "<c/>"))));
        // A zip with neither META-INF nor an XSD gives 400.
        await Status(HttpStatusCode.BadRequest, Register(Zip(("readme.txt", "x"))));
    }

    [Fact]
    public async Task list_info_download_and_description_by_entry_point()
    {
        await app.EnsureTaxonomyAsync();
        var client = app.Client();
        var list = (await Json(await client.GetAsync("/api/Taxonomy/List"))).AsArray();
        Assert.Contains(list, d => (string)d["version"] == "1.0");
        var info = await Json(await client.GetAsync("/api/Taxonomy/Info?taxonomyId=1.0"));
        Assert.Equal("2024-01-01T00:00:00", (string)info["dateBegin"]);
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/Info?taxonomyId=9.9"));

        var download = await client.GetAsync("/api/Taxonomy/Download?taxonomyId=1.0");
        // The download is named after the version, and its entries sit at the root with no pkg/
        // prefix.
        Assert.Equal("1.0.zip", download.Content.Headers.ContentDisposition.FileName);
        using var zip = new ZipArchive(await download.Content.ReadAsStreamAsync());
        Assert.Contains(zip.Entries, e => e.FullName == "META-INF/description.xml");
        Assert.Contains(zip.Entries, e => e.FullName == "www.example.com/xbrl/eg/tab/t1-rend.xml");

        var byEp = await Json(await client.GetAsync("/api/Taxonomy/TaxonomyDescriptionByEntryPoint?entryPoint=" + Ep));
        Assert.Equal("1.0", (string)byEp["version"]);
        // An entry point found in no registered taxonomy gives 404.
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/TaxonomyDescriptionByEntryPoint?entryPoint=http://www.example.com/none.xsd"));
    }

    [Fact]
    public async Task entry_points_and_their_tree()
    {
        await app.EnsureTaxonomyAsync();
        var client = app.Client();
        var eps = (await Json(await client.GetAsync("/api/Taxonomy/EntryPoints?taxonomyId=1.0"))).AsArray();
        Assert.Equal(new[] { "www.example.com/xbrl/ep/2024-01-01/ep_test.xsd", "www.example.com/xbrl/ep/2024-01-01/ep_short.xsd" },
            eps.Select(e => (string)e["entryPoint"]));
        Assert.Equal("Полный отчет", (string)eps[0]["typeRus"]);

        var tree = (await Json(await client.GetAsync("/api/Taxonomy/EntryPointExtended?taxonomyId=1.0"))).AsArray();
        // Both entry points fall under one organisation group, with report types full and short.
        var group = Assert.Single(tree);
        Assert.Equal("Тестовая организация", (string)group["name"]);
        Assert.Equal(new[] { "full", "short" }, group["reportTypes"].AsArray().Select(t => (string)t["id"]));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/EntryPoints?taxonomyId=9.9"));
    }

    [Fact]
    public async Task delete_taxonomy_and_caches()
    {
        await app.EnsureTaxonomyAsync();
        var client = app.Client();
        await Json(await Register(AppFixture.TaxonomyZip("2.0")));
        await Status(HttpStatusCode.OK, client.GetAsync("/api/Taxonomy/DeleteCache?taxonomyId=2.0"));
        await Status(HttpStatusCode.OK, client.GetAsync("/api/Taxonomy/Delete?taxonomyId=2.0"));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/Info?taxonomyId=2.0"));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/Download?taxonomyId=2.0"));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/Delete?taxonomyId=2.0"));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Taxonomy/DeleteCache?taxonomyId=2.0"));

        // A rebuilt cache gets new header ids, so the cache the other suites' reports refer to is put back.
        var cache = Path.Combine(AppContext.BaseDirectory, "Cache");
        // A GUID-named temp folder keeps concurrent runs from sharing a backup.
        var backup = Path.Combine(Path.GetTempPath(), "taxjobs-cache-" + Guid.NewGuid());
        // The copy is taken before DeleteAllCache removes the folder.
        CopyDir(cache, backup);
        try
        {
            await Status(HttpStatusCode.OK, client.GetAsync("/api/Taxonomy/DeleteAllCache"));
            // After the whole Cache folder is gone, the cache archive endpoint answers 404.
            Assert.False(Directory.Exists(cache));
            await Status(HttpStatusCode.NotFound, client.GetAsync("/api/Log/GetAllCacheFiles"));
        }
        finally
        {
            // Overwrites on copy, so the restored files replace anything rebuilt while the test
            // ran.
            CopyDir(backup, cache);
            Directory.Delete(backup, true);
        }
    }

    /// <summary>
    /// Recursive copy that overwrites existing files; only files are walked, so empty folders are
    /// not reproduced. A missing source makes Directory.GetFiles throw.
    /// </summary>
    private static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    [Fact]
    public async Task xsd_zip_goes_to_xsd_tax_and_is_served_by_entry_point()
    {
        var xsd = File.ReadAllText(AppFixture.DataPath("taxonomy", "www.example.com", "xbrl", "ep", "2024-01-01", "ep_test.xsd"));
        // A zip holding a single XSD with no META-INF is taken by the XSD branch, and the response
        // names the stored file.
        var loaded = await Register(Zip(("ep_test.xsd", xsd)));
        Assert.Contains("ep_test.xsd", await loaded.Content.ReadAsStringAsync());

        var client = app.Client();
        var file = await client.GetAsync("/api/EntryPoint/GetXsdTax?entryPoint=" + Ep);
        // The served file must match the uploaded XSD text exactly.
        Assert.Equal(xsd, await file.Content.ReadAsStringAsync());
        var report = await app.UploadAsync("valid.xml");
        // The same XSD is reached through a stored report, via the entry point of the uploaded
        // instance.
        Assert.Equal(xsd, await client.GetStringAsync($"/api/Document/GetXsdTax?reportId={report}"));
        // A different date folder gives 404, and so does the file name with no folder path.
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/EntryPoint/GetXsdTax?entryPoint=http://www.example.com/xbrl/ep/2023-01-01/ep_test.xsd"));
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/EntryPoint/GetXsdTax?entryPoint=http://www.example.com/ep_test.xsd"));
    }

    [Fact]
    public async Task roles_tables_and_global_parameters()
    {
        await app.EnsureTaxonomyAsync();
        var client = app.Client();
        var roles = (await Json(await client.GetAsync("/api/EntryPoint/Roles?entryPoint=" + Ep))).AsArray();
        // Roles come in the order T1, T2, with their Russian labels.
        Assert.Equal(new[] { Role + "T1", Role + "T2" }, roles.Select(r => (string)r["name"]));
        Assert.Equal(new[] { "Таблица 1. Активы по регионам", "Таблица 2. Реестр организаций" }, roles.Select(r => (string)r["label"]));
        // The short entry point carries only one role.
        Assert.Single((await Json(await client.GetAsync("/api/EntryPoint/Roles?entryPoint=" + ShortEp))).AsArray());
        await Status(HttpStatusCode.NotFound, client.GetAsync("/api/EntryPoint/Roles?entryPoint=http://www.example.com/none.xsd"));

        // The T1 structure is built for the period given by the Instant query value.
        var t1 = await Json(await client.GetAsync($"/api/EntryPoint/StructureTable?entryPoint={Ep}&roleName={Role}T1&Instant=2024-12-31"));
        var region = Assert.Single(t1["columns"].AsArray());
        Assert.Equal("Регионы", (string)region["label"]);
        Assert.Equal(new[] { "Регион - Север", "Регион - Юг" }, region["children"].AsArray().Select(c => (string)c["label"]));
        Assert.Equal("Активы", (string)t1["rows"][0]["label"]);
        Assert.Equal("Monetary", (string)t1["rows"][0]["constraint"]["inputType"]);
        // An unknown role of a known entry point gives 404.
        await Status(HttpStatusCode.NotFound, client.GetAsync($"/api/EntryPoint/StructureTable?entryPoint={Ep}&roleName={Role}T9"));

        var tables = (await Json(await client.GetAsync("/api/EntryPoint/StructureTables?entryPoint=" + Ep))).AsArray();
        // Index 1 relies on the tables coming in the same order as the roles, T1 then T2.
        var t2 = tables[1];
        Assert.Equal(new[] { "Наименование организации", "Статус организации" }, t2["columns"].AsArray().Select(c => (string)c["label"]));
        Assert.Equal(new[] { "Действующая", "Ликвидирована" }, t2["enums"]["StatusDomain"].AsArray().Select(e => (string)e["label"]));
        Assert.True((bool)t2["rows"][0]["isOpenNode"]);
        // An open row carries a pattern restriction in its constraint.
        Assert.Equal("[A-Z0-9]{1,10}", (string)t2["rows"][0]["constraint"]["restrictions"]["Pattern"]);

        var ut = await Json(await client.GetAsync($"/api/EntryPoint/StructureTablesWithUT?entryPoint={Ep}&periodEnd=2024-12-31"));
        // Each cell template of T1 is one assets fact, split by a North or South member.
        var cells = ut[Role + "T1"]["uniDataTemplates"].AsObject().Select(c => c.Value).ToList();
        Assert.Equal(2, cells.Count);
        Assert.All(cells, c => Assert.Equal("eg:Assets", (string)c["concept"]));
        Assert.Equal(new[] { "eg:North", "eg:South" }, cells.Select(c => (string)c["explicitMembers"][0]["value"]["name"]));
        Assert.StartsWith("2024-12-31", (string)cells[0]["period"]["instant"]);
        Assert.Equal(2, ut[Role + "T2"]["uniDataTemplates"].AsObject().Count);

        var globals = await Json(await client.GetAsync("/api/EntryPoint/GlobalParameters?entryPoint=" + Ep));
        // Only refPeriodEnd is reported as a global parameter of this entry point.
        Assert.Equal("[\"refPeriodEnd\"]", globals.ToJsonString());
    }

    [Fact]
    public async Task parameters_expressions_and_xpath()
    {
        await app.EnsureTaxonomyAsync();
        var client = app.Client();
        var parameters = (await Json(await client.GetAsync("/api/Parameter/GlobalParameters?taxonomyId=1.0"))).AsArray();
        // The order and the required flags follow the package's parameter list; only refPeriodEnd
        // is required.
        Assert.Equal(new[] { "refPeriodEnd", "RegStartDurYear", "entityScheme" }, parameters.Select(p => (string)p["name"]));
        Assert.Equal("xs:date('2024-12-31')", (string)parameters[0]["select"]);
        Assert.Equal(new[] { true, false, false }, parameters.Select(p => (bool)p["isRequired"]));
        // A taxonomy id containing a relative path gives 400.
        await Status(HttpStatusCode.BadRequest, client.GetAsync("/api/Parameter/GlobalParameters?taxonomyId=../x"));

        // The expression ids are GUIDs made while parsing; the cache archive holds them.
        var cache = await client.GetAsync("/api/Log/GetAllCacheFiles");
        Assert.Equal(HttpStatusCode.OK, cache.StatusCode);
        using var zip = new ZipArchive(await cache.Content.ReadAsStreamAsync());
        // The cached Dictionary(String,String).json under the ep_test.xsd folder maps the
        // generated expression ids to their text. The id whose text is "$par:refPeriodEnd" is
        // picked out from it.
        var stored = JsonNode.Parse(zip.Entries.First(e => e.FullName.EndsWith("ep_test.xsd/Dictionary(String,String).json")).Open()).AsObject();
        var id = stored.First(x => (string)x.Value == "$par:refPeriodEnd").Key;
        // Evaluating that id with the package defaults yields 2024-12-31, the default select
        // xs:date('2024-12-31').
        var values = (await Json(await client.GetAsync($"/api/Parameter/EvaluateExpressions?taxonomyId=1.0&entryPoint={Ep}&expressions={id}"))).AsArray();
        Assert.Equal("2024-12-31", (string)Assert.Single(values)["value"]);
        // An expression id absent from the cache gives 404.
        await Status(HttpStatusCode.NotFound, client.GetAsync($"/api/Parameter/EvaluateExpressions?taxonomyId=1.0&entryPoint={Ep}&expressions=unknown"));

        // The request overrides refPeriodEnd with 2025-06-30, and the results are keyed by
        // expression text. RegStartDurYear follows the new value, giving 2025-01-01, and
        // year-from-date gives 2025.
        var xpath = await Json(await client.PostAsJsonAsync("/api/XPath/Evaluate", new
        {
            TaxonomyId = "1.0",
            Parameters = new[] { new KeyValuePair<string, string>("refPeriodEnd", "2025-06-30") },
            Xpath = new[] { "$par:RegStartDurYear", "string($par:entityScheme)", "year-from-date($par:refPeriodEnd)", "string($par:refPeriodEnd)" },
        }));
        Assert.Equal("2025", (string)xpath["year-from-date($par:refPeriodEnd)"]);
        Assert.Equal("2025-06-30", (string)xpath["string($par:refPeriodEnd)"]);
        Assert.Equal("2025-01-01", (string)xpath["$par:RegStartDurYear"]);
        Assert.Equal("http://www.example.com/id", (string)xpath["string($par:entityScheme)"]);
    }
}
