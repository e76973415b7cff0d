/*
 * Builds a concept record from one top-level element of a parsed taxonomy schema, copying its
 * name, id, type, substitution group and period type, and recording the file it came from. When
 * the element has no type attribute, the constructor takes the base type of an inline restriction
 * instead. It then maps that type name to an EnumXsdType with GetEnumXsdType and derives IsNumeric
 * from the result with IsTypeNumeric. Two concepts compare equal and hash alike when their
 * qualified names match, so they can serve as dictionary keys or set members.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace XBRLConverter.Assertion.Taxonomy
{
    public class Concept
    { 
        public string Name { get; private set; }
        public string Id { get; private set; }
        /// <summary>
        /// Тип чтожа. Обычно, item или tuple
        /// </summary>
        public EnumSubstitutionGroup SubstitutionGroup { get; private set; }
        public string PeriodTypeString { get; private set; }

        private EnumPeriodType periodType;
        
        /// <summary>
        /// Setting the period type also refreshes PeriodTypeString, so the two agree as long as the
        /// value is assigned through this property and not through the field.
        /// </summary>
        public EnumPeriodType PeriodType 
        {
            get => periodType;
            private set 
            { 
                periodType = value;
                PeriodTypeString = periodType.ToString();
            }
        }

        public string BalanceString { get; set; }
        public XmlQualifiedName Type { get; private set; } //тип чтоже, например monetaryItemType

        public EnumXsdType XsdType { get; private set; }
        public bool IsNumeric { get; private set; }
        public XmlQualifiedName Qname { get; private set; } //пространство имен и название чтожа.
        public string FileName { get; private set; }
        /// <summary>
        /// Создать чтоже из файла таксономии
        /// </summary>
        /// <param name="targetNamespace"></param>
        /// <param name="e">элемент разбираемого файла таксономии</param>
        /// <param name="filename"></param>
        public Concept(string targetNamespace, topLevelElement e, string filename)
        {
            FileName = filename;
            // Qname combines the schema's target namespace with the element's local name, so the
            // same name in two namespaces gives distinct concepts.
            Qname = new XmlQualifiedName(e.name, targetNamespace);           
            Id = e.id;
            Name = e.name;
            Type = e.type;
            SubstitutionGroup = EnumSubstitutionGroup.unknown;

            // Only the local part of the substitution group name is matched, case-sensitively,
            // against the enum; a missing group or a name with no enum member keeps the unknown
            // value set just above.
            if (Enum.TryParse(e.substitutionGroup?.Name, out EnumSubstitutionGroup substitutuionGroupEnum))
            {
                SubstitutionGroup = substitutuionGroupEnum;
            }
            PeriodType = EnumPeriodType.unknown;
            // Period types other than duration and instant keep the unknown value.
            if (e.periodType == XbrlPeriodTypeEnum.duration)
            {
                PeriodType = EnumPeriodType.duration;
            }
            else if (e.periodType == XbrlPeriodTypeEnum.instant)
            {
                PeriodType = EnumPeriodType.instant;
            }

            // Fallback for an anonymous complex type with simple content: the base of its
            // restriction becomes the type, but only when the element had no explicit type
            // attribute.
            if (e.Item != null)
            {
                if (e.Item is localComplexType localComlexTypeItem)
                {
                    if (localComlexTypeItem.Items != null &&
                    localComlexTypeItem.ItemsElementName != null &&
                    localComlexTypeItem.Items.Length > 0 &&
                    localComlexTypeItem.ItemsElementName.Length > 0 &&
                    localComlexTypeItem.ItemsElementName[0] == ItemsChoiceType2.simpleContent)
                    {
                        if (localComlexTypeItem.Items[0] is simpleContent simpleContextItem)
                        {
                            if (simpleContextItem.Item is restrictionType restritionTypeItem)
                            {
                                if (Type == null)
                                    Type = restritionTypeItem.@base;
                            }
                        }
                    }
                }
            }
            
            // Second fallback, for an anonymous simple type; since e.Item holds a single object,
            // at most one of these two blocks can assign Type.
            if (e.Item != null)
            {
                if (e.Item is localSimpleType localSimpleTypeItem)
                {
                    if (localSimpleTypeItem.Item != null)
                    {
                        if (localSimpleTypeItem.Item is restriction restritionSimpleTypeItem)
                        {
                            if (Type == null)
                                Type = restritionSimpleTypeItem.@base;
                        }
                    }
                }
            }
            
            // Must run after both fallbacks so that a type taken from an inline restriction is
            // also mapped; a type still null here yields unknownType and therefore IsNumeric
            // false.
            XsdType = GetEnumXsdType(Type);
            IsNumeric = IsTypeNumeric(XsdType);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Concept))
                return false;
            return (obj as Concept).Qname.Equals(this.Qname);
        }

        /// <summary>
        /// Only these six enum values count as numeric; any other value, including unknownType,
        /// stringItemType and QNameItemType, gives false.
        /// </summary>
        public bool IsTypeNumeric(EnumXsdType t)
        {
            return (t == EnumXsdType.decimalItemType ||
                t == EnumXsdType.monetaryItemType ||
                t == EnumXsdType.nonZeroDecimalItemType ||
                t == EnumXsdType.pureItemType ||
                t == EnumXsdType.sharesItemType ||
                t == EnumXsdType.integerItemType);
        }

        /// <summary>
        /// Преобразование типа из таксономии XBRL в тип экземпляра отчета XBRL.
        /// </summary>
        /// <param name="xbrlitype"></param>
        /// <returns></returns>
        public EnumXsdType GetEnumXsdType(XmlQualifiedName xbrlitype)
        {
            // Only the local name is examined and the namespace of the type is ignored. A name
            // that is itself an EnumXsdType member is returned before any of the lists below is
            // consulted. Other derived item types are folded onto base types, for example
            // percentItemType becomes pureItemType, positiveIntegerItemType becomes
            // integerItemType and areaItemType becomes decimalItemType, all of which IsTypeNumeric
            // then reports as numeric.
            if (xbrlitype != null)
            {
                if ((xbrlitype != null) && Enum.TryParse(xbrlitype.Name, out EnumXsdType xsdType))
                {
                    return xsdType;
                }
                else if (xbrlitype?.Name == "enumerationItemType")
                {
                    return EnumXsdType.QNameItemType;
                }
                else if (xbrlitype.Name == "domainItemType" ||
                        xbrlitype.Name == "escapedItemType" ||
                        xbrlitype.Name == "xmlItemType" ||
                        xbrlitype.Name == "xmlNodesItemType" ||
                        xbrlitype.Name == "textBlockItemType")
                {
                    return EnumXsdType.stringItemType;
                }
                else if (xbrlitype.Name == "nonNegativeIntegerItemType" ||
                        xbrlitype.Name == "nonNegativeNoDecimalsMonetaryItemType" ||
                        xbrlitype.Name == "noDecimalsMonetaryItemType" ||
                        xbrlitype.Name == "positiveIntegerItemType")
                {
                    return EnumXsdType.integerItemType;
                }
                else if (xbrlitype.Name == "percentItemType")
                {
                    return EnumXsdType.pureItemType;
                }
                else if (xbrlitype.Name == "perShareItemType" ||
                        xbrlitype.Name == "monetaryItemType" ||
                        xbrlitype.Name == "areaItemType" ||
                        xbrlitype.Name == "massItemType" ||
                        xbrlitype.Name == "volumeItemType" ||
                        xbrlitype.Name == "weightItemType" ||
                        xbrlitype.Name == "energyItemType" ||
                        xbrlitype.Name == "lengthItemType" ||
                        xbrlitype.Name == "memoryItemType" ||
                        xbrlitype.Name == "powerItemType" ||
                        xbrlitype.Name == "nonNegativeMonetaryItemType")
                {
                    return EnumXsdType.decimalItemType;
                }
                
            }
            // Reached for a null type or for a name that is in none of the lists.
            return EnumXsdType.unknownType;
        }

        /// <summary>
        /// Consistent with Equals, since both use only Qname.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Qname.GetHashCode();
        }
    }
}
