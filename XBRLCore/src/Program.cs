using Microsoft.AspNetCore;
using Prometheus;
using System.Net;
using System.Net.Sockets;
using Prometheus.DotNetRuntime;
using XBRLCore.Extensions;
using XBRLCore.Logger;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Scheduler;
using XBRLTaxonomy.Taxonomy;
using XBRLCore.Middleware.Extensions;

Console.WriteLine("Ядро XBRL. Версия от " + AssemblyLinker.GetLinkerTime(System.Reflection.Assembly.GetExecutingAssembly()));
var builder = WebApplication.CreateBuilder(args);
// The file log is skipped only when ZONE_TYPE is exactly "Prod"; any other value or an unset
// variable turns it on.
if (Environment.GetEnvironmentVariable("ZONE_TYPE") != "Prod")
{
    builder.Logging.AddFile();
}
builder.Services.AddApplicationServices();
// Header and keep-alive timeouts of one hour let slow clients hold connections open for long
// uploads or exports.
builder.WebHost.ConfigureKestrel(c =>
{
    c.Limits.RequestHeadersTimeout = TimeSpan.FromHours(1);
    c.Limits.KeepAliveTimeout = TimeSpan.FromHours(1);
});
// Metrics are exported only where ENVIRONMENT_TYPE is exactly "Torlera"; the same check gates the
// /metrics endpoint and the extra bind address below.
if (Environment.GetEnvironmentVariable("ENVIRONMENT_TYPE") == "Torlera")
{
    builder.Services.AddMetricServer(options =>
    {

        options.Port = 22222;

        options.Url = "/monitoring";
    });
    var dotNetStats = DotNetRuntimeStatsBuilder.Customize()
       .WithContentionStats(CaptureLevel.Informational)
       .WithGcStats(CaptureLevel.Verbose)
       .WithThreadPoolStats(CaptureLevel.Informational)
       .WithExceptionStats(CaptureLevel.Errors)
       .WithJitStats();
    // The collector handle is kept in a static field so runtime stats keep flowing for the life of
    // the process.
    collector = dotNetStats.StartCollecting();
}

builder.AddAppAuthetication();
builder.Services.AddControllersWithViews(opts =>
{
    // Inserted at index 0 so this binder is asked before the built-in providers.
    opts.ModelBinderProviders.Insert(0, new XBRLCore.Infrastructure.CustomDTOBinderProvider());
});

var app = builder.Build();

// Runs after Build so the logger comes from the built container, and before Run so taxonomy data
// is ready before the first request.
TaxonomyReader.Init(app.Services.GetRequiredService<ILogger<TaxonomyXBRL>>());

if (Environment.GetEnvironmentVariable("ZONE_TYPE") != "Prod")
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

// Registered first so it wraps everything after it, including the auth and logging middleware, and
// turns their exceptions into JSON.
app.UseErrorHandlerMiddleware();
app.UseCors();
// Token checking happens in the request logger below, so requests are rejected after CORS and
// routing metadata are set.
app.UseAuthorization();
app.UseRequestResponseLoggerMiddleware();
app.MapControllers();
app.MapGet("/", () => "This is XbrlCore!");
static string LocalIPAddress()
{
    using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
    // Connecting a UDP socket sends no packet; it only makes the OS pick the outbound interface,
    // whose address is then read back.
    // OUTBOUND_PROBE_ADDRESS points the probe elsewhere (runs and tests use 127.0.0.1).
    socket.Connect(Environment.GetEnvironmentVariable("OUTBOUND_PROBE_ADDRESS") ?? "8.8.8.8", 65530);
    return socket.LocalEndPoint is not IPEndPoint endPoint ? "0.0.0.0" : endPoint.Address.ToString();
}

// Cleanup runs once, synchronously, in its own scope so scoped services it resolves are disposed
// before the server starts.
using (var scope = app.Services.CreateScope())
{
    var reportCleanupService = scope.ServiceProvider
        .GetRequiredService<IReportCleanupService>();

    reportCleanupService.Initialize();
}

var port = 5000;
// A single numeric argument overrides port 5000; anything else is ignored.
if (args.Length == 1 && int.TryParse(args[0], out var parsedPort))
    port = parsedPort;
if (Environment.GetEnvironmentVariable("ENVIRONMENT_TYPE") == "Torlera")
{
    app.UseHttpMetrics();
    app.UseMetricServer("/metrics");
    app.MapMetrics("/metrics");
    string localIp = LocalIPAddress();
    // A loopback probe result is already bound by localhost below; binding it twice stops startup.
    if (!IPAddress.IsLoopback(IPAddress.Parse(localIp)))
        app.Urls.Add($"http://{localIp}:{port}");
}
// Localhost is always bound; the LAN address is added only in the metrics deployment.
app.Urls.Add($"http://localhost:{port}");
app.Run();

public partial class Program
{
    public static IDisposable collector = null!;
}
