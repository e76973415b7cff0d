using System.Xml;
using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;
using XBRLTaxonomy.XML.xbrl_org_2008_variable;

namespace XBRLTaxonomy.Taxonomy.Filters
{
    /// <summary>
    /// Фильтр по измерению (df:explicitDimension, df:typedDimension)
    /// </summary>
    public abstract class DimensionFilter : Filter
    {
        protected DimensionFilter(TaxonomyXBRL taxonomy, resourcetype resource, dimensionmodel dimension)
            : base(taxonomy, resource)
        {
            Dimension = new FilterDimension(dimension);
        }

        public FilterDimension Dimension { get; }
    }

    /// <summary>
    /// df:dimension: its QName; an XPath expression in its place is not read.
    /// </summary>
    public class FilterDimension
    {
        internal FilterDimension(dimensionmodel model)
        {
            Qname = model?.Item as XmlQualifiedName;
        }

        public XmlQualifiedName Qname { get; }
    }
}
