/*
 * Maps a report's entry point to the version string of the first loaded taxonomy that declares it.
 * The entry point is normalized once. Each loaded taxonomy's entry points are then fetched by
 * version and normalized the same way before comparison, so the match found depends on the order
 * in which LoadedTaxonomiesAsync returns taxonomies.
 */
using System.Net;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Taxonomy
{
    /// <summary>
    /// Сервис для вычисления по указанной точке входа конкретную версию таксономии.
    /// </summary>
    public class EvaluatorService : IEvaluatorService
    {
        private readonly ITaxonomyService taxonomyService;
        private readonly Interfaces.XRBL.IEntryPointService entryPointService;

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        /// <param name="taxonomyService">Сервис таксономии.</param>
        /// <param name="entryPointService">Сервис точек входа.</param>
        public EvaluatorService(
            ITaxonomyService taxonomyService,
            Interfaces.XRBL.IEntryPointService entryPointService)
        {
            this.taxonomyService = taxonomyService;
            this.entryPointService = entryPointService;
        }

        /// <inheritdoc/>
        public async Task<string> EvaluateTaxonomyAsync(string entryPoint)
        {
            // нормализуем значение.
            entryPoint = entryPoint.NormalizeEntryPoint();
            var taxonomies = await taxonomyService.LoadedTaxonomiesAsync();
            foreach (var taxonomy in taxonomies)
            {
                // Entry points are requested inside the loop, so there is one awaited call per
                // taxonomy until a match is found.
                var entryPoints = await entryPointService.GetEntryPointsAsync(taxonomy.Version.ToString());

                if (entryPoints.Any(ep => ep.EntryPoint.NormalizeEntryPoint() == entryPoint))
                {
                    return taxonomy.Version.ToString();
                }
            }

            // Reached when no taxonomy is loaded or none lists the entry point; the message
            // carries the normalized value, not the caller's original string.
            throw new TaxonomyException(HttpStatusCode.NotFound, "Не найдена таксономия для точки входа " + entryPoint);
        }
    }
}
