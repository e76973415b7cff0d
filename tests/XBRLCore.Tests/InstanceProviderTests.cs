/*
 * Loads a small XBRL instance written inline through InstanceProvider and checks the model it
 * builds. It then saves that model, loads the saved stream again and compares the two. The inline
 * document reaches several cases at once: a context that duplicates another apart from its id, a
 * scenario with one explicit and one typed dimension member, a numeric fact with a unit, a text
 * fact, and a footnote link that points at a fact by id. The round trip shows which parts survive
 * saving: the schema reference, contexts, units, facts with their values, and the footnote with
 * its label, language and text.
 */
using System.Text;
using System.Xml;
using XBRLInstance;
using XBRLInstance.Factory;
using Xunit;

namespace XBRLCore.Tests;

public class InstanceProviderTests
{
    private const string Eg = "http://www.example.com/xbrl/eg";
    private const string Dim = "http://www.example.com/xbrl/eg/dim";

    private const string Xml = """
        <?xml version="1.0" encoding="utf-8"?>
        <xbrli:xbrl xmlns:xbrli="http://www.xbrl.org/2003/instance" xmlns:link="http://www.xbrl.org/2003/linkbase"
            xmlns:xlink="http://www.w3.org/1999/xlink" xmlns:xbrldi="http://xbrl.org/2006/xbrldi"
            xmlns:iso4217="http://www.xbrl.org/2003/iso4217" xmlns:eg="http://www.example.com/xbrl/eg"
            xmlns:dim="http://www.example.com/xbrl/eg/dim">
          <link:schemaRef xlink:type="simple" xlink:href="http://www.example.com/xbrl/ep/ep_main.xsd"/>
          <xbrli:context id="c1">
            <xbrli:entity><xbrli:identifier scheme="http://www.cbr.ru">1027700000000</xbrli:identifier></xbrli:entity>
            <xbrli:period><xbrli:instant>2024-12-31</xbrli:instant></xbrli:period>
          </xbrli:context>
          <xbrli:context id="c2">
            <xbrli:entity><xbrli:identifier scheme="http://www.cbr.ru">1027700000000</xbrli:identifier></xbrli:entity>
            <xbrli:period><xbrli:startDate>2024-01-01</xbrli:startDate><xbrli:endDate>2024-12-31</xbrli:endDate></xbrli:period>
            <xbrli:scenario>
              <xbrldi:explicitMember dimension="dim:RegionAxis">dim:Moscow</xbrldi:explicitMember>
              <xbrldi:typedMember dimension="dim:ContractAxis"><dim:ContractId>K-17</dim:ContractId></xbrldi:typedMember>
            </xbrli:scenario>
          </xbrli:context>
          <xbrli:context id="c3">
            <xbrli:entity><xbrli:identifier scheme="http://www.cbr.ru">1027700000000</xbrli:identifier></xbrli:entity>
            <xbrli:period><xbrli:instant>2024-12-31</xbrli:instant></xbrli:period>
          </xbrli:context>
          <xbrli:unit id="RUB"><xbrli:measure>iso4217:RUB</xbrli:measure></xbrli:unit>
          <eg:Assets id="f1" contextRef="c1" unitRef="RUB" decimals="2">1500.25</eg:Assets>
          <eg:Revenue contextRef="c2" unitRef="RUB" decimals="0">900</eg:Revenue>
          <eg:Comment contextRef="c3">Текст</eg:Comment>
          <link:footnoteLink xlink:type="extended" xlink:role="http://www.xbrl.org/2003/role/link">
            <link:loc xlink:type="locator" xlink:href="#f1" xlink:label="fact1"/>
            <link:footnote xlink:type="resource" xlink:label="note1" xlink:role="http://www.xbrl.org/2003/role/footnote" xml:lang="ru">Пояснение</link:footnote>
            <link:footnoteArc xlink:type="arc" xlink:arcrole="http://www.xbrl.org/2003/arcrole/fact-footnote" xlink:from="fact1" xlink:to="note1"/>
          </link:footnoteLink>
        </xbrli:xbrl>
        """;

