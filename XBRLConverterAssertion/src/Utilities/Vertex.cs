/*
 * A node of a directed graph with outgoing and incoming edge lists, degree counters and a weight.
 * CalculateWeight adds the vertex's own weight to the computed weights of its out-edge
 * destinations and caches the total.
 */
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Utilities
{
	public class Vertex
	{
		public string name;
		public List<Edge> outEdges = new List<Edge>();
		public List<Edge> inEdges = new List<Edge>();
		public int inDegree = 0;
		public int degree = 0;
		
		public int weight;
		public int myWeight = 0;
		private bool weightIsCalculated;
		
        public Vertex(string nm) {
        	this.name=nm;
        }
        
		internal int CalculateWeight()
		{
			if (weightIsCalculated)
				return weight;
			// Example: A (myWeight 1) pointing to B (2), which points to C (3), gives C 3, B 5 and
			// A 6. The cache flag is set only after the children return, so the graph reached from
			// here must be acyclic. A vertex reachable along two paths adds its weight once per
			// path, and later changes to myWeight or the edges are not picked up once the value is
			// cached.
			weight = myWeight;
			foreach (var edge in outEdges) {
				weight += edge.destination.CalculateWeight();
			}
			weightIsCalculated = true;
			return weight;	
		}
	}
}
