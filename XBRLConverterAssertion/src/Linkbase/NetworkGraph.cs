/*
 * Holds one network: a four-string tuple key and the set of arcs belonging to it, both supplied
 * through the internal constructor.
 */
using XBRLConverter.Assertion.Linkbase;
namespace XBRLConverter.Assertion.Linkbase;

public class NetworkGraph
{
    public Tuple<string, string, string, string> TupleNG { get; set; }
    public HashSet<Arc> NetworkRelationships { get; set; }

    internal NetworkGraph(Tuple<string, string, string, string> tuple, HashSet<Arc> network)
    {
        this.TupleNG = tuple;
        this.NetworkRelationships = network;
    }
}
