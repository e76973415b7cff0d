/*
 * Manages XBRL taxonomies kept on disk: it registers uploaded zip archives (either full taxonomies
 * or bare XSD sets), updates, downloads, describes and deletes them, and clears their caches. Most
 * public operations pass their body to SemaphoreManager under this class's name, usually with the
 * taxonomy id, file path or stream hash as the key. Full taxonomies are unpacked under the
 * application's own taxonomies folder, and their descriptions are saved in the taxonomy storage
 * keyed by version string. When IOProvider is not local, the original zip is also copied into that
 * storage. Bare XSD archives go under xsd_tax/<schema version>, and deleting a taxonomy also
 * removes XSD folders that share its id prefix.
 */
using System.Collections.Concurrent;
using System.Data;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Extensions.DependencyInjection;
using XBRLCoreDomain;
using XBRLCoreDomain.EntryPoint;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Helpers;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Taxonomy;

public class TaxonomyService : ITaxonomyService
{
    /// <summary>
    /// Passed to every SemaphoreManager call as the name, together with a per-call key.
    /// </summary>
    private static readonly string name = nameof(TaxonomyService);

    /// <summary>
    /// Resolved as TaxonomyFileStorage; DownloadAsync and the zip-copy steps cast it to FileStorage
    /// to reach StoragePath, so the resolved instance must derive from FileStorage.
    /// </summary>
    private readonly IStorage taxonomyStorage;
    private readonly IServiceProvider serviceProvider;

    public TaxonomyService(IServiceProvider serviceProvider)
    {
        taxonomyStorage = serviceProvider.GetService<IStorage, TaxonomyFileStorage>();
        this.serviceProvider = serviceProvider;
    }

    public async Task DeleteAsync(string taxonomyId)
    {
        await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
        {
            // Определяем путь к директории таксономии.
            var baseDirectory = IOProvider.IO.BaseDirectory;
            // Existence is checked under IOProvider's base directory, so a taxonomy that is
            // missing there is reported as 404 even if a local copy exists.
            var taxonomyPath = Path.Combine(baseDirectory, "taxonomies", taxonomyId);

            // Проверяем наличие таксономии.
            if (!Directory.Exists(taxonomyPath))
                throw new TaxonomyException(HttpStatusCode.NotFound,
                    $"Не найдена таксономия с id={taxonomyId}");

            // The NotFound thrown above sits outside this try, so it keeps its 404 rather than
            // being rewrapped as 500.
            try
            {
                // Получаем директории XSD, если они существуют.
                var xsdDirectories = await IOProvider.IO.DirectoryExistsAsync(Path.Combine(baseDirectory, "xsd_tax"))
                    ? await IOProvider.IO.GetDirectoriesAsync(Path.Combine(baseDirectory, "xsd_tax"))
                    : Enumerable.Empty<string>();
                // The XSD folder list is computed before anything is deleted, and the same list is
                // reused for the local copy below.
                var xsdDirectoriesForDelete = GetXsdDirectoriesForDelete(taxonomyId, xsdDirectories);
                // Удаляем директорию таксономии.
                await IOProvider.IO.DeleteDirectoryAsync(taxonomyPath);

                // Удаляем кэш.
                await IOProvider.IO.DeleteDirectoryAsync(Path.Combine(baseDirectory, "Cache", taxonomyId));

                // Удаляем fin.xsd.
                await DeleteXsdAsync(Path.Combine(baseDirectory, "xsd_tax"), xsdDirectoriesForDelete);

                // Удаляем локальную версию таксономии.
                if (!IOProvider.IsLocal)
                {
                    // When IO is not local, the application folder holds a second extracted copy,
                    // which must be removed too or a re-registration would find stale files.
                    await IOProvider.IO.DeleteDirectoryAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        "taxonomies", taxonomyId));
                    await DeleteXsdAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsd_tax"),
                        xsdDirectoriesForDelete);
                }

