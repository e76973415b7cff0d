using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Taxonomy.ReferenceMetadata;
using XBRLTaxonomy.Taxonomy.ReferenceMetadata.ExternalReference;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;

namespace XBRLTaxonomy.ReferenceLinkbaseFactory;

/// <summary>Связи ExtList: ссылки на внешние справочники</summary>
public class ExternalReferenceFactory : IReferenceLinkbaseFactory
{
    public Arc Create(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) => new ExternalReference(taxonomy, arc, parent);
}

/// <summary>Связи MergedForms: правила объединения разделов</summary>
public class UnionControlFactory : IReferenceLinkbaseFactory
{
    public Arc Create(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) => new UnionReference(taxonomy, arc, parent);
}

/// <summary>Связи Additional_Info: дополнительные сведения, хранятся как справочные дуги</summary>
public class AdditionalInfoFactory : IReferenceLinkbaseFactory
{
    public Arc Create(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) => new ReferenceElement(taxonomy, arc, parent);
}

/// <summary>Прочие справочные связи: обычная дуга</summary>
public class DefaultFactory : IReferenceLinkbaseFactory
{
    public Arc Create(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent) => new Arc(taxonomy, arc);
}
