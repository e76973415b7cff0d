/*
 * Base of the aspect classes: it holds the owning taxonomy and defines Name, Value, Labels and
 * Documentations for subclasses to override. Create maps each deserialized aspect type to its
 * subclass factory and throws for any other type.
 */
using System.Xml;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class Aspect
    {
        /// <summary>
        /// Name and Value have no setter or initializer, so they stay null unless overridden.
        /// </summary>
        public virtual string Name { get; }
        public virtual XmlNode[] Value { get; }

        /// <summary>
        /// Each read returns a new empty list, so a caller may modify it without affecting later
        /// reads.
        /// </summary>
        internal virtual List<string> Labels => new();

        internal virtual List<string> Documentations => new();

        internal virtual TaxonomyXBRL Taxonomy { get; private set; }

        protected Aspect(TaxonomyXBRL taxonomy)
        {
            Taxonomy = taxonomy;
        }

        internal static Aspect Create(TaxonomyXBRL taxonomy, abstractaspecttype aspect)
        {
            return aspect switch
            {
                aspectsAbstractaspectConcept t => AspectConcept.Create(taxonomy, t),
                aspectsAbstractaspectEntityIdentifier t => AspectEntityIdentifier.Create(taxonomy, t),
                aspectsAbstractaspectPeriod t => AspectPeriod.Create(taxonomy, t),
                aspectsAbstractaspectUnit t => AspectUnit.Create(taxonomy, t),
                abstractdimensionaspecttype t => AspectDimension.Create(taxonomy, t),
                _ => throw new NotImplementedException(aspect.GetType().ToString())
            };
        }
    }
}
