using System.IO.Compression;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>The real program, started once for the job tests, with the token and a local probe address.</summary>
public sealed class AppFixture : IDisposable
{
    public const string Token = "test-token";
    public WebApplicationFactory<Program> Factory { get; }

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("AuthorizationToken", Token);
        Environment.SetEnvironmentVariable("OUTBOUND_PROBE_ADDRESS", "127.0.0.1");
        Factory = new WebApplicationFactory<Program>();
    }

    public HttpClient Client(bool withToken = true)
    {
        var client = Factory.CreateClient();
        if (withToken) client.DefaultRequestHeaders.Add("AuthorizationToken", Token);
        return client;
    }

    public static string DataPath(params string[] parts)
        => Path.Combine(new[] { RepoRoot(), "tests", "data" }.Concat(parts).ToArray());

    /// <summary>The checkout above the test binary, else the one this source file was compiled from.</summary>
    public static string RepoRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "tests", "data"))) return dir.FullName;
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
    }

    /// <summary>
    /// The test package zipped the way the intake reads it: one root folder, directory entries first;
    /// a version replaces 1.0 in description.xml, and each edit replaces text in the file it names.
    /// </summary>
    public static byte[] TaxonomyZip(string version = null, params (string File, string From, string To)[] edits)
    {
        if (version != null) edits = [.. edits, ("META-INF/description.xml", "<Version>1.0</Version>", $"<Version>{version}</Version>")];
        var root = DataPath("taxonomy");
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            zip.CreateEntry("pkg/");
            foreach (var d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                zip.CreateEntry("pkg/" + Path.GetRelativePath(root, d).Replace('\\', '/') + "/");
            foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                var name = "pkg/" + Path.GetRelativePath(root, f).Replace('\\', '/');
                var fileEdits = edits.Where(e => name.EndsWith(e.File)).ToList();
                if (fileEdits.Count > 0)
                {
                    using var w = new StreamWriter(zip.CreateEntry(name).Open());
                    w.Write(fileEdits.Aggregate(File.ReadAllText(f), (text, e) => text.Replace(e.From, e.To)));
                }
                else zip.CreateEntryFromFile(f, name);
            }
        }
        return ms.ToArray();
    }

    /// <summary>The body of a successful response; a failure shows the request, status and body.</summary>
    public static async Task<string> OkAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage.RequestUri}: {(int)response.StatusCode} {text}");
        return text;
    }

    public static MultipartFormDataContent FileForm(string field, byte[] content, string fileName)
    {
        var form = new MultipartFormDataContent();
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(file, field, fileName);
        return form;
    }

    private Task registered;

    /// <summary>Registers the test package (version 1.0) once for all job tests; a 409 means it is already there.</summary>
    public Task EnsureTaxonomyAsync() => registered ??= RegisterAsync();

    private async Task RegisterAsync()
    {
        var response = await Client().PostAsync("/api/Taxonomy/Register", FileForm("taxonomy", TaxonomyZip(), "taxonomy.zip"));
        Assert.True(response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.Conflict,
            await response.Content.ReadAsStringAsync());
    }

    /// <summary>Uploads an instance from tests/data/instances as a new report and returns its id.</summary>
    public async Task<string> UploadAsync(string instance)
    {
        await EnsureTaxonomyAsync();
        return await UploadAsync(Client(), instance, "job_" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Uploads an instance from tests/data/instances as the report with the given id and returns the id answered.</summary>
    public static async Task<string> UploadAsync(HttpClient client, string instance, string id)
    {
        var form = FileForm("report", File.ReadAllBytes(DataPath("instances", instance)), instance);
        form.Add(new StringContent(id), "PredefinedId");
        var text = await OkAsync(await client.PostAsync("/api/Document/UploadFile", form));
        return System.Text.Json.JsonDocument.Parse(text).RootElement.GetProperty("id").GetString();
    }

    /// <summary>The entry names of the zip that a successful GET of path answers.</summary>
    public static async Task<string[]> ZipEntriesAsync(HttpClient client, string path)
    {
        var response = await client.GetAsync(path);
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode}");
        using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
        return zip.Entries.Select(e => e.FullName).ToArray();
    }

    public void Dispose() => Factory.Dispose();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
