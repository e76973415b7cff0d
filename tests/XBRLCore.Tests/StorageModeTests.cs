/*
 * Runs the program end to end in three configurations (Gluster, Minio and Torlera), each as a
 * separate dotnet child process started from a fresh copy of the test binaries. ChildProgram
 * copies the binaries, picks a free loopback port, starts the program with the given environment
 * and polls its root until it answers. The two storage tests then drive the HTTP API through the
 * shared RegisterCreateOpenAsync sequence and check on disk where the data landed. Output from
 * every child goes into one locked buffer, which also serves as the failure message. Disposing
 * kills the children in reverse start order and then deletes the work folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace XBRLCore.Tests;

/// <summary>Storage modes Gluster and Minio, and Torlera metrics. Each runs the program as its own process from a copy of
/// the binaries: IOProvider picks the storage once per process and the metric server port is fixed.</summary>
public class StorageModeTests
{
    /// <summary>
    /// Entry point passed to Document/Create by RegisterCreateOpenAsync.
    /// </summary>
    const string Ep = "http://www.example.com/xbrl/ep/2024-01-01/ep_test.xsd";

    /// <summary>The program (and the S3 stand-in) as child processes in a temp folder, killed on dispose.</summary>
    sealed class ChildProgram : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temp folder holding bin and, for Minio, the S3 data, so no
        /// two tests share files; Dispose deletes it.
        /// </summary>
        public string Work { get; } = Directory.CreateTempSubdirectory("xbrl-mode-").FullName;
        public string Bin => Path.Combine(Work, "bin");
        /// <summary>
        /// Stays null until StartAsync has chosen the port, so it must not be used before that
        /// call.
        /// </summary>
        public HttpClient Client { get; private set; }
        readonly List<Process> processes = new();
        /// <summary>
        /// Shared by every child's stdout and stderr handlers, which run on other threads; every
        /// access takes the lock.
        /// </summary>
        readonly StringBuilder output = new();

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>
        /// Entries in env are set on top of the inherited environment. The process is recorded so
        /// that Dispose kills it, and both streams are appended line by line to the shared output.
        /// </summary>
        public Process Run(string file, string dir, IDictionary<string, string> env, params string[] args)
        {
            var psi = new ProcessStartInfo(file) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in args) psi.ArgumentList.Add(a);
            foreach (var e in env) psi.Environment[e.Key] = e.Value;
            var p = Process.Start(psi);
            processes.Add(p);
            // At end of stream e.Data is null, and AppendLine then adds an empty line.
            DataReceivedEventHandler log = (_, e) => { lock (output) output.AppendLine(e.Data); };
            p.OutputDataReceived += log; p.ErrorDataReceived += log;
            // Reading starts only after the handlers are attached, so no line is lost.
            // Asynchronous reading also keeps the pipes drained, so the child does not block on a
            // full buffer.
            p.BeginOutputReadLine(); p.BeginErrorReadLine();
            return p;
        }

        /// <summary>
        /// Re-matches the whole accumulated output every 100 ms for up to 100 tries, about 10 s. On
        /// failure it throws with the output as the message.
        /// </summary>
        public async Task<Match> WaitForAsync(Regex pattern)
        {
            // The delay sits in the loop's increment clause, so the first check runs at once.
            for (var i = 0; i < 100; i++, await Task.Delay(100))
                if (pattern.Match(Output) is { Success: true } m) return m;
            throw new Exception(Output);
        }

        public async Task StartAsync(Dictionary<string, string> env)
        {
            // Any entry whose first relative path segment is one of these names is skipped, so the
            // child's bin starts without these folders. The storage tests later assert that
            // bin/reports is still absent.
            var skip = new[] { "Log", "reports", "taxonomies", "Cache", "xsd_tax" };
            foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(AppContext.BaseDirectory, f);
                // For example "Cache/1.0/a.json" splits to "Cache" and is skipped, while
                // "XBRLCore.dll" is copied.
                if (skip.Contains(rel.Split(Path.DirectorySeparatorChar)[0])) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Bin, rel)));
                // There is no overwrite, which is fine for the fresh Work folder, but a second
                // StartAsync on the same instance would throw.
                File.Copy(f, Path.Combine(Bin, rel));
            }
            // Binding to port 0 lets the OS choose a free port. The port is released at once and
            // handed to the child, so another process could in principle take it in between.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); var port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            // Writes into the caller's dictionary. The child receives the same token the client
            // sends in its header.
            env["AuthorizationToken"] = AppFixture.Token; env["OUTBOUND_PROBE_ADDRESS"] = "127.0.0.1";
            var app = Run("dotnet", Bin, env, "XBRLCore.dll", port.ToString());
            Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
            Client.DefaultRequestHeaders.Add("AuthorizationToken", AppFixture.Token);
            // Retries GET / every 300 ms while the child is alive, for up to 100 retries.
            // EnsureSuccessStatusCode also throws HttpRequestException, so a non-success status is
            // retried too. Once the child has exited or the retries run out, the error is rethrown
            // wrapped with the collected output.
            for (var i = 0; ; i++)
                try { (await Client.GetAsync("/")).EnsureSuccessStatusCode(); break; }
                catch (HttpRequestException) when (i < 100 && !app.HasExited) { await Task.Delay(300); }
                catch (HttpRequestException e) { throw new Exception(Output, e); }
        }

        public void Dispose()
        {
            foreach (var p in Enumerable.Reverse(processes)) { p.Kill(true); p.WaitForExit(); }
            Directory.Delete(Work, true);
        }
    }

    /// <summary>Registers and lists the test package, creates a report and opens it in the started program; returns the id of the reopened report.</summary>
    static async Task<string> RegisterCreateOpenAsync(HttpClient client)
    {
        // The package is registered under version 1.0, which the List assertion then expects.
        var reg = await client.PostAsync("/api/Taxonomy/Register", AppFixture.FileForm("taxonomy", AppFixture.TaxonomyZip(), "pkg.zip"));
        Assert.True(reg.IsSuccessStatusCode, await reg.Content.ReadAsStringAsync());
        Assert.Contains("\"version\":\"1.0\"", await client.GetStringAsync("/api/Taxonomy/List"));
        var create = await client.PostAsync("/api/Document/Create", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["Identifier"] = "1", ["EntryPoint"] = Ep, ["ContextPeriod.Instant"] = "2024-03-31" }));
        // Create returns the id as a JSON string, so the quotes are trimmed. The status is
        // asserted after reading so a failure shows the body.
        var id = (await create.Content.ReadAsStringAsync()).Trim('"');
        Assert.True(create.IsSuccessStatusCode, id);
        var open = await client.GetStringAsync($"/api/Document/Open?reportId={id}&roleName=http://www.example.com/xbrl/eg/role/T1");
        Assert.Contains("\"identifier\":\"1\"", open);
        return id;
    }

    [Fact]
    public async Task Gluster_StoresUnderTheMountFolder()
    {
        // A random subfolder keeps runs apart. The test expects BASE_DIRECTORY to be placed under
        // /tmp/gluster-xbrlcore.
        var sub = "test-" + Guid.NewGuid().ToString("N");
        var root = Path.Combine("/tmp/gluster-xbrlcore", sub);
        try
        {
            using var app = new ChildProgram();
            await app.StartAsync(new() { ["REPOSITORY_TYPE"] = "Gluster", ["BASE_DIRECTORY"] = sub });
            var id = await RegisterCreateOpenAsync(app.Client);
            Assert.True(Directory.Exists(Path.Combine(root, "reports", id)));
            Assert.True(Directory.Exists(Path.Combine(root, "taxonomies", "1.0")));
            // An absent bin/reports shows the program did not fall back to local storage.
            Assert.False(Directory.Exists(Path.Combine(app.Bin, "reports")));
            (await app.Client.GetAsync("/api/Document/CheckDisk")).EnsureSuccessStatusCode();
        }
        finally
        {
            // The using scope inside try has already killed the child by the time this runs, so
            // its files are free.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task Minio_StoresInTheBucket()
    {
        using var app = new ChildProgram();
        var s3Dir = Path.Combine(app.Work, "s3");
        app.Run("node", Path.GetFullPath(AppFixture.DataPath("..", "..", "stubs", "S3StandIn")), new Dictionary<string, string>(), "s3.js", s3Dir, "0");
        var s3Port = (await app.WaitForAsync(new Regex(@"S3 stand-in listening on [^\s]+:(\d+)"))).Groups[1].Value;
        await app.StartAsync(new()
        {
            ["REPOSITORY_TYPE"] = "Minio", ["MINIO_ADDRESS"] = "localhost:" + s3Port, ["MINIO_BUCKET"] = "xbrl",
            ["MINIO_USER"] = "S3RVER", ["MINIO_PASSWORD"] = "S3RVER",
        });
        var id = await RegisterCreateOpenAsync(app.Client);
        Assert.True(Directory.Exists(Path.Combine(s3Dir, "xbrl", "reports", id)));
        Assert.Contains(id, await app.Client.GetStringAsync("/api/Document/List"));
        (await app.Client.GetAsync($"/api/Document/Delete?reportId={id}")).EnsureSuccessStatusCode();
        // Deleting the report removes its folder but leaves the taxonomy under the bucket.
        Assert.False(Directory.Exists(Path.Combine(s3Dir, "xbrl", "reports", id)));
        Assert.True(Directory.Exists(Path.Combine(s3Dir, "xbrl", "taxonomies", "1.0")));
        // An uploaded instance is exported (one and all), validated by id and its test info served.
        await AppFixture.UploadAsync(app.Client, "valid.xml", "test_minio");
        Assert.True(Directory.Exists(Path.Combine(s3Dir, "xbrl", "reports", "test_minio")));
        Assert.Contains(">ООО Ромашка<", await AppFixture.OkAsync(await app.Client.GetAsync("/api/Document/GetXmlXbrlFile?reportId=test_minio")));
        Task<string[]> Entries(string path) => AppFixture.ZipEntriesAsync(app.Client, path);
        // The date is the local current day, matching the upload that has just happened.
        Assert.Contains("test_minio.xml", await Entries($"/api/Document/GetAllXmlXbrlFiles?mask=Test&date={DateTime.Now:yyyy-MM-dd}"));
        Assert.Equal("[]", await AppFixture.OkAsync(await app.Client.GetAsync("/api/Document/ValidateById?reportId=test_minio")));
        Assert.Contains("xbrlReport_test_minio.xml", await Entries("/api/Log/GetTestInfo?reportId=test_minio"));
        Assert.False(Directory.Exists(Path.Combine(app.Bin, "reports")));
    }

    [Fact]
    public async Task Torlera_ServesMetrics()
    {
        using var app = new ChildProgram();
        await app.StartAsync(new() { ["ENVIRONMENT_TYPE"] = "Torlera" });
        using var noToken = new HttpClient();
        // Without the token header the metrics endpoint answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await noToken.GetAsync(new Uri(app.Client.BaseAddress, "/metrics"))).StatusCode);
        // The GET / probes made by StartAsync produce this 200 GET counter.
        Assert.Contains("http_requests_received_total{code=\"200\",method=\"GET\"", await app.Client.GetStringAsync("/metrics"));
        // The monitoring port is fixed and needs no token.
        Assert.Contains("system_runtime_", await noToken.GetStringAsync("http://localhost:22222/monitoring"));
    }
}
