/*
 * Writes a minimal taxonomy to a fresh temporary folder and loads it through TaxonomyXBRL, using a
 * reader that maps every path straight to the local file system. The tests then check what the
 * label and table linkbases turn into. The schema references both linkbases by relative href. Each
 * test calls Load for its own copy, so the tests share no state. No running app or package
 * registration is involved here.
 */
using Microsoft.Extensions.Logging.Abstractions;
using XBRLTaxonomy.Environment;
using XBRLTaxonomy.Taxonomy;
using XBRLTaxonomy.Taxonomy.Table;
using Xunit;

namespace XBRLCore.Tests;

public class LinkbaseReadingTests
{
    /// <summary>
    /// Holds two concepts: Assets, whose label the first test reads, and IdAxis, the typed
    /// dimension of the table's rule node. The linkbaseRefs name lab.xml and tab.xml, which Load
    /// writes beside this file.
    /// </summary>
    const string Schema = """
        <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:link="http://www.xbrl.org/2003/linkbase"
            xmlns:xlink="http://www.w3.org/1999/xlink" xmlns:xbrli="http://www.xbrl.org/2003/instance"
            targetNamespace="http://www.example.com/t" elementFormDefault="qualified">
          <xs:annotation><xs:appinfo>
            <link:linkbaseRef xlink:type="simple" xlink:href="lab.xml" xlink:arcrole="http://www.w3.org/1999/xlink/properties/linkbase"/>
            <link:linkbaseRef xlink:type="simple" xlink:href="tab.xml" xlink:arcrole="http://www.w3.org/1999/xlink/properties/linkbase"/>
          </xs:appinfo></xs:annotation>
          <xs:element name="Assets" id="eg_Assets" type="xbrli:monetaryItemType" substitutionGroup="xbrli:item" xbrli:periodType="instant"/>
          <xs:element name="IdAxis" id="eg_IdAxis" type="xbrli:stringItemType" substitutionGroup="xbrli:item" xbrli:periodType="instant"/>
        </xs:schema>
        """;

    /// <summary>
    /// One standard label link. Locators a and id point at the schema's element ids, and each
    /// concept-label arc leads to a Russian label resource. The arcs carry no order attribute.
    /// </summary>
    const string LabelLinkbase = """
        <link:linkbase xmlns:link="http://www.xbrl.org/2003/linkbase" xmlns:xlink="http://www.w3.org/1999/xlink">
          <link:labelLink xlink:type="extended" xlink:role="http://www.xbrl.org/2003/role/link">
            <link:loc xlink:type="locator" xlink:href="ep.xsd#eg_Assets" xlink:label="a"/>
            <link:labelArc xlink:type="arc" xlink:arcrole="http://www.xbrl.org/2003/arcrole/concept-label" xlink:from="a" xlink:to="a_lbl"/>
            <link:label xlink:type="resource" xlink:label="a_lbl" xlink:role="http://www.xbrl.org/2003/role/label" xml:lang="ru">Активы</link:label>
            <link:loc xlink:type="locator" xlink:href="ep.xsd#eg_IdAxis" xlink:label="id"/>
            <link:labelArc xlink:type="arc" xlink:arcrole="http://www.xbrl.org/2003/arcrole/concept-label" xlink:from="id" xlink:to="id_lbl"/>
            <link:label xlink:type="resource" xlink:label="id_lbl" xlink:role="http://www.xbrl.org/2003/role/label" xml:lang="ru">Идентификатор</link:label>
          </link:labelLink>
        </link:linkbase>
        """;

    /// <summary>
    /// One generic link for role T1. It holds a table with a generic label, one x-axis breakdown
    /// and a single rule node that sets the typed dimension t:IdAxis. The rule node has no label of
    /// its own.
    /// </summary>
    const string TableLinkbase = """
        <link:linkbase xmlns:link="http://www.xbrl.org/2003/linkbase" xmlns:xlink="http://www.w3.org/1999/xlink"
            xmlns:gen="http://xbrl.org/2008/generic" xmlns:label="http://xbrl.org/2008/label" xmlns:table="http://xbrl.org/2014/table"
            xmlns:formula="http://xbrl.org/2008/formula" xmlns:t="http://www.example.com/t">
          <gen:link xlink:type="extended" xlink:role="http://www.example.com/t/role/T1">
            <table:table xlink:type="resource" xlink:label="tbl" id="tbl"/>
            <gen:arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/element-label" xlink:from="tbl" xlink:to="tbl_lbl"/>
            <label:label xlink:type="resource" xlink:label="tbl_lbl" xlink:role="http://www.xbrl.org/2008/role/label" xml:lang="ru">Таблица 1</label:label>
            <table:breakdown xlink:type="resource" xlink:label="bx" id="bx"/>
            <table:tableBreakdownArc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2014/table-breakdown" xlink:from="tbl" xlink:to="bx" axis="x" order="1"/>
            <table:breakdownTreeArc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2014/breakdown-tree" xlink:from="bx" xlink:to="id_node" order="1"/>
            <table:ruleNode xlink:type="resource" xlink:label="id_node" id="id_node"><formula:typedDimension dimension="t:IdAxis"><formula:xpath>'1'</formula:xpath></formula:typedDimension></table:ruleNode>
          </gen:link>
        </link:linkbase>
        """;

