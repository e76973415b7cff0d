/*
 * Evaluates a taxonomy's global parameters and caller-supplied expressions over HTTP GET, handing
 * both to IParameterService through AspectFuncRequestAsync. For expression evaluation, the query
 * inputs are packed into an EvaluationalInformation object.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;

namespace XBRLCore.Controllers
{
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class ParameterController : BaseController<ParameterController>
    {
        private readonly IParameterService parameterService;
        private readonly string controllerName = "ParameterController";

        public ParameterController(ILogger<ParameterController> logger,
            IParameterService parameterService) : base(logger)
        {
            this.parameterService = parameterService;
        }

        [HttpGet]
        public async Task<IActionResult> GlobalParameters([Required] string taxonomyId)
        {
            return await AspectFuncRequestAsync("GlobalParameters", controllerName, async (state) =>
                await parameterService.GetParametersAsync(taxonomyId)
            );
        }

        [HttpGet]
        public async Task<IActionResult> EvaluateExpressions(
            [Required] string taxonomyId,
            string? entryPoint,
            [FromQuery] IEnumerable<string> expressions
            )
        {
            return await AspectFuncRequestAsync("EvaluateExpressions", controllerName, async (state) =>
                await parameterService.EvaluateExpressionsAsync(new EvaluationalInformation(taxonomyId, entryPoint, expressions, new()))
            );
        }
    }
}
