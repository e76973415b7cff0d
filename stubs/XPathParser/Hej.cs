// Replacement of the XPath engine API: object-model marker types; the work is handed to the XPath2 package.
namespace XPathParser.Hej.om
{
    public class NodeInfo { }
    public interface Sequence { }
    public interface GroundedValue : Sequence { }
}
