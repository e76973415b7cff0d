using System;

using XBRLConverter.Assertion.Taxonomy;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.XbrlDimension
{
	/// <summary>
	/// Represent Dimensions defined in the linkbase.
	/// </summary>
	public class Dimension : ICloneable
	{
		/// <summary>
		/// Gets the concept for the dimension item.
		/// </summary>
		public Concept Concept { get; private set; }

		/// <summary>
		/// Sets or gets the default value assigned to the dimention
		/// </summary>
		public Concept DefaultConcept { get; set; }
        
		private XName qName;
        
		public Dimension(Concept concept)
        {
            Concept = concept;
		}

		/// <summary>
		/// Computed lazily on first access and cached; later changes to Concept do not refresh it.
		/// </summary>
		public XName QName
		{
			get
			{
                if(qName == null)
                {
                    var xQName = (XNamespace)Concept.Qname.Namespace + Concept.Name;
                    qName = xQName;
				}

                return qName;
            }
		}

		/// <summary>
		/// Creates a new Object that is a copy of the current instance.
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// This is a shallow copy, so Concept and DefaultConcept are shared with the original.
			return this.MemberwiseClone();
		}

        /// <summary>
        /// Two dimensions are equal when they hold the same Concept reference; DefaultConcept is
        /// ignored.
        /// </summary>
        public override bool Equals(object obj) {
            if (this == obj) {
                return true;
            }
            var dimension = obj as Dimension;
            if (dimension == null) {
                return false;
            }
            if (Concept != dimension.Concept) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches Equals by hashing only Concept, which must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
			var hash = Concept.GetHashCode();
            return hash;
        }
    }
}
