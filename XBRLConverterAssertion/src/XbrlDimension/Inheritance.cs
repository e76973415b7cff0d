using System.Collections.Generic;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Концепции DTS, наследуемые из концепции PrimaryItem согласно Разделу 4.4.1 DRS(Правила построения DRS).
    /// </summary>
    public class Inheritance : DRSRelationship
    {
        /// <summary>
        /// Соответствие целевой концепции связи.
        /// </summary>
        public Concept PrimaryItem { get; set; }

        /// <summary>
        /// Все концепции наследуемые согласно Разделу 4 DRS(Правила построения DRS).
        /// </summary>
        public List<Concept> PrimaryItemsInherited { get; set; } = new List<Concept>();
    }
}
