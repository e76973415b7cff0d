/*
 * Represents a typed dimension member: dimension and domain qualified names that share one
 * namespace, the member's literal value and the header item it belongs to. Equals compares only
 * Dimension and Domain, while the hash also mixes in Value.
 */
using XBRLCoreDomain.Extensions;
using XBRLCoreDomain.Storage;

namespace XBRLCoreDomain.Report;

public record TMember:Member
{
    private string _value;
    private StorageXmlQualifiedName _domain;

    public TMember() { }

    public TMember(string dimension,string domain,string value,string @namespace,string headerItemId) {
        Value=value;
        Dimension=new StorageXmlQualifiedName(dimension,@namespace);
        Domain=new StorageXmlQualifiedName(domain,@namespace);
        HeaderItemId=headerItemId;
    }

    public string Value {
        get {
            return _value;
        }
        set {
            _value=value;
        }
    }
    public StorageXmlQualifiedName Domain {
        get {
            return _domain;
        }
        set {
            _domain=value;
        }
    }

    public virtual bool Equals(TMember? other)
    {
        return other is not null && Dimension == other.Dimension && Domain==other.Domain;
    }

    public override int GetHashCode()
    {
        // Adding int to int? yields int?, so when Value is null the whole sum is null and
        // GetValueOrDefault returns 0.
        return (Dimension.GetHashCode()+Domain.GetHashCode() + Value?.HashCode()).GetValueOrDefault();
    }

    public override string ToString()
    {
        // Uses only the Name part of each qualified name, e.g. "Dimension=D;Domain=M;Value=5", so
        // namespaces are omitted.
        return $"Dimension={Dimension.Name};Domain={Domain.Name};Value={Value}";
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Adds the separator only when the base printed something, then appends this type's two
        // fields.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Value = ");
        builder.Append((object?)Value);
        builder.Append(", Domain = ");
        builder.Append((object?)Domain);
        return true;
    }

    protected TMember(TMember original)
        : base(original)
    {
        _value = original._value;
        _domain = original._domain;
    }
}
