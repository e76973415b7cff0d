/*
 * Base for locators and resources, holding their shared xlink fields; the parameterless
 * constructor leaves them unset for subclasses to fill.
 */
namespace XBRLConverter.Assertion.Linkbase;

public abstract class ExtendedLinkElement
{
    public string LocalName { get; set; }
    public string Label { get; set; }
    public string Role { get; set; }
    public string Title { get; set; }
    public string Id { get; set; }

    protected ExtendedLinkElement()
    {
    }

    public ExtendedLinkElement(string label)
    {
        Label = label; 
    }

}
