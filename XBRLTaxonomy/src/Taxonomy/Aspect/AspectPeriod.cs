/*
 * Period aspect in one of three forms: instant, duration or forever. Instant and duration hold no
 * dates of their own. Each bound is an expression text registered in the taxonomy's shared
 * Expressions map under an id, and the aspect keeps only that id. Equal trimmed texts share one id
 * across the taxonomy. The local names of variables the expressions reference are added to
 * GlobalParamNames. Value, Labels and ExpressionsIds all report ids rather than texts, so a reader
 * resolves them through Expressions.
 */
using System.Xml;
using XBRLTaxonomy.Utilities;
using XBRLTaxonomy.XML.xbrl_org_2008_formula;

namespace XBRLTaxonomy.Taxonomy.Aspect
{
    public class AspectPeriod : Aspect
    {

        /// <summary>
        /// Only the forever constructor sets this. Each private constructor sets exactly one of
        /// For, Instant and Duration.
        /// </summary>
        internal AspectPeriodForever For { get; private set; }

        private AspectPeriod(TaxonomyXBRL taxonomy, aspectsAbstractaspectPeriodInstant aspect) : base(taxonomy)
        {
            Instant = new AspectPeriodInstant();
            string xPathInstantValue = aspect.value.Trim();
            // Looks for an entry holding the same trimmed text. When none matches, the default
            // entry comes back with a null Key. For example, an instant written " $end " reuses
            // the id already stored for "$end".
            var xPathInstantId = taxonomy.Expressions.FirstOrDefault(x => x.Value == xPathInstantValue).Key;
            if (xPathInstantId == null)
            {
                // A new GUID string keys the entry, so the id does not depend on the expression
                // text.
                Instant.Id = Guid.NewGuid().ToString();
                taxonomy.Expressions[Instant.Id] = xPathInstantValue;
            }
            else
            {
                Instant.Id = xPathInstantId;
            }
            // добавляем переменные в пэйрэметры    

            taxonomy.GlobalParamNames.UnionWith(aspect.value.GetVaribles().Select(v => v.GetLocalName()));
        }

        private AspectPeriod(TaxonomyXBRL taxonomy, aspectsAbstractaspectPeriodDuration aspect) : base(taxonomy)
        {
            Duration = new AspectPeriodDuration();
            string xPathDuraionStartValue = aspect.start.Trim();
            var xPathDuraionStartId = taxonomy.Expressions.FirstOrDefault(x => x.Value == xPathDuraionStartValue).Key;
            if (xPathDuraionStartId == null)
            {
                Duration.StartId = Guid.NewGuid().ToString();
                taxonomy.Expressions[Duration.StartId] = xPathDuraionStartValue;
            }
            else
            {
                Duration.StartId = xPathDuraionStartId;
            }
            // Start and end are looked up separately, so equal start and end texts map to the same
            // id.
            string xPathDuraionEndValue = aspect.end.Trim();
            var xPathDuraionEndId = taxonomy.Expressions.FirstOrDefault(x => x.Value == xPathDuraionEndValue).Key;
            if (xPathDuraionEndId == null)
            {
                Duration.EndId = Guid.NewGuid().ToString();
                taxonomy.Expressions[Duration.EndId] = xPathDuraionEndValue;
            }
            else
            {
                Duration.EndId = xPathDuraionEndId;
            }
            taxonomy.GlobalParamNames.UnionWith(aspect.start.GetVaribles().Select(v => v.GetLocalName()));
            taxonomy.GlobalParamNames.UnionWith(aspect.end.GetVaribles().Select(v => v.GetLocalName()));
        }


        private AspectPeriod(TaxonomyXBRL taxonomy) : base(taxonomy)
        {
            For = new AspectPeriodForever();
        }

        public AspectPeriodInstant Instant { get; private set; }
        public AspectPeriodDuration Duration { get; private set; }
        public override string Name => "period";

        public override XmlNode[] Value
        {
            get
            {
                // Emits elements in the XBRL instance namespace: one instant, a startDate and
                // endDate pair, or an empty forever element. Each element carries an expression id
                // as text, not a date.
                var result = new List<XmlNode>();
                if (Instant != null)
                {
                    var doc = new XmlDocument();
                    var node = doc.CreateNode(XmlNodeType.Element, "instant", "http://www.xbrl.org/2003/instance");
                    node.AppendChild(doc.CreateTextNode(Instant.Id));
                    result.Add(node);
                }
                else if (Duration != null)
                {
                    var doc = new XmlDocument();
                    var nodeStartDate = doc.CreateNode(XmlNodeType.Element, "startDate", "http://www.xbrl.org/2003/instance");
                    nodeStartDate.AppendChild(doc.CreateTextNode(Duration.StartId));
                    var nodeEndDate = doc.CreateNode(XmlNodeType.Element, "endDate", "http://www.xbrl.org/2003/instance");
                    nodeEndDate.AppendChild(doc.CreateTextNode(Duration.EndId));
                    result.Add(nodeStartDate);
                    result.Add(nodeEndDate);
                }
                else if (For != null)
                {
                    var doc = new XmlDocument();
                    var node = doc.CreateNode(XmlNodeType.Element, "forever", "http://www.xbrl.org/2003/instance");
                    result.Add(node);
                }
                return result.ToArray();
            }
        }

        internal List<string> ExpressionsIds
        {
            get
            {
                if (Instant != null)
                {
                    return new() { Instant.Id };
                }
                if (Duration != null)
                {
                    return new() { Duration.StartId, Duration.EndId };
                }
                // A forever period has no expressions, so it yields an empty list.
                return new();
            }
        }

        internal override List<string> Labels
        {
            get
            {
                if (Instant != null)
                {
                    return new() { Instant.Id };
                }
                if (Duration != null)
                {
                    // The duration label joins the two ids, so ids "a" and "b" give "a - b".
                    return new() { Duration.StartId + " - " + Duration.EndId };
                }
                if (For != null)
                {
                    return new() { "forever" };
                }
                return base.Labels;
            }
        }

        internal static AspectPeriod Create(TaxonomyXBRL taxonomy, aspectsAbstractaspectPeriod aspect)
        {
            // Dispatches on the type of the period item. Any other item throws ArgumentException
            // naming the aspect's type.
            return aspect.Item switch
            {
                aspectsAbstractaspectPeriodInstant a => new AspectPeriod(taxonomy, a),
                aspectsAbstractaspectPeriodDuration a => new AspectPeriod(taxonomy, a),
                aspectsAbstractaspectPeriodForever a => new AspectPeriod(taxonomy),
                _ => throw new ArgumentException($"Ошибка аргумента {aspect.GetType()}")
            };
        }
    }

    /// <summary>
    /// Holds the Expressions keys of a duration's start and end expressions.
    /// </summary>
    public class AspectPeriodDuration
    {
        public string StartId { get; set; }
        public string EndId { get; set; }
    }

    /// <summary>
    /// Carries no data; its presence alone marks a forever period.
    /// </summary>
    public class AspectPeriodForever
    {
    }

    public class AspectPeriodInstant
    {
        public string Id { get; set; }
    }
}
