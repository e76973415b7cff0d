using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;
using XBRLTaxonomy.XML.xbrl_org_2008_variable;

namespace XBRLTaxonomy.Taxonomy.Filters
{
    /// <summary>
    /// Фильтр аспектов (ресурс df:*), на который ссылаются дуги по метке
    /// </summary>
    public abstract class Filter : Resource
    {
        protected Filter(TaxonomyXBRL taxonomy, resourcetype resource) : base(taxonomy, resource)
        {
        }

        /// <summary>
        /// Признак дополнения: фильтр проходят аспекты, не удовлетворяющие условию
        /// </summary>
        public bool Complement { get; internal set; }

        public abstract bool CheckAspect(XBRLTaxonomy.Taxonomy.Aspect.Aspect aspect);

        internal static IElement CreateFilter(TaxonomyXBRL taxonomy, resourcetype resource)
        {
            return resource switch
            {
                explicitDimension ed => new ExplicitDimensionFilter(taxonomy, ed),
                typedDimension td => new TypedDimensionFilter(taxonomy, td),
                _ => throw new ArgumentException($"Фильтр типа \"{resource?.GetType()}\" не поддерживается"),
            };
        }
    }
}