                return Task.CompletedTask;
            }
            catch (DirectoryNotFoundException ex)
            {
                // Mapping order matters: DirectoryNotFoundException derives from IOException, so
                // it must be caught first to yield 404 instead of 500.
                throw new TaxonomyException(HttpStatusCode.NotFound,
                    $"Директория не найдена для таксономии {taxonomyId}.", ex);
            }
            catch (IOException ex)
            {
                throw new TaxonomyException(HttpStatusCode.InternalServerError,
                    $"Ошибка ввода-вывода при удалении таксономии {taxonomyId}.", ex);
            }
            catch (Exception e)
            {
                throw new TaxonomyException(HttpStatusCode.InternalServerError,
                    $"Ошибка при удалении таксономии {taxonomyId}.", e);
            }
        }, name, taxonomyId);
    }

    public IEnumerable<string> GetXsdDirectoriesForDelete(string taxonomyId, IEnumerable<string> xsdDirectories)
    {
        // Keeps the id up to and including its first dot, e.g. "abc.5.2" becomes "abc.", and only
        // the folder names (not full paths) starting with that prefix are returned.
        var taxonomyIdWithoutVersion = taxonomyId.Remove(taxonomyId.IndexOf('.') + 1);
        var res = xsdDirectories
            .Where(xsdDir => Path.GetFileName(xsdDir).StartsWith(taxonomyIdWithoutVersion))
            .Select(Path.GetFileName);
        return res;
    }

    /// <summary>
    /// Removes each named folder under the given base; the caller runs it once for IOProvider's
    /// base and once for the application base.
    /// </summary>
    private async Task DeleteXsdAsync(string baseDirectory, IEnumerable<string> xsdDirectories)
    {
        foreach (var elem in xsdDirectories)
            await IOProvider.IO.DeleteDirectoryAsync(Path.Combine(baseDirectory, elem));
    }

    public async Task DeleteCacheAsync(string taxonomyId)
    {
        await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
        {
            // An empty or null id targets the whole Cache folder; otherwise only Cache/<id>.
            var directoryPath = string.IsNullOrEmpty(taxonomyId) ? IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "Cache") : IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "Cache", taxonomyId);

            // A non-empty id must have a stored description, otherwise 404 is thrown before any
            // deletion, outside the try that maps failures to 500.
            if (!string.IsNullOrEmpty(taxonomyId))
            {
                var taxonomyDescription = await taxonomyStorage.GetObjectAsync<TaxonomyDescription>(taxonomyId);
                if (taxonomyDescription == null)
                    throw new TaxonomyException(HttpStatusCode.NotFound, $"Не найдена таксономия с id={taxonomyId}");
            }

            try
            {
                await IOProvider.IO.DeleteDirectoryAsync(directoryPath);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                throw new TaxonomyException(HttpStatusCode.InternalServerError,
                    $"Ошибка при удалении {(string.IsNullOrEmpty(taxonomyId) ? $"всего кэша" : $"кэша таксономии {taxonomyId}")}.",
                    e);
            }
        }, name, taxonomyId);
    }

    /// <summary>
    /// Unlike DeleteCacheAsync, this runs without SemaphoreManager and does no existence check; any
    /// failure becomes 500.
    /// </summary>
    public async Task DeleteAllCacheAsync()
    {
        var directoryPath = IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "Cache");

        try
        {
            await IOProvider.IO.DeleteDirectoryAsync(directoryPath);
        }
        catch (Exception e)
        {
            throw new TaxonomyException(HttpStatusCode.InternalServerError, "Ошибка при удалении всего кэша", e);
        }
    }

    /// <summary>
    /// Blank ids are rejected with ArgumentException; a null lookup result becomes 404.
    /// </summary>
    public async Task<TaxonomyDescription> InfoAsync(string taxonomyId)
    {
        if (string.IsNullOrWhiteSpace(taxonomyId))
            throw new ArgumentException("Идентификатор таксономии не может быть нулевым или пустым.",
                nameof(taxonomyId));

        var description = await taxonomyStorage.FindObjectAsync<TaxonomyDescription>(taxonomyId);

        return description ?? throw new TaxonomyException(HttpStatusCode.NotFound,
            $"Таксономия с id={taxonomyId} не найдена.");
    }

    /// <summary>
    /// Drains the async storage enumeration into a list so callers get a fully materialized result.
    /// </summary>
    public async Task<IEnumerable<TaxonomyDescription>> LoadedTaxonomiesAsync()
    {
        var result = new List<TaxonomyDescription>();

        await foreach (var description in taxonomyStorage.GetObjectsAsync<TaxonomyDescription>())
            result.Add(description);

        return result;
    }

    /// <summary>
    /// Requires an already registered version: DeleteAsync throws 404 when the taxonomies folder
    /// for that version is missing, so update never creates a new taxonomy.
    /// </summary>
    public async Task UpdateAsync(Stream taxonomy)
    {
        await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
        {
            using var taxonomyZipFileService = new TaxonomyZipFile(taxonomy);
            var taxonomyDescription = taxonomyZipFileService.ReadDescription();
            await DeleteAsync(taxonomyDescription.Version.ToString());
            var destinationDirectory =
                Path.Combine($"{AppDomain.CurrentDomain.BaseDirectory}", "taxonomies",
                    taxonomyDescription.Version.ToString());
            // Extraction targets the application folder, while the deletion above used
            // IOProvider's base directory.
            taxonomyZipFileService.ExtractTaxonomyIfNeed(destinationDirectory);
            taxonomyDescription.UpdatedTime = DateTime.Now;
            if (!IOProvider.IsLocal)
            {
                // Reading the description moved the stream, so it is rewound before the whole
                // archive is copied into storage.
                taxonomy.Seek(0, SeekOrigin.Begin);

                var zipPath = IOProvider.IO.Combine(((FileStorage)taxonomyStorage).StoragePath,
                    taxonomyDescription.Version.ToString(), $"{taxonomyDescription.Version}.zip");
                await IOProvider.IO.WriteStreamToFileAsync(zipPath, taxonomy);
            }

            await taxonomyStorage.SaveObjectAsync(taxonomyDescription, taxonomyDescription.Version.ToString());

            return Task.CompletedTask;
        }, name);
    }

    /// <summary>
    /// Reads the archive from the given storage path and delegates to the stream overload,
    /// disposing the stream even when registration fails.
    /// </summary>
    public async Task<TaxonomyDescription> RegisterTaxonomyAsync(string taxonomyHash, string taxonomyMinIO)
    {
        return await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
        {
            if (string.IsNullOrWhiteSpace(taxonomyMinIO))
                throw new ArgumentException("Значение Taxonomy MinIO не может быть нулевым или пустым.",
                    nameof(taxonomyMinIO));

            var taxonomy = await IOProvider.IO.ReadAsync(taxonomyMinIO);
            try
            {
                return await RegisterTaxonomyAsync(taxonomyHash, taxonomy);
            }
            finally
            {
                taxonomy?.Dispose();
            }
        }, name, taxonomyMinIO);
    }


    /// <summary>
    /// The semaphore key is the stream object's hash code, and MapTaxonomyReadException turns
    /// failures into HTTP-status exceptions.
    /// </summary>
    public async Task<TaxonomyDescription> RegisterTaxonomyAsync(string taxonomyHash, Stream taxonomy)
    {
        return await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
        {
            var taxonomyZipFileService = new TaxonomyZipFile(taxonomy);
            try
            {
                var taxonomyDescription = ReadTaxonomyDescription(taxonomyZipFileService, taxonomyHash);

                var existingDescription =
                    await taxonomyStorage.GetObjectAsync<TaxonomyDescription>(taxonomyDescription.Version.ToString());

                // A description equal to the one already stored for this version is refused with
                // 409; otherwise the files and description are overwritten.
                if (taxonomyDescription.Equals(existingDescription))
                    throw new TaxonomyException(HttpStatusCode.Conflict, $"Таксономия версии {taxonomyDescription.Version} уже загружена.");

                await ExtractAndSaveTaxonomyAsync(taxonomyZipFileService, taxonomyDescription, taxonomy);
                // Must run after extraction, since it scans the extracted files; the description
                // is saved afterwards so the stored copy includes the flag.
                taxonomyDescription.HasMergedForms = await HasMergedFormsASync(taxonomyDescription.Version.ToString());
                await taxonomyStorage.SaveObjectAsync(taxonomyDescription, taxonomyDescription.Version.ToString());

				// For one particular ENVIRONMENT_TYPE value the entry-point and role pass is
				// skipped entirely.
				if (Environment.GetEnvironmentVariable("ENVIRONMENT_TYPE") != "Torlera")
				{
					await ProcessEntryPointAndRolesAsync(taxonomyDescription);
				}

				return taxonomyDescription;
            }
            finally
            {
                taxonomyZipFileService?.Dispose();
            }
        }, name, taxonomy.GetHashCode().ToString(), MapTaxonomyReadException);
    }

    /// <summary>
    /// Сопоставляет исключение с кодом ответа: ошибки чтения файлов/архива и XML дают 422,
    /// остальные — 500.
    /// </summary>
    private static BaseException MapTaxonomyReadException(Exception ex)
    {
        // Если ошибка в чтении описания таксономии (IOException, InvalidDataException, XmlException) → 422
        var isReadTaxonomyError =
            ex is IOException or InvalidDataException or XmlException;

        // For example, a corrupt zip raising InvalidDataException gives 422 "read error", while a
        // NullReferenceException gives 500.
        var status = isReadTaxonomyError
            ? HttpStatusCode.UnprocessableEntity
            : HttpStatusCode.InternalServerError;

        var message = isReadTaxonomyError
            ? "Ошибка чтения таксономии"
            : "Ошибка при выполнении операции.";

        return new TaxonomyException(status, message, ex);
    }

    /// <summary>
    /// True as soon as any "*-reference.xml" file whose path has a "tab" segment (any case)
    /// contains "ReestrRole" or "SourceRole"; a missing folder or no match gives false.
    /// </summary>
    private async Task<bool> HasMergedFormsASync(string taxonomyId)
    {
        var baseDir = Path.Combine(AppContext.BaseDirectory, "taxonomies", taxonomyId);
        if (!Directory.Exists(baseDir))
            return false;

        var refFiles = Directory
            .EnumerateFiles(baseDir, "*-reference.xml", SearchOption.AllDirectories)
            .Where(f => f.Split(Path.DirectorySeparatorChar)
                          .Any(p => string.Equals(p, "tab", StringComparison.OrdinalIgnoreCase)));

        foreach (var file in refFiles)
        {
            var text = await File.ReadAllTextAsync(file);
            if (text.Contains("ReestrRole") || text.Contains("SourceRole"))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Asks IStructureTableService for roles once per distinct non-empty entry point of this
    /// version; the returned roles are discarded.
    /// </summary>
    private async Task ProcessEntryPointAndRolesAsync(TaxonomyDescription taxonomyDescription)
    {
        var taxonomyVersion = taxonomyDescription.Version.ToString();
        var entryPoints = (await serviceProvider.GetService<IEntryPointService>().GetEntryPointsAsync(taxonomyVersion))
            .Select(desc => desc.EntryPoint)
            .Where(path => !string.IsNullOrEmpty(path))
            .Distinct()
            .ToList();

        if (entryPoints.Any())
		{
			foreach (var entryPoint in entryPoints)
			{
				_ = await serviceProvider.GetService<IStructureTableService>().GetRolesAsync(taxonomyVersion, entryPoint!);
			}
		}
    }

    /// <summary>
    /// Any failure while reading the description is rethrown as InvalidOperationException with the
    /// original as inner exception.
    /// </summary>
    private TaxonomyDescription ReadTaxonomyDescription(TaxonomyZipFile taxonomyZipFileService, string taxonomyHash)
    {
        try
        {
            var description = taxonomyZipFileService.ReadDescription();
            description.TaxonomyHash = taxonomyHash;
            return description;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Ошибка чтения описания таксономии.", ex);
        }
    }

    private async Task ExtractAndSaveTaxonomyAsync(TaxonomyZipFile taxonomyZipFileService, TaxonomyDescription taxonomyDescription, Stream taxonomy)
    {
        var destinationDirectory =
            Path.Combine($"{AppDomain.CurrentDomain.BaseDirectory}", "taxonomies",
                taxonomyDescription.Version.ToString());
        // Creates the version folder before extraction so it exists even if TaxonomyZipFile
        // extracts nothing.
        Directory.CreateDirectory(destinationDirectory);
        taxonomyZipFileService.ExtractTaxonomyIfNeed(destinationDirectory);
        // Stored as UTC here, whereas UpdateAsync uses local time.
        taxonomyDescription.UpdatedTime = DateTime.UtcNow;
        if (!IOProvider.IsLocal)
        {
            taxonomy.Seek(0, SeekOrigin.Begin);
            // The zip lands at StoragePath/<version>/<version>.zip, the same layout UpdateAsync
            // writes.
            var zipPath = IOProvider.IO.Combine(
                ((FileStorage)taxonomyStorage).StoragePath,
                taxonomyDescription.Version.ToString(),
                $"{taxonomyDescription.Version}.zip");
            await IOProvider.IO.WriteStreamToFileAsync(zipPath, taxonomy);
        }
    }


    /// <summary>
    /// Builds an archive from the taxonomy's storage folder, which holds the copied zip and the
    /// saved description, not from the extracted files; a missing folder gives 404.
    /// </summary>
    public async Task<Stream> DownloadAsync(string taxonomyId)
    {
        var directoryPath = IOProvider.IO.Combine(((FileStorage)taxonomyStorage).StoragePath, taxonomyId);

        if (!await IOProvider.IO.DirectoryExistsAsync(directoryPath))
            throw new TaxonomyException(HttpStatusCode.NotFound, $"Не найдена таксономия с id={taxonomyId}");

        return await ArchiveHelper.CreateArchiveAsync(directoryPath);
    }

    public async Task<object> Register(string taxonomyHash, Stream stream)
    {
        // leaveOpen is true so the stream survives the ZipArchive for the taxonomy path; an
        // archive with no META-INF entry is treated as a bare XSD set.
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
        if (zip.Entries.FirstOrDefault(z => z.FullName.Contains("META-INF")) == null)
            return await RegisterXsdTax(zip);
        // Enumerating zip entries moved the stream, so it is rewound before the full taxonomy
        // registration reads it again.
        stream.Seek(0, SeekOrigin.Begin);
        return await RegisterTaxonomyAsync(taxonomyHash, stream);
    }

    public async Task<string> RegisterXsdTax(ZipArchive zip)
    {
        return await SemaphoreManager.Instance.ExecuteWithSemaphoreAsync(async () =>
                {
                    var xsdNames = new StringBuilder();
                    foreach (var z in zip.Entries)
                        if (z.FullName.EndsWith(".xsd"))
                        {
                            // With a null validation handler, schema errors throw instead of being
                            // reported; the entry is opened again below because this read consumes
                            // the first stream.
                            var reader = XmlSchema.Read(z.Open(), null);
                            var version = reader.Version;
                            var xsdBase = IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "xsd_tax");
                            // Each schema goes under xsd_tax/<its version attribute>, e.g. entry
                            // "a.xsd" with version "1.0" becomes xsd_tax/1.0/a.xsd.
                            var path = IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "xsd_tax",
                                version);
                            var filePath = Path.Combine(path, z.FullName);
                            // Both the version folder and the entry path are checked, so neither a
                            // version value nor a "../" entry name can write outside xsd_tax.
                            if (!IsWithinDirectory(xsdBase, path) || !IsWithinDirectory(path, filePath))
                                throw new XbrlCoreException(HttpStatusCode.BadRequest,
                                    $"Недопустимый путь XSD в архиве: {z.FullName}");
                            Directory.CreateDirectory(path);
                            await IOProvider.IO.WriteStreamToFileAsync(filePath, z.Open());
                            xsdNames.Append(z.FullName + Environment.NewLine);
                        }

                    // An archive without META-INF and without any .xsd entry is rejected with 400.
                    if (xsdNames.Length == 0)
                        throw new XbrlCoreException(HttpStatusCode.BadRequest,
                            "В загружаемом архиве отсутствует таксономия или XSD");
                    return "Были загружены/обновлены следующие xsd:" + Environment.NewLine + xsdNames;
                }, name
            )
            ;
    }

    /// <summary>
    /// Both paths are normalized and given a trailing separator, so base "/d/xsd_tax" accepts
    /// "/d/xsd_tax/1.0" but rejects "/d/xsd_tax2/x", whose "/d/xsd_tax2/x/" does not start with
    /// "/d/xsd_tax/".
    /// </summary>
    private static bool IsWithinDirectory(string baseDirectory, string path)
    {
        var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)) + Path.DirectorySeparatorChar;
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }
}
