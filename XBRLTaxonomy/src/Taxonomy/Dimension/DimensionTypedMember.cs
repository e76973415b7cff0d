/*
 * Typed dimension member carrying only its dimension qname; it reads no arcs and adds nothing to
 * the base.
 */
using System.Xml;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Dimension typed member.
    /// </summary>
    public class DimensionTypedMember : DimensionMember
    {

        public DimensionTypedMember(XmlQualifiedName dimensionQname) : base(dimensionQname)
        {

        }

    }
}
