/*
 * Represents one XLink arc read from an extended link and supplies the relationship tests that
 * compare it with other arcs. The constructor reads the arc's attributes, derives an ArcRole enum
 * value from the arcrole URI, and collects the parent link's locators that match the arc's to
 * label. FromLocator, ToLocator and ToResource are not set here, and callers must assign them
 * before the comparison methods run. IsOverriddenByArc and IsProhibitedByArc each reduce to a
 * priority check plus IsEquivalentRelationship. That method requires matching endpoints and link
 * role (EqualSourceTarget) and matching attributes once numeric values are normalized
 * (HasSameAttributes).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace XBRLConverter.Assertion.Linkbase
{
    public class Arc
    {
        /// <summary>
        /// Backing field for ArcRole; it stays null when the arcrole attribute is absent or does
        /// not parse as a Uri.
        /// </summary>
        private Uri arcRole;
        /// <summary>
        /// Set to "optional" in the constructor and replaced only by a use attribute;
        /// IsProhibitedByArc compares it with "prohibited".
        /// </summary>
        private readonly string useAttribute;
        /// <summary>
        /// Raw attributes of the arc element, captured at construction; HasSameAttributes reads
        /// this field from the other arc but reads this arc's element directly.
        /// </summary>
        private readonly IEnumerable<XAttribute> attributes;

        public XElement ArcElement { get; set; }
        public ExtendedLink ExtendedLinkParent { get; set; }
        public string LocalName { get; set; }
        /// <summary>
        /// Stays zero when the element has no priority attribute, because nothing else assigns it
        /// during construction.
        /// </summary>
        public int Priority { get; set; }
        public string FromId { get; set; }
        public string ToId { get; set; }
        public Uri ArcRole {
            get => arcRole;
            // Assigning the Uri also recomputes RoleType from its absolute form; the value must
            // not be null, because AbsoluteUri is read from it.
            set
            {
                arcRole = value;
                RoleType = GetArcRole(arcRole.AbsoluteUri);
            }
        }
        public string ExtendedLinkRole { get; set; }
        public Locator FromLocator { get; set; }
        public Locator ToLocator { get; set; }
        public Resource ToResource { get; set; }
        public string UseAttribute { get => useAttribute; }
        public ArcRole RoleType { get; private set; }
        public Uri TargetRole { get; set; }
        public string Usable { get; set; }

        /// <summary>
        /// Every locator in the parent link whose label equals ToId; XLink lets several locators
        /// share one label, so this can hold several entries, or none when the label is unknown.
        /// </summary>
        public List<Locator> ToLocators { get; private set; } = new List<Locator>();

        /// <summary>
        /// Requires extendedLink.ExtendedLinkRole to be set, since its AbsoluteUri is copied.
        /// Attributes are matched by local name only, so a namespaced from and an unqualified from
        /// are handled alike.
        /// </summary>
        internal Arc(XElement arcElement, ExtendedLink extendedLink)
        {
            this.ArcElement = arcElement;
            this.ExtendedLinkParent = extendedLink;
            this.LocalName = arcElement.Name.LocalName;
            this.ExtendedLinkRole = extendedLink.ExtendedLinkRole.AbsoluteUri;
            this.useAttribute = "optional";
            this.attributes = arcElement.Attributes();
            foreach (var attr in arcElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("arcrole"))
                {
                    try
                    {
                        // A Uri that fails to parse is caught and reported on the console, leaving
                        // ArcRole null and RoleType unset.
                        this.ArcRole = new Uri(attr.Value);
                        this.RoleType = GetArcRole(attr.Value);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Validation error on Uri:", e);
                    }
                }
                else if (attr.Name.LocalName.Equals("from"))
                {
                    this.FromId = attr.Value;
                }
                else if (attr.Name.LocalName.Equals("to"))
                {
                    this.ToId = attr.Value;
                }
                else if (attr.Name.LocalName.Equals("use"))
                {
                    this.useAttribute = attr.Value;
                }
                else if (attr.Name.LocalName.Equals("priority"))
                {
                    // int.Parse throws on a priority that is not an integer, which aborts
                    // construction of the arc.
                    this.Priority = int.Parse(attr.Value);
                }
                else if (attr.Name.LocalName.Equals("targetRole"))
                {
                    try
                    {
                        this.TargetRole = new Uri(attr.Value);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Validation error on Uri:", e);
                    }
                }
                else if (attr.Name.LocalName.Equals("usable"))
                {
                    this.Usable = attr.Value;
                }
            }

            // Runs last because it needs ToId, which is only known after the attribute loop.
            this.ResolveToLocators();
        }

        private void ResolveToLocators()
        {
            // When no locator carries the to label, ToLocators stays empty.
            if (this.ExtendedLinkParent.LocatorByLabel.TryGetValue(this.ToId, out var toLocatorList))
            {
                this.ToLocators.AddRange(toLocatorList);
            }
        }

        /// <summary>
        /// Both arcs must point to locators, or both to resources; a mixed pair, or a pair where
        /// either side has neither, is never overridden. Equal priority counts, so an equivalent
        /// arc with the same priority overrides this one.
        /// </summary>
        public virtual bool IsOverriddenByArc(Arc overridingArc)
        {
            if (overridingArc.ToLocator != null && this.ToLocator != null)
            {
                if (overridingArc.Priority >= this.Priority && IsEquivalentRelationship(overridingArc))
                {
                    return true;
                }
            }
            else if (overridingArc.ToResource != null && this.ToResource != null)
            {
                if (overridingArc.Priority >= this.Priority && IsEquivalentRelationship(overridingArc))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the other arc has use="prohibited", a priority at least this arc's, and
        /// an equivalent relationship. Example: this arc has priority 0; a prohibiting arc with
        /// priority 1 prohibits it, one with priority -1 does not. Unlike IsOverriddenByArc, there
        /// is no locator-versus-resource precheck here; EqualSourceTarget covers that.
        /// </summary>
        public virtual bool IsProhibitedByArc(Arc prohibitingArc)
        {
            return prohibitingArc.UseAttribute.Equals("prohibited") && prohibitingArc.Priority >= this.Priority && IsEquivalentRelationship(prohibitingArc);
        }

        public virtual bool IsEquivalentRelationship(Arc equivalentArc)
        {
            return EqualSourceTarget(equivalentArc) && HasSameAttributes(equivalentArc);
        }

        /// <summary>
        /// Reference-equal arcs match at once. Otherwise both must target locators (compared by
        /// HrefResourceId) or both must target resources (compared by Label). In either case the
        /// from locators' HrefResourceId and the extended link roles must also match. FromLocator
        /// is dereferenced without a check, so it must be assigned on both arcs.
        /// </summary>
        public virtual bool EqualSourceTarget(Arc arcToCompare)
        {
            if (this == arcToCompare)
            {
                return true;
            }

            if (this.ToLocator != null && arcToCompare.ToLocator != null)
            {
                return this.FromLocator.HrefResourceId.Equals(arcToCompare.FromLocator.HrefResourceId) &&
                       this.ToLocator.HrefResourceId.Equals(arcToCompare.ToLocator.HrefResourceId) &&
                       this.ExtendedLinkRole.Equals(arcToCompare.ExtendedLinkRole);
            }
            else if (this.ToResource != null && arcToCompare.ToResource != null)
            {
                return this.FromLocator.HrefResourceId.Equals(arcToCompare.FromLocator.HrefResourceId) &&
                       this.ToResource.Label.Equals(arcToCompare.ToResource.Label) &&
                       this.ExtendedLinkRole.Equals(arcToCompare.ExtendedLinkRole);
            }

            return false;
        }

        public virtual bool HasSameAttributes(Arc arcToCompare)
        {
            // Skip to compare use, priority, xmlns, xlink and namespace declaration
            IEnumerable<XAttribute> originalAttr = arcToCompare.attributes;
            originalAttr = originalAttr.Where(a => !(a.Name.LocalName.Equals("use") || a.Name.LocalName.Equals("priority")));
            originalAttr = originalAttr.Where(a => !(a.Name.NamespaceName.Equals("http://www.w3.org/1999/xlink") || a.Name.NamespaceName.Equals("http://www.w3.org/2000/xmlns")));
            originalAttr = originalAttr.Where(a => !a.IsNamespaceDeclaration);
            // ToList snapshots the filtered set so that the default order attribute can be
            // appended below.
            List<XAttribute> originalAttrList = originalAttr.ToList();

            IEnumerable<XAttribute> attrToCompare = ArcElement.Attributes();
            attrToCompare = attrToCompare.Where(a => !(a.Name.LocalName.Equals("use") || a.Name.LocalName.Equals("priority")));
            attrToCompare = attrToCompare.Where(a => !(a.Name.NamespaceName.Equals("http://www.w3.org/1999/xlink") || a.Name.NamespaceName.Equals("http://www.w3.org/2000/xmlns")));
            attrToCompare = attrToCompare.Where(a => !a.IsNamespaceDeclaration);
            List<XAttribute> attrToCompareList = attrToCompare.ToList();

            // https://www.sec.gov/structureddata/osdinteractivedatataxonomy
            // Arc 'order' attribute omitted means order of 1.
            // So, if one of baseSet does not contain the 'order' attribute, its value is regarded as 1
            XAttribute orderAttr = new XAttribute("order", "1");
            // The checks run on the filtered sequences, not on the lists, so they see only the
            // element's own attributes. Example: one arc has order="1" and the other has none; the
            // second gets order 1 appended, the counts become equal and the values match.
            if (this.IsMissingOrderAttribute(attrToCompare))
            {
                attrToCompareList.Add(orderAttr);
            }
            if (this.IsMissingOrderAttribute(originalAttr))
            {
                originalAttrList.Add(orderAttr);
            }

            // An element cannot carry two attributes with the same name, and order is added only
            // when absent. So equal counts plus a match for every attribute in the loop below mean
            // the two sets are identical.
            if (attrToCompareList.Count != originalAttrList.Count)
            {
                return false;
            }

            // compare attributes
            foreach (XAttribute attrToCompareInstance in attrToCompareList)
            {
                // A match needs the same local name, namespace and normalized value, so typed
                // values such as the doubles "1.0" and "1" compare equal.
                string attrToCompareValue = this.NormalizeNumericValue(attrToCompareInstance);
                bool matchFound = false;
                foreach (XAttribute originalAttrInstance in originalAttrList)
                {
                    string originalAttrValue = this.NormalizeNumericValue(originalAttrInstance);
                    if (attrToCompareInstance.Name.LocalName.Equals(originalAttrInstance.Name.LocalName) &&
                        attrToCompareValue.Equals(originalAttrValue) &&
                        attrToCompareInstance.Name.NamespaceName.Equals(originalAttrInstance.Name.NamespaceName))
                    {
                        matchFound = true;
                        break;
                    }
                }

                if (!matchFound)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsMissingOrderAttribute(IEnumerable<XAttribute> attributesToCompare)
        {
            return !attributesToCompare.Any(x => x.Name.LocalName.Equals("order"));
        }

        /// <summary>
        /// Convert 1 to '1'
        /// </summary>
        private string NormalizeNumericValue(XAttribute attrToNormalize)
        {
            // Falls back to the raw text when the attribute has no schema type, or when its type
            // code is not one listed below. GetSchemaInfo only returns data when the document was
            // validated with schema info kept.
            string attrValue = attrToNormalize.Value;

            // Linktypes are numerics which are defined by string, so don't process linktypes
            if (!attrToNormalize.Name.NamespaceName.Equals("http://www.xbrl.org/2003/linkbase"))
            {
                // From private attribute Attribute.Schema_Info:  Schema information, which gets expanded during schema validation.
                IXmlSchemaInfo schemaInfo = attrToNormalize.GetSchemaInfo();

                // If a location attribute's data type is numeric, then the value 1 shouldn't be distinct from '1'
                if (schemaInfo != null && schemaInfo.SchemaType != null)
                {
                    switch (schemaInfo.SchemaType.TypeCode)
                    {
                        case XmlTypeCode.Decimal:
                            attrValue = decimal.Parse(attrToNormalize.Value).ToString();
                            break;

                        case XmlTypeCode.Double:
                            // Example: "1.0" and "1" both print as "1" after parsing. Parsing and
                            // printing use the current culture, and text that does not parse as
                            // the type throws.
                            attrValue = double.Parse(attrToNormalize.Value).ToString();
                            break;

                        case XmlTypeCode.Float:
                            attrValue = float.Parse(attrToNormalize.Value).ToString();
                            break;

                        case XmlTypeCode.Integer:
                            // int.Parse throws for integer-typed values outside the Int32 range.
                            attrValue = int.Parse(attrToNormalize.Value).ToString();
                            break;

                        case XmlTypeCode.Boolean:
                            // If a location attribute's data type is boolean then normalize '1' to 'true' and '0' to 'false'
                            if (attrToNormalize.Value.Equals("1"))
                            {
                                // Only "1" and "0" are rewritten; "true" and "false" pass through
                                // unchanged, so "1" and "true" end up equal.
                                attrValue = "true";
                            }
                            if (attrToNormalize.Value.Equals("0"))
                            {
                                attrValue = "false";
                            }
                            break;
                    }
                }
            }

            return attrValue;
        }

        /// <summary>
        ///     A hash code for this instance, suitable for use in hashing algorithms and
        ///     data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Combines link role, element name, arcrole, to label and from label with multiplier
            // 31. Priority and use are left out, so an arc hashes the same as one that prohibits
            // or overrides it with the same labels. Requires arcRole, ToId and FromId to be set.
            return ((((((1 * 31) + ExtendedLinkRole.GetHashCode()) * 31 + ArcElement.Name.GetHashCode()) * 31 + arcRole.GetHashCode()) * 31) + ToId.GetHashCode()) * 31 + FromId.GetHashCode();
        }

        public static ArcRole GetArcRole(string taxonomyRole)
        {
            // Matches the exact string only; any other text, including a different case or a
            // trailing slash, falls through to arcRoleUnknown.
            switch (taxonomyRole)
            {
                case "http://xbrl.org/arcrole/2008/element-label":
                    return Linkbase.ArcRole.arcRoleElementLabel;
                case "http://xbrl.org/arcrole/2016/assertion-satisfied-severity":
                    return Linkbase.ArcRole.arcRoleAssertionSatisfiedSeverity;
                case "http://xbrl.org/arcrole/2016/assertion-unsatisfied-severity":
                    return Linkbase.ArcRole.arcRoleAssertionUnsatisfiedSeverity;
                case "http://xbrl.org/arcrole/2008/variable-set":
                    return Linkbase.ArcRole.arcRoleVariableSet;
                case "http://xbrl.org/arcrole/2008/variable-set-precondition":
                    return Linkbase.ArcRole.arcRoleVariableSetPrecondition;
                case "http://xbrl.org/arcrole/2010/assertion-satisfied-message":
                    return Linkbase.ArcRole.arcRoleAssertionSatisfiedMessage;
                case "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message":
                    return Linkbase.ArcRole.arcRoleAssertionUnsatisfiedMessage;
                case "http://xbrl.org/arcrole/2008/variable-filter":
                    return Linkbase.ArcRole.arcRoleVariableFilter;
                case "http://xbrl.org/arcrole/2008/variable-set-filter":
                    return Linkbase.ArcRole.arcRoleVariableSetFilter;
                case "http://www.xbrl.org/2003/arcrole/summation-item":
                    return Linkbase.ArcRole.arcRoleSummationItem;
                case "http://www.xbrl.org/2003/arcrole/essence-alias":
                    return Linkbase.ArcRole.arcRoleEssenceAlias;
                case "http://www.xbrl.org/2003/arcrole/general-special":
                    return Linkbase.ArcRole.arcRoleGeneralSpecial;
                case "http://www.xbrl.org/2003/arcrole/similar-tuples":
                    return Linkbase.ArcRole.arcRoleSimilarTuples;
                case "http://www.xbrl.org/2003/arcrole/requires-element":
                    return Linkbase.ArcRole.arcRoleRequiresElement;
                case "http://www.xbrl.org/2003/arcrole/parent-child":
                    return Linkbase.ArcRole.arcRoleParentChild;
                case "http://www.xbrl.org/2003/arcrole/child-parent":
                    return Linkbase.ArcRole.arcRoleChildParent;
                case "http://xbrl.org/int/dim/arcrole/aggregator-contributor":
                    return Linkbase.ArcRole.arcRoleAggregatorContributor;
                case "http://www.xbrl.org/2003/arcrole/concept-label":
                    return Linkbase.ArcRole.arcRoleConceptLabel;
                case "http://xbrl.org/arcrole/2008/boolean-filter":
                    return Linkbase.ArcRole.arcRoleBooleanFilter;
                case "http://xbrl.org/int/dim/arcrole/domain-member":
                    return Linkbase.ArcRole.arcRoleDomainMember;
                case "http://xbrl.org/int/dim/arcrole/all":
                    return Linkbase.ArcRole.arcRoleHypercubeAll;
                case "http://xbrl.org/int/dim/arcrole/notAll":
                    return Linkbase.ArcRole.arcRoleHypercubeNotAll;
                case "http://xbrl.org/int/dim/arcrole/hypercube-dimension":
                    return Linkbase.ArcRole.arcRoleHypercubeDimension;
                case "http://xbrl.org/int/dim/arcrole/dimension-domain":
                    return Linkbase.ArcRole.arcRoleDimensionDomain;
                case "http://xbrl.org/int/dim/arcrole/dimension-default":
                    return Linkbase.ArcRole.arcRoleDimensionDefault;
                case "http://www.xbrl.org/2003/arcrole/fact-footnote":
                    return Linkbase.ArcRole.arcRoleFactFootnote;
                case "http://www.xbrl.org/2003/arcrole/concept-reference":
                    return Linkbase.ArcRole.arcRoleConceptReference;
                case "http://xbrl.org/arcrole/2008/consistency-assertion-parameter":
                    return Linkbase.ArcRole.arcRoleConsistencyAssertionParameter;
                case "http://xbrl.org/arcrole/2008/consistency-assertion-formula":
                    return Linkbase.ArcRole.arcRoleConsistencyAssertionFormula;
            }

            return Linkbase.ArcRole.arcRoleUnknown;
        }
    }
}
