/*
 * Tuple fact whose Facts list holds, in document order, the child elements that Fact.Create
 * accepts; nested tuples recurse through this constructor.
 */
using XBRLConverter.Assertion.Taxonomy;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Instance
{
    public class FactTuple : Fact
    {
        public List<Fact> Facts { get; set; } = new List<Fact>();
        internal FactTuple(InstanceDocument parentInstance, XElement tupleNode, DTS dts)
            :base(parentInstance, tupleNode, dts)
        {
            foreach (XElement node in tupleNode.Elements())
            {
                // Children that aren't item or tuple concepts yield null and are dropped.
                Fact fact = Fact.Create(parentInstance, node, dts);
                if (fact != null)
                {
                    Facts.Add(fact);
                }
            }
        }
    }
}
