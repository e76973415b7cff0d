/*
 * Reads the entry points a registered taxonomy lists in META-INF/entry_point.xml under the local
 * taxonomies folder. When that file is missing locally and the package zip exists in storage, the
 * zip is unpacked first. The entries are returned as a flat DTO list, as a tree grouped by NFO
 * type and report type, or used to find the first taxonomy that declares a given entry point. Each
 * public method goes through ReadEntryPointsAsync, so every call reads the file again.
 */
using System.Net;
using System.Xml.Serialization;
using XBRLCoreDomain;
using XBRLCoreDomain.EntryPoint;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Helpers;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.XRBL
{
    /// <summary>
    /// Сервис точек входа зарегистрированных таксономий
    /// </summary>
    public class EntryPointService : IEntryPointService
    {
        // The package lists its entry points in META-INF/entry_point.xml as an ArrayOfEntryPoint.
        private static readonly XmlSerializer serializer = new(typeof(List<EntryPointDescription>));

        public async Task<IEnumerable<EntryPointDTO>> GetEntryPointsAsync(string taxonomyVersion)
        {
            return (await ReadEntryPointsAsync(taxonomyVersion)).Select(x => new EntryPointDTO(x)).ToList();
        }

        /// <summary>
        /// Группы НФО с типами отчетов и их точками входа, в порядке файла
        /// </summary>
        public async Task<IEnumerable<NFOType>> GetEntryPointsTreeAsync(string taxonomyId)
        {
            var result = new List<NFOType>();
            foreach (var description in await ReadEntryPointsAsync(taxonomyId))
            {
                // Groups are found by Id with a linear search, so the first description of an NFO
                // type sets its Russian name. For example, descriptions A/X, B/Y, A/Z give groups
                // A and B, and A holds report types X and Z in that order.
                var nfoType = result.FirstOrDefault(x => x.Id == description.NFOType);
                if (nfoType == null)
                {
                    nfoType = new NFOType(description.NFOType, description.NFOTypeRus);
                    result.Add(nfoType);
                }

                // Report types are matched only within their own NFO group, so the same report
                // type Id under two NFO types yields two separate ReportType objects.
                var reportType = nfoType.ReportTypes.FirstOrDefault(x => x.Id == description.ReportType);
                if (reportType == null)
                {
                    reportType = new ReportType(description.ReportType, description.ReportTypeRus);
                    nfoType.ReportTypes.Add(reportType);
                }

                reportType.EntryPoints.Add(new EntryPointDTO(description));
            }

            return result;
        }

        /// <summary>
        /// Описание первой таксономии, объявившей точку входа; точки входа сравниваются так же, как в EvaluatorService
        /// </summary>
        public async Task<TaxonomyDescription> TaxonomyDescriptionByEntryPoint(string entryPoint, IEnumerable<TaxonomyDescription> taxonomyDescriptions)
        {
            // Both sides are normalized with NormalizeEntryPoint. Taxonomies are tried in the
            // given order, and each one's entry point file is read until a match is found.
            var normalized = entryPoint.NormalizeEntryPoint();
            foreach (var description in taxonomyDescriptions)
            {
                var entryPoints = await GetEntryPointsAsync(description.Version.ToString());
                if (entryPoints.Any(ep => ep.EntryPoint.NormalizeEntryPoint() == normalized))
                {
                    return description;
                }
            }

            // Reached when nothing matches, including an empty sequence; the message shows the
            // normalized form.
            throw new TaxonomyException(HttpStatusCode.NotFound, "Не найдена таксономия для точки входа " + normalized);
        }

        private async Task<List<EntryPointDescription>> ReadEntryPointsAsync(string taxonomyVersion)
        {
            var taxonomyDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", taxonomyVersion);
            var entryPointFile = Path.Combine(taxonomyDirectory, "META-INF", "entry_point.xml");

            // Outside Local mode only the package zip is stored, so it is unpacked on first use, as
            // Monitoring does for the entry point.
            var zipPath = IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "taxonomies", taxonomyVersion, taxonomyVersion + ".zip");
            // File.Exists checks the local disk, while the zip check goes through IOProvider. The
            // zip is read only when the extracted list is absent locally.
            if (!File.Exists(entryPointFile) && await IOProvider.IO.FileExistsAsync(zipPath))
            {
                using var stream = await IOProvider.IO.ReadAsync(zipPath);
                using var taxonomyFile = new TaxonomyZipFile(stream);
                taxonomyFile.ExtractTaxonomyIfNeed(taxonomyDirectory);
            }

            // Checked after extraction, so a directory created by unpacking the zip counts as
            // present.
            if (!Directory.Exists(taxonomyDirectory))
            {
                throw new TaxonomyException(HttpStatusCode.NotFound, $"Не найдена таксономия с id={taxonomyVersion}");
            }

            // A package without the list simply declares no entry points.
            if (!File.Exists(entryPointFile))
            {
                return new List<EntryPointDescription>();
            }

            // FileShare.Read lets other readers open the file at the same time; the cast relies on
            // the root matching the List<EntryPointDescription> serializer.
            using var fileStream = new FileStream(entryPointFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            return (List<EntryPointDescription>)serializer.Deserialize(fileStream);
        }
    }
}
