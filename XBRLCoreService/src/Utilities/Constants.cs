namespace XBRLCoreService.Utilities
{
    public class Constants
    {
        /// <summary>
        /// Label string used to mark summary data.
        /// </summary>
        public const string Summary = "Свод";
        /// <summary>
        /// Суффикс для идентификаторов осей, используемых в типизированных элементах, которые можно расширять вручную. 
        /// </summary>
        public const string OpenItemSuffix = "N";
    }
}
