/*
 * Evaluates XPath parameters and expressions, and lists the parameters of a taxonomy.
 */
using XBRLCoreDomain;
using XBRLCoreService.DTO;

namespace XBRLCoreService.Interfaces.XRBL
{
    public interface IParameterService
    {
        Task<Dictionary<string, string>> EvaluateAsync(XPathEvaluateDto xPathEvaluateDTO);
        /// <summary>
        /// LabelService turns this result into a dictionary, so the keys must be distinct
        /// expression ids. Each requested id must be present, or the lookup for it throws.
        /// </summary>
        Task<IEnumerable<KeyValuePair<string, string>>> EvaluateExpressionsAsync(EvaluationalInformation evaluationalInformation);
        Task<IEnumerable<Parameter>> GetParametersAsync(string taxonomyId);
    }
}
