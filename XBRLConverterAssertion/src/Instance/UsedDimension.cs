namespace XBRLConverter.Assertion.Instance
{
    using System.Xml;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

    /// <summary>
    /// This class cointains information about the provided, used dimensions
    /// </summary>
    public class UsedDimension
    {
        /// <summary>
        /// The index of the used dimensions in the xdm array
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The original name of the dimension as used in the XBRL instance
        /// used to identify used dimension
        /// </summary>
        public string OriginalName { get; set; }

        /// <summary>
        /// The using linkto the expanded name of the classified concept.
        /// </summary>
        public System.Xml.XmlQualifiedName Axis { get; set; }


    }
}
