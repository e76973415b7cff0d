/*
 * Pairs a hint's label text with a flag telling whether the hint is an error.
 */
namespace XBRLCoreDomain.Table
{
    /// <summary>
    /// Подсказка требования
    /// </summary>
    public record HintItem
    {
        public HintItem(string label,
                        bool isError) 
        {
            Label = label;
            IsError = isError;
        }

        public string Label { get; set; }
        public bool IsError { get; set; }
    }
}