    [Fact]
    public void Loads_an_instance_and_reads_back_what_it_saved()
    {
        var provider = new InstanceProvider();
        var instance = provider.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));

        Assert.Equal("http://www.example.com/xbrl/ep/ep_main.xsd", instance.SchemaReference.Href);
        // c3 equals c1 (ids are ignored), so it is merged and its fact moves to c1.
        Assert.Equal(2, instance.Contexts.Count);
        // After the merge both ids lead to the same context object, so lookups by the dropped id
        // still work.
        Assert.Same(instance.ContextsById["c1"], instance.ContextsById["c3"]);
        var scenario = instance.ContextsById["c2"].Scenario;
        // The dimension and member names are compared with their prefix resolved to the dim
        // namespace and dropped from the local name.
        Assert.Equal(new ExplicitMember(new XmlQualifiedName("RegionAxis", Dim), new XmlQualifiedName("Moscow", Dim)), Assert.Single(scenario.ExplicitMembers));
        // Unlike the explicit member, the expected names here keep the dim: prefix inside the
        // name, so the typed member's names are compared in their prefixed form.
        Assert.Equal(new TypedMember(new XmlQualifiedName("dim:ContractAxis", Dim), new XmlQualifiedName("dim:ContractId", Dim), "K-17"), Assert.Single(scenario.TypedMembers));
        Assert.Equal(new DateTime(2024, 1, 1), instance.ContextsById["c2"].Period.StartDate);
        Assert.Equal(new Unit("RUB", "iso4217:RUB"), Assert.Single(instance.Units));
        // Fact metrics also carry the prefixed name, eg:Assets, in the eg namespace.
        var assets = instance.Facts.Single(f => f.Metric == new XmlQualifiedName("eg:Assets", Eg));
        // Value, unit and decimals come back as the strings written in the document: 1500.25, RUB
        // and 2.
        Assert.Equal(("1500.25", "RUB", "2"), (assets.Value, assets.UnitRef, assets.Decimals));
        Assert.Equal("c1", instance.Facts.Single(f => f.Metric.Name == "eg:Comment").ContextRef);
        var locator = Assert.Single(Assert.Single(instance.FootNoteLinks).Locators);
        Assert.Equal("Пояснение", Assert.Single(locator.FootNotes).Text);

        using var saved = provider.SaveToStream(instance);
        // SaveToStream hands back a stream already rewound to the start, so it can be loaded again
        // without seeking.
        Assert.Equal(0, saved.Position);
        var reloaded = provider.LoadFromStream(saved);

        Assert.Equal(instance.SchemaReference, reloaded.SchemaReference);
        Assert.True(instance.Contexts.SetEquals(reloaded.Contexts));
        Assert.True(instance.Units.SetEquals(reloaded.Units));
        Assert.True(instance.Facts.SetEquals(reloaded.Facts));
        Assert.All(instance.Facts, f =>
        {
            // TryGetValue fetches the reloaded fact equal to f, so that value, unit, decimals and
            // precision can be compared field by field. The set comparison above uses only fact
            // equality.
            reloaded.Facts.TryGetValue(f, out var r);
            Assert.Equal((f.Value, f.UnitRef, f.Decimals, f.Precision), (r.Value, r.UnitRef, r.Decimals, r.Precision));
        });
        var reloadedLocator = Assert.Single(Assert.Single(reloaded.FootNoteLinks).Locators);
        // After the round trip the locator's Id is f1, the id of the Assets fact that the source's
        // #f1 href named.
        Assert.Equal("f1", reloadedLocator.Id);
        Assert.Equal(("note1", "ru", "Пояснение"), (reloadedLocator.FootNotes[0].Label, reloadedLocator.FootNotes[0].Lang, reloadedLocator.FootNotes[0].Text));
    }
}
