/*
 * Writes log entries to one text file per day in a Log folder under the application's base
 * directory. FileLoggerProvider gives each category its own FileLogger, and AddFile registers that
 * provider. Each Log call formats the entry and shortens absolute paths. It then restores line
 * breaks that the request logger encoded, splits the text on "^ " into tab-indented lines and
 * appends them under a level-and-time header. One static lock serialises the appends of all
 * FileLogger instances.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging.Configuration;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace XBRLCore.Logger;

public class FileLogger : ILogger
{
    private static readonly string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
    /// <summary>
    /// Static because the provider creates a separate logger per category, and all of them append
    /// to the same daily file.
    /// </summary>
    private static readonly object lockObject = new object();

    static FileLogger()
    {
        if (!Directory.Exists(logDirectory))
        {
            Directory.CreateDirectory(logDirectory);
        }
    }

    private static string LogPath
    {
        // Evaluated on every write in day.month.year form, so entries go to a new file once the
        // local date changes.
        get { return Path.Combine(logDirectory, DateTime.Now.ToString("dd.MM.yyyy") + ".txt"); }
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        // Scopes are not tracked; callers get null back.
        return null!;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }
    /// <summary>
    /// Matches a Windows drive root or a Unix path under /home, /var, /opt or /usr, continuing
    /// through segments that contain no colon, whitespace or double quote.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex pathCleanupRegex =
        new System.Text.RegularExpressions.Regex(
            @"(?:[a-zA-Z]:\\|/home/|/var/|/opt/|/usr/)(?:[^:\s""]+\\|[^:\s""]+/)*[^:\s""]*",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string>? formatter)
    {
        // Entries without a formatter are dropped, even though IsEnabled accepts every level.
        if (formatter != null)
        {
            lock (lockObject)
            {
                string logText = formatter(state, exception!);

                logText = CleanupPaths(logText);
                logText = logText.Replace("@~", "\n")
                    .Replace("@`", "\r");

                var formattedString = new System.Text.StringBuilder();
                // Splits on caret-space, the field separator the middlewares use; for
                // "INFO^DateTime: x^ Path: /a^ " the pieces are "INFO^DateTime: x", "Path: /a" and
                // an empty one, which the blank check drops.
                var lines = logText.Split(new[] { "^ " }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        formattedString.AppendLine($"\t{line}");
                    }
                }
                string resultText = $"{Enum.GetName(typeof(LogLevel), logLevel)}\t" +
                    $"{DateTime.Now}{Environment.NewLine}{formattedString}";

                File.AppendAllText(LogPath, resultText);
            }
        }
    }
    private static string CleanupPaths(string logText)
    {
        return pathCleanupRegex.Replace(logText, match =>
        {
            string path = match.Value;

            if (path.StartsWith("http://") || path.StartsWith("https://"))
                return path;

            if (path.Contains(".cs:"))
            {
                var fileName = Path.GetFileName(path.Split(':')[0]);
                var lineInfo = path.Split(':').Length > 1 ? path.Split(':')[1] : "";
                return !string.IsNullOrEmpty(lineInfo) ? $"{fileName}:{lineInfo}" : fileName;
            }

            // Data and schema files keep only their name, so "/var/data/entry.xsd" is logged as
            // "entry.xsd"; any other matched path becomes "[PATH]".
            if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".xsd", StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFileName(path);
            }

            return "[PATH]";
        });
    }
}
public class FileLoggerProvider : ILoggerProvider
{

    public FileLoggerProvider()
    {
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new FileLogger();
    }

    public void Dispose()
    {
    }
}

public static class LoggerExtensions
{
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder)
    {
        builder.AddConfiguration();

        // TryAddEnumerable skips the registration when FileLoggerProvider is already registered,
        // so calling AddFile twice does not write every entry twice.
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>());
        return builder;
    }
}
