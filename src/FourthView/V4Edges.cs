/*
 * Evaluates an edge block into a flat array of vertex index pairs, checking each index against the
 * enclosing cell's vertices declared so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FourthView
{
	/// <summary>
	/// 辺を宣言するedgeブロックのカスタマイズ文法を表します。
	/// </summary>
	public class V4Edges : V4Container
	{
		public V4Edges(Token source) : base(source) { }
		public override Value GetValue()
		{
			List<Zenvatro.DXManager.Vertex4D> verts = Ancestors.OfType<V4Cell>().First().Vertices;
			List<short> edges = new List<short>();
			// Chaining state: -2 starts a chain, -1 means one index is out, otherwise it holds the
			// previous index, which opens the next pair. With 0 1 2, a -32768 separator, then 5 6,
			// edges become 0 1 1 2 5 6.
			short lastedge = -2;
			foreach (V4Node node in Childs)
			{
				Value val = node.GetValue();
				switch (val.Type)
				{
					case ValueType.Number:
						short num = (short)val.GetNumber();
						if (-32768 == num)
						{lastedge = -2; break;}
						if (0 <= num && num < verts.Count)
						{
							if (lastedge >= 0)
								edges.Add(lastedge);
							edges.Add(num);
							lastedge = lastedge == -2 ? (short)-1 : num;
						}
						else
							throw new V4Exception(node, "宣言された頂点の数を超えるか、負のインデックスが使用されています。");
						break;
					case ValueType.Edges:
						edges.AddRange(val.GetEdges());
						break;
					default:
						throw new V4Exception(node, "edgeブロック内には、数値およびlength()関数以外を記述することはできません。");
				}
			}
			return edges.ToArray();
		}
	}
}
