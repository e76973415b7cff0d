/*
 * Base dimension member holding the dimension qname and two separate collections: Children, with
 * Parent back-links for the IParentChild tree, and Members, the sub-members filled through
 * AddMember.
 */
using System.Collections.Generic;
using System.Xml;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Dimension Member
    /// </summary>
    public class DimensionMember : IParentChild
    {
        public IParentChild Parent { get; set; }

        /// <summary>
        /// Sets the child's Parent to this, replacing any earlier parent; RemoveChild sets it to
        /// null whichever parent it had.
        /// </summary>
        public void AddChild(IParentChild newChild)
        {
            Children.Add(newChild);
            newChild.Parent = this;
        }

        public void RemoveChild(IParentChild newChild)
        {
            Children.Remove(newChild);
            newChild.Parent = null;
        }

        public XmlQualifiedName DimensionQname { get; private set; }

        public List<IParentChild> Children { get; } = new List<IParentChild>();

        internal List<DimensionMember> Members { get; } = new List<DimensionMember>();

        public DimensionMember(XmlQualifiedName dimensionQname)
        {
            DimensionQname = dimensionQname;
        }

        public virtual void AddMember(DimensionMember member)
        {
            Members.Add(member);
        }
    }
}
