namespace XBRLConverter.Assertion.LogData
{
    /// <summary>
    /// One variable of an assertion result: its name and id in the variable set plus the bound
    /// fact's data.
    /// </summary>
    public class LogAssertionVariableData : LogFactInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string LocalElementId { get; set; }
        public string Label { get; set; }

        public LogAssertionVariableData(string name)
        {
            Name = name;
        }
    }
}
