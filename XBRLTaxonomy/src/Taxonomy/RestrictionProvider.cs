/*
 * Copies XML Schema restriction facets into a string dictionary keyed by the facet name with its
 * first letter capitalized, and holds fixed facet sets for three monetary item types. One overload
 * accepts every facet kind and wraps patterns as anchored groups. The other rejects several facet
 * kinds and skips nested simple types. Both insert with Dictionary.Add, so a facet name seen
 * twice, or one already in the dictionary, throws.
 */
using System.Collections.Generic;
using XBRLTaxonomy.Taxonomy.Restrictions;
using XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema;

namespace XBRLTaxonomy.Taxonomy
{
    internal static class RestrictionProvider
    {
        /// <summary>
        /// Items and ItemsElementName are read as parallel arrays: the element name at index i says
        /// which facet Items[i] is, and every item is cast to facet.
        /// </summary>
        internal static void Populate(Dictionary<string, string> simpleRestrictions, restrictionType restriction)
        {
            if (restriction.Items == null)
            {
                return;
            }

            for (int i = 0; i < restriction.Items.Length; i++)
            {
                var child = (facet)restriction.Items[i];

                if (restriction.ItemsElementName[i] == ItemsChoiceType1.pattern)
                {
                    // Leading ^ and trailing $ characters are stripped and then re-added around a
                    // group, so \d+$ becomes ^(\d+)$ and the whole value stays anchored even if
                    // the source holds alternatives.
                    var value = "^(" + child.value.TrimStart('^').TrimEnd('$') + ")$";
                    simpleRestrictions.Add(CapitalizeFirstLetter(restriction.ItemsElementName[i].ToString()), value);
                }
                else
                {
                    simpleRestrictions.Add(CapitalizeFirstLetter(restriction.ItemsElementName[i].ToString()), child.value.ToString());
                }
            }
        }

        internal static void Populate(Dictionary<string, string> simpleRestrictions, restriction restriction)
        {
            if (restriction.Items == null)
            {
                return;
            }

            // Checks that the two arrays line up before both are indexed together.
            if (restriction.ItemsElementName == null || restriction.Items.Length != restriction.ItemsElementName.Length)
            {
                throw new System.InvalidOperationException("Некорректная структура restriction.");
            }

            for (int i = 0; i < restriction.Items.Length; i++)
            {
                ItemsChoiceType1 itemType = restriction.ItemsElementName[i];
                if (itemType == ItemsChoiceType1.enumeration ||
                    itemType == ItemsChoiceType1.maxExclusive ||
                    itemType == ItemsChoiceType1.maxInclusive ||
                    itemType == ItemsChoiceType1.minExclusive ||
                    itemType == ItemsChoiceType1.whiteSpace)
                {
                    throw new System.NotSupportedException("Тип ограничения не поддерживается");
                }

                // simpleType items are not facets, so they are skipped instead of cast.
                if (itemType != ItemsChoiceType1.simpleType)
                {
                    var child = (facet)restriction.Items[i];
                    string key = CapitalizeFirstLetter(itemType.ToString());

                    simpleRestrictions.Add(key, child.value.ToString());
                }
            }
        }

        /// <summary>
        /// Expects a non-empty string; for example, fractionDigits becomes FractionDigits, the same
        /// form as the FacetEnum names used below.
        /// </summary>
        private static string CapitalizeFirstLetter(string str)
        {
            return char.ToUpper(str[0]) + str.Substring(1, str.Length - 1);
        }

        /// <summary>
        /// Facet sets keyed by monetary item type name; for example,
        /// nonNegativeNoDecimalsMonetaryItemType gets both MinInclusive 0 and FractionDigits 0.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<string, string>> dataTypesRestriction = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "noDecimalsMonetaryItemType",
                new Dictionary<string, string>
                {
                    {FacetEnum.FractionDigits.ToString(), "0" }
                }
            },

            {
                "nonNegativeMonetaryItemType",
                new Dictionary<string, string>
                {
                    {FacetEnum.MinInclusive.ToString(), "0" }
                }
            },

            {
                "nonNegativeNoDecimalsMonetaryItemType",
                new Dictionary<string, string>
                {
                    {FacetEnum.MinInclusive.ToString(), "0" },
                    {FacetEnum.FractionDigits.ToString(), "0" }
                }
            }
        };
    }
}
