/*
 * Builds a Cell from a cell block. The block's tags give the name and normal orientation. Children
 * are then evaluated in order, appending Copy-expanded vertices, edge index pairs and faces to
 * lists on this node. Edge and face children read this vertex list through their nearest V4Cell
 * ancestor, so vertices may not follow a face. Afterwards it checks limits, derives a normal
 * unless one was given or suppressed, and packs the lists into the Cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>
	/// 胞のカスタマイズ文法を表します。
	/// </summary>
	public class V4Cell : V4Container, IVariantList
	{
		/// <summary>
		/// Variable table for this cell, searched before the polychoron's by V4Reference; GetValue
		/// never clears it.
		/// </summary>
		private Dictionary<string, Value> varList;
		private List<Vertex4D> verts = new List<Vertex4D>();
		private List<short> edges = new List<short>();
		private List<Face> faces = new List<Face>();
		public V4Cell(Token source)
			: base(source)
		{
			varList = new Dictionary<string,Value>();
		}
		public Dictionary<string, Value> VariantList { get { return varList; } }
		public List<Vertex4D> Vertices { get { return verts; } }
		public List<Face> Faces { get { return faces; } }
		public List<short> Edges { get { return edges; } }
		/// <summary>
		/// Cellブロックの頂点から、外積を計算して法線ベクトルを取得します。
		/// </summary>
		/// <param name="normal">法線ベクトルの格納先。</param>
		private void GetNormal(Vertex4D[] verts, int invariantCount, ref Vertex4D normal)
		{
			Vertex4D c = new Vertex4D();
			for (int i = 0; i < invariantCount; i++) { c.Add(ref verts[i]); }
			c.Divide(invariantCount);
			if (invariantCount >= 4)
			{
				normal.CrossProduct(c, verts[0], verts[1], verts[2]);
				if (normal.IsZero4D)
					for (int i = 2; i < invariantCount - 1 && normal.IsZero4D; i++)
						normal.CrossProduct(c, verts[0], verts[i], verts[i + 1]);
			}
			if (Vertex4D.DotProduct4D(ref c, ref normal) < 0 ^ normal.Color == 1)
				normal.Negate();
			normal.Normalize4D();
			normal.Color = -1;
		}
		/// <summary>
		/// このノードが表す値を取得します。
		/// </summary>
		/// <returns>このノードが表す値が記録された、Cellオブジェクトを格納しているValueオブジェクト。</returns>
		public override Value GetValue ()
		{
			// Cleared first because Edges and Faces children read Vertices while the loop below
			// runs, so a repeated evaluation starts empty.
			verts.Clear();
			edges.Clear();
			faces.Clear();
			Vertex4D normal = new Vertex4D();
			string name = "";
			int vertCount = 0;
			bool isDeclarable = true;
			// Color on normal acts as a flag here: 1 after a Back tag, -1 after NonDirectional,
			// and -1 makes the end skip GetNormal.
			foreach (Tag tag in Tags)
				switch (tag.Type)
				{
					case TagType.Name:
						name = ((NameTag)tag).Name;
						break;
					case TagType.Back:
						normal.Color = 1;
						break;
					case TagType.NonDirectional:
						normal.Color = -1;
						break;
				}
			Value val;
			Vertex4D v;
			foreach (V4Node node in Childs)
			{
				val = node.GetValue();
				switch (val.Type)
				{
					case ValueType.Vector:
						if (!isDeclarable)
							throw new V4Exception(node, "1つのCellブロック内では、Faceブロックより後に頂点を宣言することはできません。");
						v = val.GetVertex();
						IVertexCloner cl = TransList.Identity;
						bool isNormal = false;
						foreach (Tag tag in node.Tags)
						{
							// A Name tag on a vector marks it as the explicit normal instead of a
							// vertex; Copy tags after it are not read.
							if (tag.Type == TagType.Name)
							{
								isNormal = true;
								break;
							}
							if (tag.Type == TagType.Copy)
								cl = VertexClonerUt.Compound(cl, ((CopyTag)tag).GetValue());
						}
						if (isNormal)
						{
							normal = v;
							normal.Color = -1;
							break;
						}
						cl.VertexClone(verts, v);
						vertCount = verts.Count;
						break;
					case ValueType.VectorList:
						if (!isDeclarable)
							throw new V4Exception(node, "1つのCellブロック内では、Faceブロックより後に頂点を宣言することはできません。");
						List<Vertex4D> vl = val.GetVertexList();
						IVertexCloner c2 = node.Tags.OfType<CopyTag>().Aggregate(
							(IVertexCloner)TransList.Identity, (c, tag) => VertexClonerUt.Compound(c, tag.GetValue()));
						c2.VertexClone(verts, vl);
						vertCount = verts.Count;
						break;
					case ValueType.Edges:
						edges.AddRange(val.GetEdges());
						break;
					case ValueType.Face:
					case ValueType.FaceList:
						// From the first face on, vertex declarations throw, so faces are only
						// checked against a complete vertex list.
						isDeclarable = false;
						faces.AddRange(val.GetFaceList());
						break;
					case ValueType.None:
						break;
					default:
						throw new V4Exception(node, "Cellブロックの中に頂点・辺・面および変数以外を直接宣言することはできません。");
				}
			}
			if (vertCount > 1024)
				throw new V4Exception(this, "1つの胞に1024を超える頂点を宣言することはできません。");
			if (edges.Count > 2048)
				throw new V4Exception(this, "1つの胞に1024を超える辺を宣言することはできません。");
			Vertex4D[] v4verts = verts.ToArray();
			if (normal.Color != -1)
				GetNormal(v4verts, vertCount, ref normal);
			// An odd trailing index has no partner and is dropped so the edges stay in pairs.
			if (edges.Count % 2 == 1)
				edges.RemoveAt(edges.Count - 1);
			return new Cell(v4verts, normal, faces.ToArray(), edges.ToArray(), vertCount, name);
		}
	} //class V4Cell
} //namespace FourthView
