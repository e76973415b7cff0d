/*
 * Base for dimension aspects, holding the dimension's qualified name, which also serves as Name.
 * Create picks the explicit or typed subclass from the runtime type of the deserialized aspect and
 * throws ArgumentException for any other type. Labels returns the dimension concept's Russian
 * standard labels.
 */
using System.Xml;
using XBRLTaxonomy.Exceptions;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectDimension : Aspect
    {
        /// <summary>
        /// Lets subclasses build a dimension aspect straight from a qualified name, with no
        /// deserialized aspect.
        /// </summary>
        protected AspectDimension(TaxonomyXBRL taxonomy, XmlQualifiedName dimension) : base(taxonomy)
        {
            Dimension = dimension;
        }

        protected AspectDimension(
            TaxonomyXBRL taxonomy,
            abstractdimensionaspecttype aspect) : base(taxonomy)
        {
            Dimension = aspect.dimension;
        }

        public override string Name
        {
            // Name is the qualified name in string form, so it varies per dimension, unlike the
            // fixed names of the other aspect classes.
            get { return Dimension.ToString(); }
        }

        internal override List<string> Labels
        {
            get
            {
                if (Dimension != null)
                {
                    return Taxonomy.GetConceptLabelByHref(Taxonomy.GetConceptByQname(Dimension).Href, "ru", "http://www.xbrl.org/2003/role/label");
                }
                return base.Labels;
            }
        }

        public XmlQualifiedName Dimension { get; set; }

        public static AspectDimension Create(TaxonomyXBRL taxonomy, abstractdimensionaspecttype aspect)
        {
            return aspect switch
            {
                explicitDimension t => AspectExplicitDimension.Create(taxonomy, t),
                typedDimension t => AspectTypedDimension.Create(taxonomy, t),
                _ => throw new ArgumentException($"Некорректный тип {aspect.GetType()}")
            };
        }
    }
}
