/*
 * Exposes a loaded TaxonomyXBRL through the ITaxonomyInfo interface. It forwards linkbase and
 * label queries, and converts each concept's schema element into the converter library's own
 * element type by an XML round trip.
 */
using System.Collections.Generic;
using System.IO;
using XBRLConverter.Assertion.Taxonomy;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema;

namespace XBRLCoreService.TaxonomyAdaper
{
	public class TaxonomyInfoAdaper : ITaxonomyInfo
	{
		private readonly TaxonomyXBRL taxonomy;

		public TaxonomyInfoAdaper(TaxonomyXBRL taxonomy)
		{
			this.taxonomy = taxonomy;
		}

		public List<string> Linkbases
		{
			get { return taxonomy.LinkbaseRefs; }
		}

		public List<string> GetConceptLabelByHref(string href)
		{
			// Labels are looked up in Russian ("ru") with the standard XBRL label role.
			return taxonomy.GetConceptLabelByHref(href, "ru", "http://www.xbrl.org/2003/role/label");
		}

		public string GetConceptLabelByConceptName(string conceptName)
		{
			return taxonomy.GetConceptLabelByConceptName(conceptName);
		}

		public List<XBRLConverter.Assertion.Taxonomy.Concept> Concepts
		{
			get
			{
				// The list is rebuilt on every read, so each access repeats the XML conversion for
				// every concept.
				var result = new List<XBRLConverter.Assertion.Taxonomy.Concept>();

				foreach (var objItem in taxonomy.Concepts)
				{
					var item = this.SerializeDeserializeConvert<XBRLTaxonomy.XML.www_w3_org_2001_XMLSchema.topLevelElement, XBRLConverter.Assertion.Taxonomy.topLevelElement>(
						objItem.TopLevelElement);
					var conceptItem = new XBRLConverter.Assertion.Taxonomy.Concept(objItem.TargetNamespace, item, objItem.FileName);

					result.Add(conceptItem);
				}

				return result;
			}
		}

		private T2 SerializeDeserializeConvert<T1, T2>(T1 obj)
		{
			var serializer1 = new System.Xml.Serialization.XmlSerializer(typeof(T1));
			var serializer2 = new System.Xml.Serialization.XmlSerializer(typeof(T2));

			using (var stream = new MemoryStream())
			{
				serializer1.Serialize(stream, obj);
				// Rewinding is required; without it, Deserialize would start at the end of the
				// written data. The conversion works only while both types write and accept the
				// same XML shape and root name.
				stream.Position = 0;
				return (T2)serializer2.Deserialize(stream);
			}

		}
	}
}
