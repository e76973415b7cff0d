namespace XBRLTaxonomy.Environment;

/// <summary>
/// Переводит http-адреса таксономии в локальные пути версии таксономии
/// </summary>
public abstract class AddressChanger
{
    public abstract string TaxonomyPath { get; }

    public abstract string TaxonomyVersion { protected get; set; }

    public abstract string ChangeHttpAddressesToLocal(string xsdPath);
}
