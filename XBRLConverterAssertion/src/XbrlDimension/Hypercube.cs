/*
 * Wraps the taxonomy concept that names a hypercube; the constructor sets it, and the public
 * setter lets it be replaced later.
 */
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Представляет Гиперкуб.
    /// </summary>
    public class Hypercube
    {
        /// <summary>
        /// Гиперкуб.
        /// </summary>
        public Concept Concept { get; set; }

        public Hypercube(Concept concept) {
            Concept = concept;
        }
    }
}
