/*
 * Stores an XML qualified name as plain Name and Namespace strings plus an optional label. This
 * lets it be serialized and converted back to XmlQualifiedName. Equality and hashing use only Name
 * and Namespace, so two instances that differ only in Label are equal.
 */
using System.Xml;
using Newtonsoft.Json;
using XBRLCoreDomain.Extensions;

namespace XBRLCoreDomain.Storage;

public record StorageXmlQualifiedName
{
    public StorageXmlQualifiedName()
    {
    }
    public StorageXmlQualifiedName(XmlQualifiedName xmlQualifiedName)
    {
        this.Name = xmlQualifiedName.Name;
        this.Namespace = xmlQualifiedName.Namespace;
    }
    public StorageXmlQualifiedName(string name, string @namespace)
    {
        Name = name;
        Namespace = @namespace;
    }

    public StorageXmlQualifiedName(XmlQualifiedName xmlQualifiedName, string label) : this(xmlQualifiedName)
    {
        Label = label;
    }

    /// <summary>
    /// Left out of Newtonsoft.Json output when null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }
    public string Name { get; set; }
    public string Namespace { get; set; }

    public override string ToString()
    {
        return $"{Namespace}#{Name}";
    }

    /// <summary>
    /// Lets an instance be compared directly with a framework XmlQualifiedName, using the same two
    /// fields.
    /// </summary>
    public bool Equals(XmlQualifiedName? other)
    {
        return other != null && Name == other.Name && Namespace == other.Namespace;
    }

    public virtual bool Equals(StorageXmlQualifiedName? other)
    {
        return other != null && Name == other.Name && Namespace == other.Namespace;
    }

    /// <summary>
    /// A null or empty Namespace gives a name with no namespace, which XmlQualifiedName keeps as an
    /// empty string.
    /// </summary>
    public static explicit operator XmlQualifiedName(StorageXmlQualifiedName storageXmlQualifiedName)
    {
        if (!string.IsNullOrEmpty(storageXmlQualifiedName.Namespace))
        {
            return new XmlQualifiedName(storageXmlQualifiedName.Name, storageXmlQualifiedName.Namespace);
        }

        return new XmlQualifiedName(storageXmlQualifiedName.Name);
    }

    public override int GetHashCode()
    {
        // Leaves Label out to stay consistent with Equals; uses the HashCode extension from
        // XBRLCoreDomain.Extensions.
        return Name.HashCode() + Namespace.HashCode();
    }
}
