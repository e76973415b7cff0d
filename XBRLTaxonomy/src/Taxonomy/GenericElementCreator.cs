/*
 * Maps each deserialized linkbase or schema object to its taxonomy wrapper type and attaches the
 * result to the given parent. Reference arcs go through a factory chosen by the last segment of
 * the enclosing link's role. Roles not in the table use the default factory.
 */
using System;
using XBRLTaxonomy.Taxonomy.Filters;
using XBRLTaxonomy.ReferenceLinkbaseFactory;
using XBRLTaxonomy.Utilities.Models;
using XBRLTaxonomy.XML.www_w3_org_1999_xlink;
using XBRLTaxonomy.XML.www_xbrl_org_2003_linkbase;
using XBRLTaxonomy.XML.www_xbrl_org_2003_XLink;
using XBRLTaxonomy.XML.xbrl_org_2008_filter_dimension;
using XBRLTaxonomy.XML.xbrl_org_2008_generic;
using XBRLTaxonomy.XML.xbrl_org_2008_label;
using XBRLTaxonomy.XML.xbrl_org_2008_variable;

namespace XBRLTaxonomy.Taxonomy;

internal static class GenericElementCreator
{
	//Дополняем словарь, если будут добавляться доп. таксономии расширения/использования
	private static readonly DictionatyWithDefaultValue<string, IReferenceLinkbaseFactory> referenceProviders = new(new DefaultFactory())
	{
        { "ExtList", new ExternalReferenceFactory() },
        { "MergedForms", new UnionControlFactory() },
        { "Additional_Info", new AdditionalInfoFactory() },
    };

	internal static IElement CreateTaxonomyElementFile(TaxonomyXBRL taxonomy, string fileName, IParentChild parent = null)
	{
		var fileElement = new TaxonomyFile(taxonomy, fileName);
		parent?.AddChild(fileElement);
		return fileElement;
	}

	internal static IElement CreateTaxonomyElement(TaxonomyXBRL taxonomy, object element, IParentChild parent = null)
	{
		// Arms are tested in order and the first match wins, so a type listed earlier takes
		// priority over any base type listed later. Objects that match nothing become a plain
		// GenericElement.
		IElement elementNew = element switch
		{
			locatorType obj => new Locator(taxonomy, obj),
			XML.www_xbrl_org_2003_linkbase.label obj => new Label(taxonomy, obj),
			XML.xbrl_org_2008_label.label obj => new Label(taxonomy, obj),
			extendedParameter obj => new Parameter(taxonomy, obj),
			explicitDimension or typedDimension => Filters.Filter.CreateFilter(taxonomy, element as resourcetype),
			resourceType obj => new Resource(taxonomy, obj),
			presentationArc obj => new PresentationArc(taxonomy, obj),
			definitionArc obj => new DefinitionArc(taxonomy, obj),
			referenceArc obj => GetReferenceElement(taxonomy, obj, parent),
			arcType obj => new Arc(taxonomy, obj),
			extendedType obj => new Link(taxonomy, obj),
			_ => new GenericElement(taxonomy, element),
		};

		parent?.AddChild(elementNew);
		return elementNew;
	}

	private static Arc GetReferenceElement(TaxonomyXBRL taxonomy, referenceArc arc, IParentChild parent)
	{
		if (parent is Link link)
		{
			// Takes the text after the last slash of the role, so a role ending in /ExtList
			// selects the ExtList factory. A role with no slash is used whole.
			var type = link.Role[(link.Role.LastIndexOf('/') + 1)..];
			return referenceProviders.GetValue(type).Create(taxonomy, arc, parent);
		}

		// A reference arc outside a Link has no role to choose a factory from, so it is rejected
		// with a TaxonomyException.
		throw new Exceptions.TaxonomyException("Ошибка в таксономии. У элемента referenceArc должен быть родитель Link");
	}
}
