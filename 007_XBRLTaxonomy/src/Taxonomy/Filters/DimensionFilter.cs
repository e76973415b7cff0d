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
    /// df:dimension: a QName, or an XPath expression that is kept as text and not evaluated.
    /// </summary>
    public class FilterDimension
    {
        internal FilterDimension(dimensionmodel model)
        {
            if (model?.Item is XmlQualifiedName qname)
            {
                Qname = qname;
            }
            else
            {
                QnameExpression = model?.Item as string;
            }
        }

        public XmlQualifiedName Qname { get; }

        public string QnameExpression { get; }
    }
}
