namespace XBRLCoreService.Interfaces.Taxonomy
{
    public interface IEvaluatorService
    {
        /// <summary>Версия загруженной таксономии, содержащей точку входа</summary>
        Task<string> EvaluateTaxonomyAsync(string entryPoint);
    }
}
