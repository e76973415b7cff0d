using XPathParser.Api;

namespace XBRLConverter.Assertion.Expression
{
    /// <summary>
    /// Объект компиляции и выполнения выражений XPath 2.0.
    /// </summary>
    public class XPath2Processor : IProcessor
    {
        /// <summary>
        /// Created lazily, without locking.
        /// </summary>
        private static XPath2Processor instance;

        /// <summary>
        /// Объект компиляции и выполнения выражений XPath
        /// </summary>
        public Processor Processor { get; private set; }

        /// <summary>
        /// экземпляр
        /// </summary>
        public static XPath2Processor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new XPath2Processor();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private, so one Processor is shared by every user of Instance.
        /// </summary>
        private XPath2Processor()
        {
            Processor = new Processor();
        }
    }
}
