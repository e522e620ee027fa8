/*
 * Evaluates a face block by concatenating the faces its children yield, single faces and nested
 * lists alike. The returned List<Face> converts implicitly to a face-list Value that V4Cell
 * appends.
 */
using System;
using System.Collections.Generic;

namespace FourthView
{
	/// <summary>
	/// 面リストを宣言するfaceブロックのカスタマイズ文法を表します。
	/// </summary>
	public class V4FaceList : V4Container
	{
		public V4FaceList(Token source) : base(source) { }
		public override Value GetValue()
		{
			List<Face> faces = new List<Face>();
			foreach (V4Node node in Childs)
			{
				Value val = node.GetValue();
				switch (val.Type)
				{
					case ValueType.Face:
						faces.Add(val.GetFace());
						break;
					case ValueType.FaceList:
						faces.AddRange(val.GetFaceList());
						break;
					default:
						throw new V4Exception(node, "faceブロック内には、実数およびpolygon()関数以外を記述することはできません。");
				}
			}
			return faces;
		}
	}
}
