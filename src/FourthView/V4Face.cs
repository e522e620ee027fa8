/*
 * Evaluates a polygon block into a Face. Every child must yield a number, used as an index into
 * the enclosing cell's vertices declared so far, with 3 to 30 indices allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FourthView
{
	/// <summary>
	/// 面を宣言するpolygonブロックのカスタマイズ文法を表します。
	/// </summary>
	public class V4Face : V4Container
	{
		public V4Face(Token source) : base(source) { }
		public override Value GetValue()
		{
			// Color comes from the first ColorTag on this node, then its parent and outward; with
			// no ColorTag anywhere, FirstOrDefault gives 0.
			int resultColor = AncestorsAndSelf.SelectMany(
				def => def.Tags.OfType<ColorTag>().Select(tag => tag.Color)).FirstOrDefault();
			List<short> items = new List<short>();
			List<Zenvatro.DXManager.Vertex4D> verts = Ancestors.OfType<V4Cell>().First().Vertices;
			foreach (V4Node node in Childs)
			{
				Value val = node.GetValue();
				if (val.Type == ValueType.Number)
				{
					short num = (short)val.GetNumber();
					if (num < 0 || verts.Count <= num)
						throw new V4Exception(node, "宣言された頂点の数を超えるか、負のインデックスが使用されています。");
					items.Add(num);
				}
				else
					throw new V4Exception(node, "faceブロック内には、実数・面・およびそれらを戻り値とする関数以外を記述することはできません。");
			}
			if (items.Count < 3)
				throw new V4Exception(this, "1つの面における頂点は3つ以上なければなりません。");
			if (items.Count > 30)
				throw new V4Exception(this, "30角形を超える多角形を宣言することはできません。");
			return new Face(verts, items.ToArray(), resultColor);
		}
	}
}
