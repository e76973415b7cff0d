/*
 * Exposes read-only HTTP GET endpoints that take an XBRL entry point and return its roles, section
 * structures, XSD schema file and global parameters. Each action logs its inputs, then hands a
 * lambda that calls IStructureTableService to a BaseController helper, together with an action
 * name and controllerName. The helper's result becomes the response. The schema download goes
 * through AspectFileRequestAsync and every other result through AspectFuncRequestAsync.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;

namespace XBRLCore.Controllers
{
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class EntryPointController : BaseController<EntryPointController>
    {
        private readonly IStructureTableService structureTableService;
        /// <summary>
        /// Passed to every helper call so that results are attributed to this controller by a fixed
        /// literal name.
        /// </summary>
        private readonly string controllerName = "EntryPointController";
        public EntryPointController(
                ILogger<EntryPointController> logger,
                IStructureTableService structureTableService
            ) : base(logger)
        {
            this.structureTableService = structureTableService;
        }


        /// <summary>
        /// The route resolves to api/EntryPoint/Roles, because [controller] drops the Controller
        /// suffix and [action] is the method name.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Roles([Required] string entryPoint)
        {
            Logger.LogInformation($"Список роле для точки входа {nameof(entryPoint)}={entryPoint}");

            return await AspectFuncRequestAsync("Roles", controllerName, async (state) =>
                await structureTableService.GetRolesAsync(entryPoint)
            );
        }


        [HttpGet]
        public async Task<IActionResult> StructureTable(
               [Required] string entryPoint,
               [Required] string roleName,
               [FromQuery] XBRLCoreDomain.Period.ContextPeriod? contextPeriod
            )
        {
            Logger.LogInformation($"Структура раздела {nameof(entryPoint)}={entryPoint}; {nameof(roleName)}={roleName}; {nameof(contextPeriod)}= {contextPeriod.ToJson()}");


            // The trailing new() builds a fresh instance of the method's last parameter type on
            // every request, so nothing from earlier calls is carried into it.
            return await AspectFuncRequestAsync("StructureTable", controllerName, async (state) =>
                await structureTableService.StructureTableAsync(entryPoint, roleName, contextPeriod, new())
            );
        }

        [HttpGet]
        public async Task<IActionResult> GetXsdTax(
               [Required] string entryPoint
            )
        {
            Logger.LogInformation($"Список xsd схема для точки входа {nameof(entryPoint)}={entryPoint}");

            // The entry point string itself becomes the download file name, and ?? "" keeps that
            // name a non-null string.
            return await AspectFileRequestAsync(async () =>
                await structureTableService.GetXsdTax(entryPoint),
                entryPoint ?? "",
                controllerName
            );
        }


        [HttpGet]
        public async Task<IActionResult> StructureTables(
               [Required] string entryPoint, [FromQuery] XBRLCoreDomain.Period.ContextPeriod? contextPeriod)
        {

            Logger.LogInformation($"Структуры разделов entryPoint={entryPoint}; contextPeriod= {contextPeriod.ToJson()}");

            // Same flow as StructureTable but without a role name, and again with a fresh new()
            // last argument per call.
            return await AspectFuncRequestAsync("StructureTables", controllerName, async (state) =>
                await structureTableService.StructureTablesAsync(entryPoint, contextPeriod, new())
            );
        }

        [HttpGet]
        public async Task<IActionResult> StructureTablesWithUT(
              [Required] string entryPoint,
              [Required] string periodEnd,
              string periodStart)
        {
            Logger.LogInformation($"Структуры разделов с UnidataTemplate {nameof(entryPoint)}={entryPoint}; {nameof(periodEnd)}={periodEnd}; {nameof(periodStart)}={periodStart}");

            return await AspectFuncRequestAsync("StructureTablesWithUT", controllerName, async (state) =>
                await structureTableService.StructureTablesWithUTAsync(entryPoint, periodEnd, periodStart)
            );
        }

        [HttpGet]
        public async Task<IActionResult> GlobalParameters([Required] string entryPoint)
        {
            Logger.LogInformation($"Глобальные параметры {nameof(entryPoint)}={entryPoint};");

            // ParameterController exposes an action with the same name, but that one is keyed by
            // taxonomyId and served by IParameterService rather than IStructureTableService.
            return await AspectFuncRequestAsync("GlobalParameters", controllerName, async (state) =>
                await structureTableService.GlobalParametersAsync(entryPoint)
            );
        }
    }
}
