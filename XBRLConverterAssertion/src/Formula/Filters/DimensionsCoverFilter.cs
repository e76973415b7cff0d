/*
 * Base for dimension filters: while Cover is set it reports the dimensions aspect as covered,
 * subclasses must say which dimensions they include, and the exclude list defaults to null.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public abstract class DimensionsCoverFilter : Filter, IDimensionsCoverFilter, IAspectCoverFilter
	{
		private List<string> aspectCovered;

		public override List<string> AspectCovered
		{
			get
			{
				if (Cover)
				{
					// A new one-item list is built on every read while Cover is set.
					aspectCovered = new List<string>() { "dimensions" };
				}
				return aspectCovered;
			}
		}

		public virtual List<string> AspectIncludeDimension => throw new NotImplementedException("Property AspectIncludeDimension must bu overrided in descendants");

		public virtual List<string> AspectExcludeDimension => null;

		public DimensionsCoverFilter(XBRLConverter.Assertion.Linkbase.Resource resource, XBRLConverter.Assertion.Taxonomy.DTS dTS) : base(resource, dTS)
		{
		}
	}
}