    /// <summary>
    /// PathToEntryPoint must be set before LoadEP, and the reader passes it through unchanged as
    /// the file path.
    /// </summary>
    static TaxonomyXBRL Load()
    {
        // A new folder per call keeps the two tests from reading each other's files.
        var dir = Directory.CreateTempSubdirectory("lbtest").FullName;
        File.WriteAllText(Path.Combine(dir, "ep.xsd"), Schema);
        File.WriteAllText(Path.Combine(dir, "lab.xml"), LabelLinkbase);
        File.WriteAllText(Path.Combine(dir, "tab.xml"), TableLinkbase);
        var taxonomy = new TaxonomyXBRL(new LocalReader(), true, NullLogger<TaxonomyXBRL>.Instance)
        {
            Version = "1.0",
            PathToEntryPoint = Path.Combine(dir, "ep.xsd"),
        };
        // Loading starts from ep.xsd; the assertions below expect the two linkbases it references
        // to be read as well.
        taxonomy.LoadEP();
        return taxonomy;
    }

    [Fact]
    public void Label_linkbase_gives_locator_arc_and_label()
    {
        var taxonomy = Load();
        // Single fails unless the standard link role yields exactly one link.
        var link = taxonomy.GetTaxonomyLinkByRole("http://www.xbrl.org/2003/role/link").Single();

        // Labels are looked up within the given link, so the label a resolves to this link's
        // locator only.
        Assert.IsType<Locator>(taxonomy.GetElementByLabelInsideLink(link, "a").Single());
        var arc = Assert.IsType<Arc>(taxonomy.GetArcByStartLabel(link, "a").Single());
        Assert.Equal("a_lbl", arc.To);
        // The arc has no order attribute, so the expected 1 is the XBRL default.
        Assert.Equal(1m, arc.Order);
        // The label resource is checked by its type name only.
        Assert.Equal("Label", taxonomy.GetElementByLabelInsideLink(link, "a_lbl").Single().GetType().Name);
        // The concept is found by its schema name and its labels by its href, which ties the
        // locator ep.xsd#eg_Assets to the element id.
        Assert.Equal(["Активы"], taxonomy.GetConceptLabelByHref(taxonomy.Concepts.Single(c => c.Name == "Assets").Href));
    }

    [Fact]
    public void Table_resource_is_found_by_href_with_its_generic_label()
    {
        var taxonomy = Load();

        // ListTables pairs each table's role with its generic label.
        Assert.Equal([("http://www.example.com/t/role/T1", "Таблица 1")], taxonomy.ListTables);
        // The model for role T1 has a single TableSet child holding one table. Bd[Axis.x] is its x
        // breakdown, whose tree has the one rule node.
        var table = ((TableSet)new SModel(taxonomy, "http://www.example.com/t/role/T1").Children.Single()).Tables.Single();
        // The rule node has no label, so the expected label is the one of its typed dimension
        // concept, IdAxis.
        Assert.Equal(["Идентификатор"], ((Node)table.Bd[Axis.x].Single().Children.Single()).Labels.Select(l => l.Value));
    }

    /// <summary>
    /// Resolves relative paths against CurrentDirectory and reads files from disk.
    /// GetEntryPointPath ignores the version and answers the entry point itself as the path.
    /// </summary>
    sealed class LocalReader : ITaxonomyReader
    {
        public string CurrentDirectory { get; set; } = System.Environment.CurrentDirectory;
        public AddressChanger AddressChanger { get; } = new SameAddress();
        public string GetEntryPointPath(string taxonomyVersion, string entryPoint) => entryPoint;
        public string GetFullPath(string path) => Path.GetFullPath(path, CurrentDirectory);
        public Stream Read(string path) => File.OpenRead(path);
        public string GetDirectoryName(string path) => Path.GetDirectoryName(GetFullPath(path));
        public string Combine(params string[] paths) => Path.Combine(paths);
        public string GetPath(params string[] paths) => Path.Combine(paths);
    }

    /// <summary>
    /// Leaves every address as written, so the relative hrefs of the schema and linkbases resolve
    /// inside the temporary folder. TaxonomyPath is empty.
    /// </summary>
    sealed class SameAddress : AddressChanger
    {
        public override string TaxonomyPath => string.Empty;
        public override string TaxonomyVersion { protected get; set; }
        public override string ChangeHttpAddressesToLocal(string xsdPath) => xsdPath;
    }
}
