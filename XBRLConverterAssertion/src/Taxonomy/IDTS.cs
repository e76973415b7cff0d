using System;
using System.Collections.Generic;
using System.Xml;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Utilities;
using XPathParser.Api;

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>
    /// DTS Interface that defines how an IDTS interface object should be.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IDts : IDisposable
    {
        /// <summary>
        /// Gets or sets the address changer.
        /// </summary>
        /// <value>
        /// The address changer.
        /// </value>
        public IAddressChanger? AddressChanger { get; set; }

        /// <summary>
        /// Root document the taxonomy set is loaded from; other members are populated from it.
        /// </summary>
        public string? EntryPoint { get; set; }

        public DTSDimension? DtsDimension { get; set; }

        public DTSFormula? DtsFormula { get; set; }

        public Processor? DtsProcessor { get; set; }

        /// <summary>
        /// Read-only here: implementations fill the instance, linkbases, graphs and relationships
        /// while loading, so callers only read them.
        /// </summary>
        public InstanceDocument? InstanceXbrlDoc { get; }

        public List<LinkbaseDocument>? LinkbaseDocuments { get; }

        public List<NetworkGraph>? NetworkGraphs { get; }

        /// <summary>
        /// Arcs kept in a multimap, so one key can hold several relationships.
        /// </summary>
        public MultiMap<Arc>? NetworkRelationships { get; }

        /// <summary>
        /// Resolves external references such as schema and linkbase locations during loading.
        /// </summary>
        public XmlUrlResolver Resolver { get; set; }

        /// <summary>
        /// Gets the concept by the unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <returns>The designated concept. </returns>
        Concept GetConceptByID(string id);

        /// <summary>
        /// Gets the concept by the concept name.
        /// </summary>
        /// <param name="ns">The name space.</param>
        /// <param name="name">The name.</param>
        Concept GetConceptByName(string? ns, string? name);
    }
}
