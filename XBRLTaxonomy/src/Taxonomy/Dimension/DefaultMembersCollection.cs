using System;
using System.Collections.Generic;
using System.Xml;

namespace XBRLTaxonomy.Taxonomy.Dimension
{
    /// <summary>
    /// Коллекция раздела name="Default Members".
    /// </summary>
    public class DefaultMembersCollection
    {
        private readonly Dictionary<XmlQualifiedName, XmlQualifiedName> dictDefAxisToMember = new Dictionary<XmlQualifiedName, XmlQualifiedName>();

        /// <summary>
        /// Получить элемент по умолчанию для оси.
        /// </summary>
        /// <param name="qname">Ось.</param>
        /// <returns>Элемент по умолчанию.</returns>
        public XmlQualifiedName GetDefaultMember(XmlQualifiedName qname)
        {
            // Returns null when the axis has no default member.
            dictDefAxisToMember.TryGetValue(qname, out var value);
            return value;
        }

        /// <summary>
        /// Добавить соответствие <paramref name="memberQname"/> по умолчанию для <paramref name="dimensionQname"/>.
        /// </summary>
        /// <param name="memberQname">Элемент.</param>
        /// <param name="dimensionQname">Ось.</param>
        internal void AddMember(XmlQualifiedName dimensionQname, XmlQualifiedName memberQname)
        {
            dictDefAxisToMember.TryGetValue(dimensionQname, out var value);
            // A null stored value means the axis has no default yet, so the first member given for
            // it is recorded.
            if (value == null)
            {
                dictDefAxisToMember.Add(dimensionQname, memberQname);
            }
            // Adding the same default again for an axis is accepted without change; only a
            // different member for an axis that already has one throws.
            if (value != null && !value.Equals(memberQname))
            {
                throw new Exception($"Повторное добавление элемента по умолчанию для {memberQname} оси {dimensionQname}  TooManyDefaultMembersError");
            }
        }
    }
}
