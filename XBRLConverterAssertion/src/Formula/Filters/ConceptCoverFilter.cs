/*
 * Base for concept filters; it reports the concept aspect as covered when Cover is set.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public abstract class ConceptCoverFilter: Filter, IAspectCoverFilter
    {
        private List<string>? aspectCovered;
        public ConceptCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
        {
        }
        public override List<string> AspectCovered
        {
            get
            {
                // While Cover is true, every read builds a fresh one-entry list; otherwise the
                // field is returned as it last stood.
                if (Cover)
                {
                    aspectCovered = new List<string> { "concept" };
                }
                return aspectCovered;
            }
        }
    }
}
