/*
 * Evaluates a vector block of up to four components, with missing ones left 0. Plain numbers give
 * one Vertex4D. A component given as a number list adds an alternative value for that axis, and
 * the result becomes a vertex list, which V4Cell accepts as a vector list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>
	/// ベクトルのカスタマイズ文法を表します。
	/// </summary>
	public class V4Vector : V4Container
	{
		public V4Vector(Token source) : base(source) { }
		const double d1 = -0.1381966011250105;
		const double d2 = 0.8618033988749895;
		const double d3 = 0.447213595499958;
		public override Value GetValue()
		{
			Vertex4D vert = new Vertex4D();
			float[] elements = new float[4];
			float[] command = new float[] {float.NaN, float.NaN, float.NaN, float.NaN};
			//上位の階層の中で定義されている頂点の色を継承する。
			int color = -1;
			// Only the nearest ColorTag counts, OR'ed with DG.BLACK; without one, color stays -1.
			foreach (int item in AncestorsAndSelf.SelectMany(
				def => def.Tags.OfType<ColorTag>().Select(tag => tag.Color)))
			{
				color = item | DG.BLACK;
				break;
			}
			int iterator = 0;
			foreach (V4Node node in Childs)
			{
				if (iterator >= 4)
					throw new V4Exception(node, "5次元以上のベクトルを宣言することはできません。");
				Value val = node.GetValue();
				switch (val.Type)
				{
					case ValueType.Number:
						elements[iterator] = (float)val.GetNumber();
						break;
					case ValueType.NumberList:
						{
							// Element 0 is the component's value and element 1 its alternative;
							// NaN left in command marks axes without one.
							double[] vs = val.GetNumberList();
							elements[iterator] = (float)vs[0];
							command[iterator] = (float)vs[1];
						} break;
					default:
						throw new V4Exception(node, "ベクトルの要素に実数以外を含めることはできません。");
				}
				iterator++;
			}
			if (command.All(f => float.IsNaN(f)))
				return new Vertex4D(elements[0], elements[1], elements[2], elements[3], color);
			List<Vertex4D> result = new List<Vertex4D>();
			result.Add(new Vertex4D(elements[0], elements[1], elements[2], elements[3], color));
			Action<float>[] accessors = new Action<float>[] {f => vert.X = f, f => vert.Y = f, f => vert.Z = f, f => vert.W = f};
			// For each axis with an alternative, every entry present before that axis is loaded
			// into vert, has that axis set to the alternative and is appended, so k such axes give
			// 2^k entries.
			for (int i = 0; i < iterator; i++)
			{
				if (!float.IsNaN(command[i]))
				{
					int count = result.Count;
					for (int j = 0; j < count; j++)
					{
						vert = result[j];
						accessors[i](command[i]);
						result.Add(vert);
					}
				}
			}
			return result;
		}
	} //class V4Vector
} //namespace FourthView
