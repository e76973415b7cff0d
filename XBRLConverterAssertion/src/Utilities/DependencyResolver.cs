using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Assertion.Utilities
{
    /// <summary>
    /// A directed edge: the source depends on the destination.
    /// </summary>
    public class Edge
    {
        public Vertex source;
        public Vertex destination;

        public Edge(Vertex s, Vertex d) {
            this.source = s;
            this.destination = d;
        }
    }

    public class Graph {

        /// <summary>
        /// It is the list that contains all dependencies between taxonomy concepts.
        /// </summary>
        public List<Vertex> Vertexes { get; set; } = new List<Vertex>();

        /// <summary>
        /// Adds an edge from every vertex named from to every vertex named to. If no vertex matches
        /// to, a null edge is still added to the out-edges, and readers of outEdges must expect
        /// that.
        /// </summary>
        public void AddEdge(string from, string to)
        {
            Edge outEdge = null;
            foreach (Vertex item in Vertexes)
            {
                if (item.name.Equals(from))
                {
                    foreach (Vertex i in Vertexes)
                    {
                        if (i.name.Equals(to))
                        {
                            // When several vertices share the target name, only the last edge
                            // created is recorded on the source.
                            outEdge = new Edge(item, i);
                            i.inEdges.Add(outEdge);
                        }
                    }
                    item.outEdges.Add(outEdge);
                }
            }
        }

        /// <summary>
        /// This method resolve the dependency between relationships with in resource.
        /// The unresolved variable defined to keep track of cyclic dependency is exists.
        /// </summary>
        /// <param name="currentVertex">Refer the currently executed vertex.</param>
        /// <param name="resolved">This reference argument property includes the list of resolved taxonomy concepts.</param>
        /// <param name="unresolved">
        /// This reference argument property includes the list of unresolved taxonomy concepts.
        /// </param>
        /// <param name="shouldSort">
        /// This flag is passed on unchanged to the recursive calls.
        /// Dependencies are always visited in descending order of weight.
        /// </param>
        public void DependencyResolve(Vertex currentVertex, ref List<Vertex> resolved, ref List<Vertex> unresolved, bool shouldSort) {
            // Marking the vertex before its children lets a revisit within the current path be
            // caught as a cycle.
            unresolved.Add(currentVertex);

            // Heavier dependencies are visited first, which fixes their position in resolved. The
            // null edges left by AddEdge are skipped.
            foreach (var edge in currentVertex.outEdges.Where(v => v != null).Select(v => v.destination).OrderByDescending(v => v.weight).ToList())
            {
                if (!resolved.Contains(edge))
                {
                    // Reaching a vertex that is still on the current path means a cycle, so the
                    // method throws instead of recursing forever.
                    if (unresolved.Contains(edge))
                    {
                        throw new XbrlException("Обнаружена циклическая зависимость: " + currentVertex.name + " --> " + edge.name);
                    }

                    DependencyResolve(edge, ref resolved, ref unresolved, shouldSort);
                }
            }

            // Post-order: a vertex is appended only after all of its dependencies, so resolved
            // lists dependencies first.
            resolved.Add(currentVertex);
            unresolved.Remove(currentVertex);
        }

        /// <summary>
        /// Provides list of all vertices with in degree value as zero.
        /// This method will be executed per taxonomy linkable baises we are using. 
        /// Since we require support of kahn's algorithm for cyclic dependency detection and resolve.
        /// </summary>
        public Queue<Vertex> GetVerticesInDegreeZero() { 
            // resetting the in degree of all vertices.
            foreach(Vertex item in Vertexes)
            {
                // Counts are rebuilt on every call, so calling this again does not accumulate
                // stale degrees.
                item.inDegree = 0;
            }

            //the for loop added to calculate the indegree for all current verticies
            foreach (Vertex item in Vertexes)
            {
                // for loop added to calculate the number of out edege exists in current vertices
                foreach (Edge edge in item.outEdges)
                {
                    Vertex destination = edge?.destination;
                    // Skips the null edges left by AddEdge when the target name was missing.
                    if (destination != null)
                        ++destination.inDegree;
                }
            }

            Queue<Vertex> verticesInDegreeZero = new Queue<Vertex>();
            // This loop will add the vertices with in_degree value as 0 in to the queue.  
            foreach (Vertex item in Vertexes)
            {
                // Vertices with no incoming edge become the starting set; on a full cycle the
                // queue comes back empty.
                if (item.inDegree == 0)
                    verticesInDegreeZero.Enqueue(item);
            }

            return verticesInDegreeZero;
        }
    }
}
