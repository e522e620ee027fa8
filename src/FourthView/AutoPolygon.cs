/*
 * Finds polygon faces of the nearest enclosing V4Cell by searching its edge graph for closed
 * vertex cycles whose length is one of the requested counts. The constructor snapshots the cell's
 * vertices, edges and existing faces. GetValue builds an adjacency table and runs a depth-first
 * search from every vertex, keeping the current path in the shared connected array. Paths that
 * leave the plane of their first vertices are pruned, and each closed cycle passes through AddFace
 * for de-duplication and the caller's predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
    class AutoPolygon
    {
        private List<Vertex4D> verts;
        private List<Face> faces;
        /// <summary>
        /// Faces the cell already has; a cycle with the same vertex set as one of these is never
        /// added.
        /// </summary>
        private List<Face> defined;
        /// <summary>
        /// Flat list of vertex-index pairs: entries 2k and 2k+1 form one edge.
        /// </summary>
        private short[] edges;
        private int color;

        /// <summary>
        /// Distinct accepted vertex counts in ascending order.
        /// </summary>
        private int[] nGons;
        /// <summary>
        /// Adjacency table: finder[v] lists every vertex that shares an edge with v.
        /// </summary>
        private short[][] finder;
        /// <summary>
        /// Start vertex of the current search, which is also the smallest index in any cycle it
        /// finds.
        /// </summary>
        private short finding;
        private int maxDistance;
        /// <summary>
        /// Current path: slot 0 is the start vertex and slot k is the k-th step from it.
        /// </summary>
        private short[] connected;
        private Func<List<Vertex4D>, short[], bool> predicate;

        public AutoPolygon(int[] args, V4Function f, Func<List<Vertex4D>, short[], bool> condition)
        {
            // First throws if f has no V4Cell ancestor; the color is the first ColorTag met
            // walking from f outward, or 0 when none exists.
            V4Cell parent = f.Ancestors.OfType<V4Cell>().First();
            color = f.AncestorsAndSelf
                .SelectMany(def => def.Tags.OfType<ColorTag>().Select(tag => tag.Color))
                .FirstOrDefault();
            verts = parent.Vertices;
            edges = parent.Edges.ToArray();
            defined = parent.Faces;
            faces = new List<Face>();

            nGons = args.Distinct().OrderBy(i => i).ToArray();
            if (nGons.Length == 0 || nGons[0] < 3)
                throw new V4Exception(f, "ひとつの面における頂点は3つ以上なければなりません。");
            
            // The largest requested count bounds the search depth and sizes the path buffer.
            maxDistance = nGons[nGons.Length - 1];
            if (maxDistance > 30)
                throw new V4Exception(f, "30角形を超える多角形を宣言することはできません。");

            connected = new short[maxDistance];
            predicate = condition;
        }
        
        public List<Face> GetValue()
        {
            // A non-empty result is returned again without searching.
            if (faces.Count > 0)
                return faces;

            int count = verts.Count;
            AddFinder();

            for (short index = 0; index < count; index++)
                FindFirstVertex(index);

            return faces;
        }

        private void AddFinder()
        {
            // A trailing unpaired entry is ignored; each edge is stored at both ends, so a
            // repeated edge yields a repeated neighbor.
            int limit = edges.Length - edges.Length % 2;
            List<short>[] cache = new List<short>[verts.Count];
            finder = new short[verts.Count][];
            for (int i = 0; i < verts.Count; i++)
                cache[i] = new List<short>();
            for (int i = 0; i < limit; i += 2)
            {
                cache[edges[i]].Add(edges[i + 1]);
                cache[edges[i + 1]].Add(edges[i]);
            }
            for (int i = 0; i < verts.Count; i++)
                finder[i] = cache[i].ToArray();
        }

        private void FindFirstVertex(short index)
        {
            finding = index;
            connected[0] = index;
            // Only neighbors above the start are taken here, and later steps admit only indices at
            // or above it, so each cycle is found from its smallest vertex.
            foreach (short edge in finder[index].Where(n => n > index))
            {
                FindSecondVertex(edge);
            }
        }

        private void FindSecondVertex(short index)
        {
            connected[1] = index;
            // Admitting n == finding lets a step return to the start at count 2, which never
            // matches because every count is at least 3.
            foreach (short edge in finder[index].Where(n => n != index && n >= finding))
            {
                FindFace(edge, 2);
            }
        }

        private void FindFace(short index, int count)
        {
            // Closing trace for a square 0-1-2-3: the start is 0, then 1, 2 and 3 fill slots 1 to
            // 3, and the step from 3 back to 0 arrives here with count 4.
            if (index == finding)
            {
                if (nGons.Any(i => i == count))
                {
                    AddFace(count);
                }
            }
            else if (count < maxDistance)
            {
                connected[count] = index;
                if (IsInPlane(count))
                {
                    short[] connectable = finder[index];
                    //linq
                    foreach (short n in connectable.Where(n =>
                        n >= finding && Enumerable.Range(1, count - 1).All(e => connected[e] != n)))
                        FindFace(n, count + 1);
                }
            }
        }

        private void AddFace(int count)
        {
            // Both directions around a cycle reach this point from the same start, and the second
            // one is rejected here as a duplicate.
            if (HasOverlap(count))
                return;

            short[] edges = new short[count];
            for (int i = 0; i < count; i++)
                edges[i] = connected[i];
            if (!predicate.Invoke(verts, edges))
                return;

            faces.Add(new Face(verts, edges, color));
        }

        private bool HasOverlap(int count)
        {
            return
                faces.Where(f => f.Edges.Length == count).Any(f => Agree(f.Edges, 0, count))
                || defined.Where(f => f.Edges.Length == count).Any(f => Agree(f.Edges, 0, count));
        }

        /// <summary>
        /// Recursively checks that connected[index..count-1] all occur somewhere in edges; since
        /// lengths are equal and order is ignored, a face matches when it has the same vertex set.
        /// </summary>
        private bool Agree(short[] edges, int index, int count)
        {
            for (int next = 0; next < edges.Length; next++)
            {
                if (connected[index] == edges[next])
                {
                    if (index == count - 1)
                        return true;
                    return Agree(edges, index + 1, count);
                }
            }
            return false;
        }

        private bool IsInPlane(int count)
        {
            // With fewer than four path vertices the points always share a plane; from count 3 on,
            // the new vertex is tested against the start vertex and the two vertices placed before
            // it.
            if (count < 3)
                return true;
            Vertex4D cross = new Vertex4D();
            cross.CrossProduct(verts[connected[0]], verts[connected[count - 2]], verts[connected[count - 1]], verts[connected[count]]);
            return cross.IsZero4D;
        }
    }
}
