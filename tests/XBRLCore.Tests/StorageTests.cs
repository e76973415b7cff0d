/*
 * Exercises the file-backed storage classes directly in this process, under IOProvider's base
 * directory. ReportFileStorage saves a report as a body plus a separate description and reads both
 * back. EntityFileStorage stores objects by version, entry point and an optional role, and the
 * stored type also selects the entry. Each test uses a random id or version and deletes that
 * folder in finally.
 */
using System.Net;
using XBRLCoreDomain;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using Xunit;

namespace XBRLCore.Tests;

public class StorageTests
{
    [Fact]
    public async Task ReportIsStoredAsBodyAndDescriptionAndReadBack()
    {
        var storage = new ReportFileStorage();
        // A random id keeps parallel or repeated runs from meeting each other's files.
        var id = "test_" + Guid.NewGuid().ToString("N");
        var key = new UniData { Concept = "ifrs:Revenue", Period = new PeriodInstance("2024-12-31") };
        var report = new Report
        {
            Id = id,
            Identifier = "1027700000000",
            EntryPoint = "http://example.test/ep.xsd",
            TaxonomyVersion = "1.0",
            UasdComment = "uasd",
            ContextPeriod = new ContextPeriod { Instant = "2024-12-31" },
            Parameters = new() { ["refPeriodEnd"] = "2024-12-31" },
            Data = new() { [key] = new CellValue("150", "RUB", "2", null) },
        };
        try
        {
            await storage.SaveObjectAsync(report, id);

            // The body round-trip must keep the UniData key equal to the original, including its
            // PeriodInstance.
            var body = await storage.FindObjectAsync<Report>(id);
            Assert.Equal("150", Assert.Single(body.Data).Value.Value);
            Assert.Equal(key, body.Data.Keys.Single());
            Assert.Equal("2024-12-31", body.Parameters["refPeriodEnd"]);

            var descriptionFile = storage.GetFileNameWithStoredData<ReportDescription>(id);
            Assert.StartsWith(IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "reports", id), descriptionFile);
            // The description file is separate from the body and does not carry the data map.
            Assert.DoesNotContain("Datas", await File.ReadAllTextAsync(descriptionFile));
            Assert.Contains(storage.GetObjectsAsync<ReportDescription>().ToBlockingEnumerable(),
                d => d.Id == id && d.UasdComment == "uasd" && d.Identifier == "1027700000000");

            // The two readers differ on a missing id: FindObjectAsync throws BaseException with
            // 404, while GetObjectAsync returns null.
            var missing = await Assert.ThrowsAsync<BaseException>(() => storage.FindObjectAsync<Report>(id + "_none"));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Null(await storage.GetObjectAsync<ReportDescription>(id + "_none"));
        }
        finally
        {
            // Removes everything saved under the id, whether the assertions passed or not.
            await IOProvider.IO.DeleteDirectoryAsync(IOProvider.IO.Combine(storage.StoragePath, id));
        }
    }

    [Fact]
    public async Task CachedTableKeepsNewtonsoftOnlyMembersAndTypesShareKeys()
    {
        var storage = new EntityFileStorage();
        var version = "test_" + Guid.NewGuid().ToString("N");
        var table = new TreeBasedTable { Role = new Role("Label", "http://example.test/role/r1") };
        table.UniDataTemplates.Values["r1$c1$"] = new UniDataTemplate { Concept = "ifrs:Revenue", ExportKey = "k1" };
        try
        {
            await storage.SaveObjectAsync(table, version, "ep.xsd", "r1");
            // Saved as a Select iterator rather than an array, and read back below as
            // IEnumerable<Role>.
            await storage.SaveObjectAsync(new[] { table.Role }.Select(r => r), version, "ep.xsd");
            await storage.SaveObjectAsync(new Dictionary<string, string> { ["e1"] = "1" }, version, "ep.xsd");

            var read = await storage.GetObjectAsync<TreeBasedTable>(version, "ep.xsd", "r1");
            Assert.Equal("k1", read.UniDataTemplates.Values["r1$c1$"].ExportKey);
            Assert.Equal(table.Role, Assert.Single(await storage.GetObjectAsync<IEnumerable<Role>>(version, "ep.xsd")));
            Assert.Equal("1", (await storage.GetObjectAsync<Dictionary<string, string>>(version, "ep.xsd"))["e1"]);
            // The same version and entry point asked for another type gives null, so the type is
            // part of the key.
            Assert.Null(await storage.GetObjectAsync<IEnumerable<string>>(version, "ep.xsd"));
        }
        finally
        {
            await IOProvider.IO.DeleteDirectoryAsync(IOProvider.IO.Combine(storage.StoragePath, version));
        }
    }

}
