/*
 * Validates date concept values: Check passes only strings that parse exactly as a four-digit
 * year, month and day joined by hyphens, while Info and ErrorInfo give messages naming the data
 * type.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;


namespace XBRLTaxonomy.Taxonomy.Restrictions
{
    public class ConceptRestrictionDate : ConceptRestrictionDataType
    {
        public ConceptRestrictionDate(XmlQualifiedName dataType) : base(dataType) { }

        public override string Info
        {
            get
            {
                return "Тип данных: " + DataType.Name + ", формат YYYY-MM-DD";
            }
        }

        public override string ErrorInfo
        {
            get
            {
                return "Значение не подходит для типа данных: " + DataType.Name + ". Требуется строка в формате YYYY-MM-DD";
            }
        }

        public override bool Check(string value)
        {
            DateTime dateTime;
            // With DateTimeStyles.None, leading or trailing spaces fail, and so do impossible
            // months or days; a null value yields false.
            return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }
    }
}
