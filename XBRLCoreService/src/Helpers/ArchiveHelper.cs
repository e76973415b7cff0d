/*
 * Builds zip archives in memory streams and returns them rewound for reading. CreateArchiveAsync
 * walks a folder through IOProvider, and SaveStreamsToZip packs streams that belong to the caller,
 * such as the per-report exports of ReportService.ExportAllAsync.
 */
using System.IO.Compression;
using XBRLCoreService.Implementations.IO;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Zip-архивы в памяти (позиция потока 0)
/// </summary>
public static class ArchiveHelper
{
    /// <summary>
    /// Архив всех файлов папки (через IOProvider) с путями относительно папки.
    /// </summary>
    public static async Task<Stream> CreateArchiveAsync(string directory)
    {
        var result = new MemoryStream();
        // leaveOpen true keeps the memory stream usable after the archive is disposed. Disposing
        // the archive writes its central directory, so the inner block must end before the stream
        // is rewound.
        using (var zip = new ZipArchive(result, ZipArchiveMode.Create, true))
        {
            foreach (var file in await IOProvider.IO.GetFilesAsync(directory))
            {
                // Separators are normalised so entry names use forward slashes, e.g. "a\b.xml"
                // under the folder becomes "a/b.xml".
                var entryName = Path.GetRelativePath(directory, file).Replace('\\', '/');
                using var source = await IOProvider.IO.ReadAsync(file);
                using var entry = zip.CreateEntry(entryName).Open();
                await source.CopyToAsync(entry);
            }
        }
        result.Position = 0;
        return result;
    }

    /// <summary>
    /// Архив из именованных потоков; потоки закрываются.
    /// </summary>
    public static Stream SaveStreamsToZip(List<(string fileName, Stream stream)> streams)
    {
        var result = new MemoryStream();
        using (var zip = new ZipArchive(result, ZipArchiveMode.Create, true))
        {
            foreach (var (fileName, stream) in streams)
            {
                using (stream)
                using (var entry = zip.CreateEntry(fileName).Open())
                {
                    stream.CopyTo(entry);
                }
            }
        }
        result.Position = 0;
        return result;
    }
}
