/*
 * Holds one simple fact: its raw value, context and unit, nil flag and, for numeric concepts,
 * decimals and precision read from attributes or inferred from the lexical value. The element
 * constructor needs the parent instance's Contexts and Units already filled, because it resolves
 * contextRef and unitRef against them. Precision and decimals inference share helpers that split
 * the value into integer, fraction and exponent strings. GetXdmValue turns the fact into an XPath
 * data-model value once and caches it: as the fact's element node, or as an atomic value for
 * fallback facts.
 */
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Instance
{
    public class FactItem : Fact, IGetXdmValue
    {
        /// <summary>
        /// Cache behind FactElementXmlNode.
        /// </summary>
        XmlNode factElementXmlNode;

        public string PrecisionAttributeValue { get; set; }   
		public string DecimalsAttributeValue { get; set; }
		public Context ContextRef { get; internal set; }
        public string ContextRefName { get; private set; }
        public Unit UnitRef { get; internal set; }
        public string UnitRefName { get; private set; }
        public int Precision { get; private set; }
        public int Decimals { get; private set; }
        public string Value { get; private set; }

        public bool IsNilSpecified { get; private set; }
        public XmlQualifiedName Type { get; private set; }
        public bool? IsNumeric { get; private set; }

        /// <summary>
        /// Converted on first access and cached; it stays null, and is retried on each access,
        /// while FactElement is null.
        /// </summary>
        public XmlNode FactElementXmlNode { get => factElementXmlNode ??= FactElement?.GetXmlNode(); }

        /// <summary>
        /// Set only by the XdmValue constructor; such facts have no element, context or DTS.
        /// </summary>
        public bool IsFallback { get; set; }

        /// <summary>
        /// Cached result of GetXdmValue, or the value passed to the fallback constructor.
        /// </summary>
        protected XdmValue xdmValue;

        /// <summary>
        /// Wraps a computed value as a fact without an element; Value is its string form, and
        /// GetXdmValue returns the value as given.
        /// </summary>
        public FactItem(XdmValue value)
        {
            IsFallback = true;
            xdmValue = value;
            Value = value.ToString();
        }


        internal FactItem(InstanceDocument parentInstance, XElement itemElement, DTS dts)
			:base(parentInstance, itemElement, dts)
        {
            ContextRefName = (string)FactElement.Attribute("contextRef") ?? string.Empty;
            // An unknown or missing contextRef leaves ContextRef null, and a missing unit likewise
            // leaves UnitRef null.
            parentInstance.Contexts.TryGetValue(ContextRefName, out Context context);
            ContextRef = context;

            UnitRefName = (string)FactElement.Attribute("unitRef") ?? string.Empty;
            UnitRef = parentInstance.Units.FirstOrDefault(x => x.Id == UnitRefName);

            IsNilSpecified = false;
            // The nil attribute is found through whatever namespace the element maps to the xsi
            // prefix; without that prefix, an unprefixed nil attribute is read instead. Matching
            // ignores case, so "TRUE" also counts.
            XNamespace xsi = FactElement.GetNamespaceOfPrefix("xsi") ?? string.Empty;
            if (((string)FactElement.Attribute(xsi + "nil") ?? string.Empty).Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                IsNilSpecified = true;
            }

			// в значении даты заменяем пробел на T
            if (Concept.XsdType ==   EnumXsdType.dateTimeItemType)
            {
				// Only a value that is exactly a date, one space and a time matches. The
				// replacement is written back into FactElement itself, so later readers of the
				// element see the T form too.
				string pattern = @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$";
				if (Regex.IsMatch(FactElement.Value, pattern) == true)
				{
					FactElement.Value = FactElement.Value.Replace(' ', 'T');
				}
			}

			Value = FactElement.Value;
            Type = Concept.Type;
            IsNumeric = Concept.IsNumeric;
            if (IsNumeric == true)
            {
                // Decimals is set before precision handling because InferPrecision reads it; when
                // the attribute is absent, Decimals is still 0 at that point.
                DecimalsAttributeValue = (string)FactElement.Attribute("decimals") ?? string.Empty;
                //Если атрибут указан - то высчитываем кол-во знаков после запятой по атрибуту
                if (DecimalsAttributeValue.Length > 0)
                {
                    // INF counts the digits after the point, so "123.45" gives 2; any other text
                    // must be an integer or Convert.ToInt32 throws.
                    Decimals = DecimalsAttributeValue.Equals("INF") ? GetNumberOfDigitsToRightOfDecimalPoint(Value) : System.Convert.ToInt32(DecimalsAttributeValue);
                }

                PrecisionAttributeValue = (string)FactElement.Attribute("precision") ?? string.Empty;
                //Если атрибут указан - то высчитываем кол-во знаков по атрибуту
                if (PrecisionAttributeValue.Length > 0)
                {
                    if(PrecisionAttributeValue.Equals("INF") == true)
                    {
                        // With precision INF, InferPrecision runs here, and InferDecimal below
                        // then replaces Decimals with the digit count after the point.
                        InferPrecision();
                    }
                    else
                    {
                        Precision = System.Convert.ToInt32(PrecisionAttributeValue);
                    }
                }

                //Если значения нет - то высчитываем
                if (PrecisionAttributeValue.Length == 0)
                {
                    // Example: "123.45" with decimals="2" and no precision gives 3 + 0 + 2 = 5.
                    InferPrecision();
                }

                //если атрибут decimals не указан или precision равен INF - высчитываем значения
                if ((DecimalsAttributeValue.Length == 0) || (PrecisionAttributeValue.Equals("INF")))
                {
                    // Example with neither attribute and "0.0012": Decimals is 0, InferPrecision
                    // gives -2 + 0 + 0, clamped to 0, then here Decimals = 0 - (-2) - 0 = 2.
                    InferDecimal();
                }
            }
        }

        /// <summary>
        /// Precision is the count of integer digits, or minus the leading fractional zeros when
        /// there are none, plus the exponent plus Decimals, floored at 0.
        /// </summary>
        private void InferPrecision()
        {
            int numDigitsLeftOfDecimal = GetNumberOfDigitsToLeftOfDecimalPoint();
            if (numDigitsLeftOfDecimal == 0)
            {
                numDigitsLeftOfDecimal = GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint();
            }
            int exponentValue = GetExponentValue();
            int inferedDecimal = Decimals;
            Precision = numDigitsLeftOfDecimal + exponentValue + inferedDecimal;
            if (Precision < 0)//округленный факт, кол-во точности не может быть отрицательным, присваиваем 0
            {
                Precision = 0;
            }
        }

        /// <summary>
        /// Reverses InferPrecision by subtracting the integer-digit count and exponent from
        /// Precision, unless either attribute is INF, in which case the fraction length is used
        /// directly.
        /// </summary>
        private void InferDecimal()
        {
            if (PrecisionAttributeValue.Equals("INF") || DecimalsAttributeValue.Equals("INF"))
            {
                Decimals = GetNumberOfDigitsToRightOfDecimalPoint(Value);
                return;
            }

            int numDigitsLeftOfDecimal = GetNumberOfDigitsToLeftOfDecimalPoint();
            if (numDigitsLeftOfDecimal == 0)
            {
                numDigitsLeftOfDecimal = GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint();
            }
            int exponentValue = GetExponentValue();
            // For example, precision 5 with "123.45" gives 5 - 3 - 0 = 2.
            Decimals = Precision - numDigitsLeftOfDecimal - exponentValue;
        }

        /// <summary>
        /// A value with no point, or with more than one, returns 0.
        /// </summary>
        private int GetNumberOfDigitsToRightOfDecimalPoint(string value)
        {
            string[] parts = value.Split('.');
            if (parts.Length != 2)
            {
                return 0;
            }
            return parts[1].Length;
        }

        /// <summary>
        /// Checks the type's name for the substring, then walks up the base types of complex types
        /// derived by restriction; a null type returns false.
        /// </summary>
        private bool TypeNameContains(string typeName, XmlSchemaType currentType)
        {
            if (currentType != null && string.IsNullOrEmpty(currentType.Name) == false && currentType.Name.Contains(typeName))
            {
                return true;
            }
            if (currentType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType cType = currentType as XmlSchemaComplexType;
                if (cType.DerivedBy == XmlSchemaDerivationMethod.Restriction)
                {
                    return TypeNameContains(typeName, cType.BaseXmlSchemaType);
                }
            }
            return false;
        }

        /// <summary>
        /// Units count as equal when both are missing or their Ids match; one missing and one
        /// present is unequal. Unit content is not compared.
        /// </summary>
        internal bool UnitEquals(FactItem otherFact)
        {
            if (UnitRef != null && otherFact.UnitRef == null)
            {
                return false;
            }
            if (UnitRef == null && otherFact.UnitRef != null)
            {
                return false;
            }
            if (UnitRef == null && otherFact.UnitRef == null)
            {
                return true;
            }
            if (UnitRef.Id == otherFact.UnitRef.Id)
            {
                return true;
            }
            return false;
        }

        // Gets number of digits between the most significant digit and the decimal point. Example: 12345.678 - returns 5
        private int GetNumberOfDigitsToLeftOfDecimalPoint()
        {
            if (Value == null)
            {
                return 0;
            }
            string[] components = ParseValueIntoComponentParts(Value);
            // Leading zeros and the sign are dropped, so "007.5" and "-7.5" both give 1, and "0.5"
            // gives 0.
            return components[0].TrimStart('0').Length;
        }

        // Gets the negative number of digits between decimal point and the first nonzero digit. Example: 0.000012345e7 - returns negative 5
        private int GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint()
        {
            if (Value == null)
            {
                return 0;
            }
            string[] components = ParseValueIntoComponentParts(Value);
            string rightOfDec = components[1];
            if (string.IsNullOrEmpty(rightOfDec))
            {
                return 0;
            }

            int count = 0;
            // Counts zeros from the start of the fraction up to the first other digit; "0.00123"
            // gives -2.
            for (int x = 0; x < rightOfDec.Length; x++)
            {
                if (rightOfDec[x] != '0')
                {
                    break;
                }
                count++;
            }
            return -count;
        }
		
        // Gets the exponent of the value
        private int GetExponentValue()
        {
            if (Value == null)
            {
                return 0;
            }

            string[] components = ParseValueIntoComponentParts(Value);
            if (string.IsNullOrEmpty(components[2]))
            {
                return 0;
            }

            int val;
            // An exponent that isn't an integer is treated as 0.
            if (int.TryParse(components[2], out val))
            {
                return val;
            }
            return 0;
        }

        // Splits raw value up into separate pieces
        private string[] ParseValueIntoComponentParts(string originalValue)
        {
            // The slots are integer, fraction and exponent; absent parts stay null, which callers
            // check with IsNullOrEmpty. Example: "-1.25E3" gives "1", "25" and "3".
            string[] results = new string[3];
            // get exponent off end first
            string[] components = originalValue.Split(new char[] { 'e', 'E' });
            // A value with more than one e or E keeps no exponent and uses only the text before
            // the first one.
            if (components.Length == 2)
            {
                results[2] = components[1];
            }
            // parse other two pieces
            string[] decimalParts = components[0].Split('.');
            results[0] = decimalParts[0].Replace("-", "");
            if (decimalParts.Length == 2)
            {
                results[1] = decimalParts[1];
            }
            return results;
        }

        public override string ToString()
        {
            return $@"{ContextRefName}  {Concept?.Name} {Value}";
        }

        public bool IsFactElement { get => FactElement != null; }

        public XdmValue GetXdmValue()
        {
            if (xdmValue != null)
            {
                // The empty-sequence singleton is swapped for a new empty value on every call.
                if (xdmValue == XdmEmptySequence.Instance)
                {
                    return new XdmValue(new List<XdmItem>());
                }
                return xdmValue;
            }
            XdmValue value;
            if (IsFallback == false && IsFactElement == true)
            {
                // The element is built into its own XDM document with the DTS processor, and the
                // document's first child, the fact element itself, is returned.
                var xdm = dts.DtsProcessor.NewDocumentBuilder().Build(FactElementXmlNode);
                value = xdm.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>();
            }
            else
            {
                // Fallback or element-less values become a decimal atomic when the text parses as
                // a decimal under the thread culture, otherwise a string atomic.
                if (decimal.TryParse(Value, out decimal d))
                {
                    value = new XdmAtomicValue(d);
                }
                else
                {
                    value = new XdmAtomicValue(Value);
                }
            }
            // Cached so later calls skip the document build.
            xdmValue = value;
            return value;
        }
    }
}
