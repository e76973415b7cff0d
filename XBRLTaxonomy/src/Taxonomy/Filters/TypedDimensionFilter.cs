/*
 * A dimension filter built from a typedDimension resource, whose dimension goes to the base
 * constructor; it accepts an aspect only if that aspect is a typed dimension with the same QName.
 */
using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;
using XBRLTaxonomy.Taxonomy.Aspect;

namespace XBRLTaxonomy.Taxonomy.Filters
{
    public class TypedDimensionFilter : DimensionFilter
    {
        internal TypedDimensionFilter(TaxonomyXBRL taxonomy, XML.xbrl_org_2008_filter_dimension.typedDimension resource)
            : base(taxonomy, resource, resource.dimension)
        {
        }

        public override bool CheckAspect(XBRLTaxonomy.Taxonomy.Aspect.Aspect aspect)
        {
            return aspect is AspectTypedDimension aspectDimension && aspectDimension.Dimension == Dimension.Qname;
        }
    }
}
