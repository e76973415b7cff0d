/*
 * Filters facts by the segment content left in their contexts after XDT dimension members are
 * removed, so facts whose segments differ only in dimensional members match each other. For each
 * input fact, EvaluateFilter copies and strips the fact's context, then copies and strips each
 * bound fact's context and compares the two segment elements structurally, stopping at the first
 * equal pair. AspectCovered reports non-XDT-segment only while Cover is set.
 */
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MatchNonXDTSegmentFilter : MatchFilter, IAspectCoverFilter
    {
        public MatchNonXDTSegmentFilter(Resource resource, DTS dts) : base(resource, dts)
        { }

        List<string>? aspectCovered;
        public override List<string>? AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string> { "non-XDT-segment" };
                }
                return aspectCovered;
            }
        }

        /// <summary>
        /// Same as the scenario variant, but works on the segment element of the context.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.Dts = dts;
            namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> result = new List<FactItem>();

            foreach (FactItem factItem in itemsToFilter)
            {
                // This throws when Variable has no item binding, but only if there is an input
                // fact to test.
                List<FactItem> factsModel = variableSet.variableItems[Variable];
                // The copy keeps the removal of explicit and typed members off the shared context
                // element.
                XElement testSegment = new XElement(factItem.ContextRef.ContextElement);
                // Members are removed throughout the copied context, scenario included. Only the
                // segment is compared below, so that wider removal has no effect on the result.
                testSegment.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "explicitMember").Remove();
                testSegment.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "typedMember").Remove();
                // Null when the context has no segment. DeepEquals treats two nulls as equal.
                XElement extTestSegment = testSegment.Descendants(XNamespace.Get("http://www.xbrl.org/2003/instance") + "segment").FirstOrDefault();
                bool matched = false;

                for (int i = 0; i < factsModel.Count; i++)
                {
                    // The model context is copied anew for each comparison.
                    XElement modelSegment = new XElement(factsModel[i].ContextRef.ContextElement);
                    modelSegment.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "explicitMember").Remove();
                    modelSegment.Descendants(XNamespace.Get("http://xbrl.org/2006/xbrldi") + "typedMember").Remove();
                    // FirstOrDefault takes the first segment in document order, or null when the
                    // context has none.
                    XElement extModelSegment = modelSegment.Descendants(XNamespace.Get("http://www.xbrl.org/2003/instance") + "segment").FirstOrDefault();

                    // Example: two segments that hold only explicit members for different
                    // dimension values both reduce to segments without those members and compare
                    // equal. A segment with an extra non-XDT child on one side does not match.
                    if (XNode.DeepEquals(extTestSegment, extModelSegment))
                    {
                        matched = true;
                        break;
                    }
                }
                // The comparison with Complement keeps matches normally and non-matches when
                // complemented. An empty binding keeps nothing.
                if (factsModel.Count > 0 && matched != Complement)
                    result.Add(factItem);
            }
            return result;
        }
    }
}
