/*
 * Accepts an XPath evaluation request as a JSON body over POST and returns IParameterService's
 * result through AspectFuncRequestAsync.
 */
using Microsoft.AspNetCore.Mvc;
using XBRLCoreService.DTO;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.StateMachine;

namespace XBRLCore.Controllers
{
    [ApiController]
    [Route("api/[controller]/[action]")]
    public class XPathController : BaseController<XPathController>
    {
        private readonly IParameterService parameterService;
        private readonly string controllerName = "ParameterController";

        public XPathController(
                ILogger<XPathController> logger,
                IParameterService parameterService
            ) : base(logger)
        {
            this.parameterService = parameterService;
        }


        [HttpPost]
        public async Task<IActionResult> Evaluate(
            [FromBody] XPathEvaluateDto xpathEvaluateDTO)
        {
            return await AspectFuncRequestAsync("Evaluate", controllerName, async (state) =>
                 await parameterService.EvaluateAsync(xpathEvaluateDTO)
            );
        }
    }
}
