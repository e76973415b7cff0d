using System.Xml;

namespace XBRLTaxonomy.Taxonomy.Restrictions;

/// <summary>
/// Отвечает за представления ограничений набора значений для атрибутов 
/// </summary>
public abstract class ConceptRestriction
{
    /// <summary>
    /// Информация для пользователя
    /// </summary>
    public abstract string Info { get; }
    
    /// <summary>
    /// Информация об ошибки при непреоодоении ограничения
    /// </summary>
    public abstract string ErrorInfo { get; }
    
    /// <summary>
    /// Проверяет значение на вхождения та область выполнения ограничения
    /// </summary>
    /// <param name="value"> Проверяемое значения</param>
    /// <returns> Значение входит в область выполнения ограничения</returns>
    public abstract bool Check(string value);
}

/// <summary>
/// Only xs:date gets a restriction; every other type yields null.
/// </summary>
public class ConceptRestrictionDataType : ConceptRestriction
{
    /// <summary>
    /// Тип значения
    /// </summary>
    public XmlQualifiedName DataType { get; set; }

    protected ConceptRestrictionDataType(XmlQualifiedName dataType)
    {
        DataType = dataType;
    }
    public static ConceptRestrictionDataType CreateConceptRestrictionDataType (XmlQualifiedName dataType)
    {
        // Match is on exact local name and the XML Schema namespace; a null type also gives null.
        if (dataType == null
           || !dataType.Name.Equals ("date")
            || !dataType.Namespace.Equals ("http://www.w3.org/2001/XMLSchema")
            ) return null;
        return new ConceptRestrictionDate (dataType);
    }

    public override string Info
    {
        get { return $"Тип данных: {DataType.Name}"; }
    }

    public override string ErrorInfo
    {
        get { return $"Значение не подходит для типа данных: {DataType.Name}"; }
    }

    public override bool Check (string value)
    {
        // This base check accepts any value, null included.
        return true;
    }
}
