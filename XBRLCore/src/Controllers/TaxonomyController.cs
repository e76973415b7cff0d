/*
 * Manages taxonomies over HTTP: uploading and updating archives, listing loaded taxonomies and
 * their entry points, fetching info, downloading, and deleting a taxonomy or its caches.
 * Value-returning actions go through AspectFuncRequestAsync, actions without a result through
 * AspectActionRequestAsync, and Download through AspectFileRequestAsync. ITaxonomyService handles
 * storage and lifecycle. IEntryPointService builds entry point lists and trees, and in
 * TaxonomyDescriptionByEntryPoint it receives the taxonomy list produced by ITaxonomyService.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;

namespace XBRLCore.Controllers
{
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class TaxonomyController : BaseController<TaxonomyController>
    {
        /// <summary>
        /// The field name differs from its IEntryPointService type. It serves both the flat entry
        /// point list and the tree queries.
        /// </summary>
        private readonly IEntryPointService entryPointTreeService;
        private readonly ITaxonomyService taxonomyService;

        private readonly string controllerName = "TaxonomyController";

        public TaxonomyController(
                ILogger<TaxonomyController> logger,
                ITaxonomyService taxonomyService,
                IEntryPointService entryPointTreeService) : base(logger)
        {
            this.entryPointTreeService = entryPointTreeService;
            this.taxonomyService = taxonomyService;
        }

        /// <summary>
        /// Shares the route api/Taxonomy/Register with the POST overload below, and the HTTP verb
        /// selects which one runs. This GET form takes the taxonomy as a string and is marked
        /// [Obsolete].
        /// </summary>
        [Obsolete]
        [HttpGet]
        public async Task<IActionResult> Register(string? taxonomyHash, [Required] string taxonomy)
        {
            return await AspectFuncRequestAsync("Register", controllerName, async (state) =>
            {
                return await taxonomyService.RegisterTaxonomyAsync(taxonomyHash, taxonomy);
            });
        }

        [HttpPost]
        public async Task<IActionResult> Register(
            string? taxonomyHash,
            [Required] IFormFile taxonomy)
        {
            // Logs the optional hash together with the uploaded IFormFile serialized through
            // ToJson.
            Logger.LogInformation($"Загрузка таксономии или xsd {nameof(taxonomyHash)}={taxonomyHash}; {nameof(taxonomy)}={taxonomy.ToJson()};");

            return await AspectFuncRequestAsync("Register", controllerName, async (state) =>
            {
                // The upload is handed over as a read stream opened from the form file. The
                // optional taxonomyHash is passed as given, including null.
                return await taxonomyService.Register(taxonomyHash, taxonomy.OpenReadStream());
            });
        }

        [HttpGet]
        public async Task<IActionResult> List()
        {
            Logger.LogInformation("Список таксономий");
            return await AspectFuncRequestAsync("List", controllerName, async (state) =>
                await taxonomyService.LoadedTaxonomiesAsync()
            );
        }

        [HttpGet]
        public async Task<IActionResult> Info([Required] string taxonomyId)
        {
            Logger.LogInformation("Информация о таксономии " + nameof(taxonomyId) + "=" + taxonomyId);

            return await AspectFuncRequestAsync("Info", controllerName, async (state) =>
                await taxonomyService.InfoAsync(taxonomyId)
            );
        }

        [HttpGet]
        public async Task<IActionResult> EntryPoints([Required] string taxonomyId)
        {
            Logger.LogInformation("Список точек входа " + nameof(taxonomyId) + "=" + taxonomyId);

            return await AspectFuncRequestAsync("EntryPoints", controllerName, async (state) =>
                await entryPointTreeService.GetEntryPointsAsync(taxonomyId)
            );
        }

        [HttpGet]
        public async Task<IActionResult> EntryPointExtended([Required] string taxonomyId)
        {
            Logger.LogInformation("Расширенный список точек входа " + nameof(taxonomyId) + "=" + taxonomyId);

            return await AspectFuncRequestAsync("EntryPointExtended", controllerName, async (state) =>
                await entryPointTreeService.GetEntryPointsTreeAsync(taxonomyId)
            );
        }

        [HttpPost]
        public async Task<IActionResult> Update([Required] IFormFile taxonomy)
        {
            Logger.LogInformation("Обновление таксономии " + nameof(taxonomy) + "=" + taxonomy.ToJson() + ";");

            // Update yields no value, so AspectActionRequestAsync is used, and no action name is
            // supplied, unlike in the AspectFuncRequestAsync calls.
            return await AspectActionRequestAsync(async () =>
                await taxonomyService.UpdateAsync(taxonomy.OpenReadStream()), controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> Delete([Required] string taxonomyId)
        {
            Logger.LogInformation("Удаление таксономии " + nameof(taxonomyId) + "=" + taxonomyId + ";");

            return await AspectActionRequestAsync(async () =>
                await taxonomyService.DeleteAsync(taxonomyId), controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> DeleteCache(string? taxonomyId)
        {
            Logger.LogInformation("Удаление кэша таксономии " + nameof(taxonomyId) + "=" + taxonomyId + ";");

            return await AspectActionRequestAsync(async () =>
                await taxonomyService.DeleteCacheAsync(taxonomyId), controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> DeleteAllCache()
        {
            return await AspectActionRequestAsync(async () =>
                await taxonomyService.DeleteAllCacheAsync(), controllerName);
        }

        [HttpGet]
        public async Task<IActionResult> Download([Required] string taxonomyId)
        {
            // The archive name is the taxonomy id plus .zip, so a taxonomyId of abc downloads as
            // abc.zip.
            return await AspectFileRequestAsync(async () =>
                await taxonomyService.DownloadAsync(taxonomyId),
                taxonomyId + ".zip",
                controllerName
            );
        }

        [HttpGet]
        public async Task<IActionResult> TaxonomyDescriptionByEntryPoint([Required] string entryPoint)
        {
            // The list of loaded taxonomies is fetched first, outside the helper, and then passed
            // in so the entry point service can match the entry point against it.
            var descriptions = await taxonomyService.LoadedTaxonomiesAsync();

            return await AspectFuncRequestAsync("TaxonomyDescriptionByEntryPoint", controllerName, async (state) =>
                await entryPointTreeService.TaxonomyDescriptionByEntryPoint(entryPoint, descriptions)
            );
        }
    }
}
