/*
 * Builds and draws one polygonal face of a cell. The constructor appends a copy of each corner and
 * the centroid to the shared vertex list. Hole corners are written into the array given as formed
 * to SetVertices, and drawing reads the result array. RecalcColor derives a light factor, Draw
 * emits a ring strip between outer and hole corners, and AddDrawList sorts faces into a static
 * list that DrawFaceList walks for transparent drawing. SetSameSide pairs coincident faces of
 * neighbouring cells so that Draw can skip the second face of a pair.
 */
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
	public class Face
	{
		private const double er = 1e-06;

		/// <summary>
		/// Scratch buffer shared by every face. A strip needs 2*length+2 slots, so Draw fits faces
		/// of at most 30 edges.
		/// </summary>
		private static Vertex4D[] drawVertex = new Vertex4D[62];

		private static Face first = null;

		public short[] Edges;

		public bool Drawed;


		/// <summary>
		/// Index pairs of (outer corner, matching hole corner), followed by a repeat of the first
		/// pair so the strip closes; a triangle gives 8 entries.
		/// </summary>
		private short[] holedFace;

		private int center;

		private Vertex4D[] vertices;

		private Vertex4D[] result;

		private Face sameSide;

		private Face next;

		private float zIndex;

		private int color;

		private int viewColor;

		private bool colored;

		private float light = 0;

		private int length;


		private Face() { }

		public Face(List<Vertex4D> source, short[] edges, int color)
		{
			this.color = color;
			this.viewColor = color;
			// A color of 0 means there is no face color, so drawing lights each vertex's own color
			// instead.
			this.colored = color != 0;
			this.Edges = edges;
			this.length = edges.Length;
			this.holedFace = new short[length * 2 + 2];
			Vertex4D v = new Vertex4D();
			for (int i = 0; i < length; i++)
			{
				v.X += source[edges[i]].X;
				v.Y += source[edges[i]].Y;
				v.Z += source[edges[i]].Z;
				v.W += source[edges[i]].W;
				holedFace[i * 2] = edges[i];
				// The hole corner starts as a copy of the outer corner appended to the end of
				// source, and RecalcHole later moves it toward the centroid.
				holedFace[i * 2 + 1] = (short)source.Count;
				source.Add(source[edges[i]]);
			}
			v.Divide(length);
			center = source.Count;
			source.Add(v);

			holedFace[length * 2] = holedFace[0];
			holedFace[length * 2 + 1] = holedFace[1];
		}

		public void SetVertices(Vertex4D[] formed, Vertex4D[] result)
		{
			this.vertices = formed;
			this.result = result;
		}

		/// <summary>
		/// Places each hole corner at center + (corner - center) * holeSize, so 0 puts it on the
		/// centroid and 0.5 puts it halfway out; with center 0, corner 4 and holeSize 0.5 the
		/// result is 2. The hole corner keeps the outer corner's color.
		/// </summary>
		public void RecalcHole(float holeSize)
		{
			if (holeSize == 0)
			{
				for (int i = 0; i < length * 2; i+=2)
				{
					vertices[holedFace[i + 1]] = vertices[center];
					vertices[holedFace[i + 1]].Color = vertices[holedFace[i]].Color;
				}
			}
			else
			{
				int face, hole;
				for (int i = 0; i < length * 2; i += 2)
				{
					face = holedFace[i];
					hole = holedFace[i + 1];
					vertices[hole] = vertices[center] + (vertices[face] - vertices[center]) * holeSize;
					vertices[hole].Color = vertices[face].Color;
				}

			}
		}

		/// <summary>
		/// The light factor is the normal's X and Y weighted by 0.5 and 0.86025405, negated unless
		/// the % of normal and view vector is positive. Positive results are scaled by
		/// Polychoron.Light. Negative ones become -1 - light * Shadow: -0.4 with Shadow 0.5 gives
		/// -0.8, which MultiplyLight applies as keeping 80% of each channel.
		/// </summary>
		public void RecalcColor()
		{
			//外積で法線ベクトルを求める
			drawVertex[0] = (result[Edges[1]] - result[Edges[0]]) * (result[Edges[2]] - result[Edges[0]]);
			if (Polychoron.ZParallel)
			{
				//zの向きを無視する
				drawVertex[1].Multiply(0);
			}
			else
			{
				//視線ベクトルを求める
				drawVertex[1] = result[center];
			}
			//少し補正をかけて
			drawVertex[1].Z += Polychoron.ZDepth;

			//光の強さを角度から算出
			drawVertex[0].Normalize3D();
			light = (drawVertex[0].X * 0.5f + drawVertex[0].Y * 0.86025405f) *
				((drawVertex[0] % drawVertex[1]) > 0 ? 1 : -1);
			if (light>=0)
			{
				light *= Polychoron.Light;
			}
			else
			{
				light = -1 - light * Polychoron.Shadow;
			}

			if (colored)//多面体全体に面に基づく色がついている場合
			{
				drawVertex[0].Color = color;//変数drawVertexの[0]を使っていいのは、上で使用済みのため

				MultiplyLight(0);

				viewColor = drawVertex[0].Color;
			}
		}

		/// <summary>
		/// Skips this face when its partner, or the face itself when it is unpaired, is already
		/// drawn. When CellInterval is 0 it marks itself drawn, so the coincident face of the
		/// neighbouring cell is not drawn again.
		/// </summary>
		public void Draw()
		{
			if (sameSide.Drawed) return;//同じ面を描画しない
			if(Polychoron.CellInterval == 0)
			{
				Drawed = true;
			}

			if (colored)
			{	
				if (Polychoron.WGraduation)
				{
					// With WGraduation, the blue channel of each corner's own color is lit or
					// darkened on top of the face color; blue 100 with light 0.5 gives 177.
					byte bk;
					for (int i = 0; i < length * 2 + 2; i++)
					{
						drawVertex[i] = result[holedFace[i]];
						bk = drawVertex[i].b;
						drawVertex[i].Color = viewColor;
						drawVertex[i].b = light >= 0 ?
							(byte)(bk + (255 - bk) * light) :
							(byte)(bk * -light);
					}
				}
				else
				{
					for (int i = 0; i < length * 2 + 2; i++)
					{
						drawVertex[i] = result[holedFace[i]];
						drawVertex[i].Color = viewColor;
					}
				}
			}
			else
			{
				for (int i = 0; i < length * 2 + 2; i++)
				{
					drawVertex[i] = result[holedFace[i]];
					MultiplyLight(i);
				}
			}
			DG.DrawStrip(drawVertex, length*2);
		}

		/// <summary>
		/// A light above 0 moves each channel toward 255 by that fraction, and a light below 0
		/// scales it by -light; 0 leaves it unchanged. A channel of 100 with light 0.4 becomes 162.
		/// </summary>
		private void MultiplyLight(int index)
		{
			if (light > 0)
			{
				drawVertex[index].r = (byte)(drawVertex[index].r + (255 - drawVertex[index].r) * light);
				drawVertex[index].g = (byte)(drawVertex[index].g + (255 - drawVertex[index].g) * light);
				drawVertex[index].b = (byte)(drawVertex[index].b + (255 - drawVertex[index].b) * light);
			}
			else if (light < 0)
			{
				drawVertex[index].r = (byte)(drawVertex[index].r * -light);
				drawVertex[index].g = (byte)(drawVertex[index].g * -light);
				drawVertex[index].b = (byte)(drawVertex[index].b * -light);
			}
		}

		public void AddDrawList()
		{
			zIndex = result[center].Z * result[center].Magnitude;
			if(first==null)
			{
				first = this;
				next = null;
			}
			else if(zIndex>first.zIndex)
			{
				next = first;
				first = this;
			}
			else
			{
				Face prev = first;
				Face curr = first.next;
				// Equal keys go after existing entries, so faces added earlier stay first among
				// ties.
				while (curr != null && zIndex <= curr.zIndex)
				{
					prev = curr;
					curr = curr.next;
				}
				next = curr;
				prev.next = this;
			}
		}

		public void DrawTransparent()
		{
			if(colored)
			{
				drawVertex[0] = result[center];
				drawVertex[0].Color = viewColor;
				drawVertex[0].a = Polychoron.ClearRate;
				for (int i = 0; i < length; i++)
				{
					drawVertex[i + 1] = result[Edges[i]];
					drawVertex[i + 1].Color = viewColor;
					drawVertex[i + 1].a = Polychoron.ClearRate;
				}
				drawVertex[length + 1] = drawVertex[1];
			}
			else
			{
				drawVertex[0] = result[center];
				MultiplyLight(0);
				drawVertex[0].a = Polychoron.ClearRate;
				for (int i = 0; i < length; i++)
				{
					drawVertex[i + 1] = result[Edges[i]];
					MultiplyLight(i + 1);
					drawVertex[i + 1].a = Polychoron.ClearRate;
				}
				drawVertex[length + 1] = drawVertex[1];
			}
			
			DG.DrawFan(drawVertex, length);
		}

		/// <summary>
		/// Clears the list before faces are added again; each face's next is rewritten only when
		/// that face is added.
		/// </summary>
		public static void ResetDrawList()
		{
			first = null;
		}

		public static void DrawFaceList()
		{
			for(Face f = first;f!=null;f=f.next)
			{
				f.DrawTransparent();
			}
		}

		/// <summary>
		/// The copy shares Edges and holedFace with this face but reads the given arrays. Its
		/// sameSide, next and Drawed start unset, so SetSameSide must run before Draw is called on
		/// it.
		/// </summary>
		public Face Clone(Vertex4D[] newVertices, Vertex4D[] newResult)
		{
			return new Face()
			{
				Edges = this.Edges,
				holedFace = this.holedFace,
				center = this.center,
				color = this.color,
				viewColor = this.viewColor,
				colored = this.colored,
				light = this.light,
				length = this.length,

				vertices = newVertices,
				result = newResult
			};
		}

		/// <summary>
		/// For each unpaired face, searches only later cells for an unpaired face with the same
		/// corner count, centroid and corner set. A match links both faces to each other, and a
		/// face with no match is paired with itself.
		/// </summary>
		public static void SetSameSide(Polychoron target)
		{
			int cellLength = target.Cells.Length;
			for (int i = 0; i < cellLength; i++)
			{
				foreach (Face tree in target.Cells[i].Faces.Where(f => f.sameSide == null))
				{
					bool found = false;
					for (int n = i + 1; n < cellLength && !found; n++)
					{
						foreach (Face leaf in target.Cells[n].Faces.Where(f => f.sameSide == null))
						{
							if (NearEqual(tree, leaf))
							{
								tree.sameSide = leaf;
								leaf.sameSide = tree;
								found = true;
								break;
							}
						}
					}
					if (!found) tree.sameSide = tree;
				}
			}
		}

		private static bool NearEqual(Face f1, Face f2)
		{
			if (f1.length != f2.length) return false;

			if (!NearEqual(f1.vertices[f1.center], f2.vertices[f2.center])) return false;

			bool[] agreed = new bool[f1.length];
			return Agree(f1, f2, agreed, 0);
		}

		/// <summary>
		/// Order-free greedy match: the corner of f1 at index takes the first unused corner of f2
		/// within tolerance, then recurses to the next index. If the recursion fails, no other
		/// choice is tried.
		/// </summary>
		private static bool Agree(Face f1, Face f2, bool[] agreed, int index)
		{
			for (int i = 0; i < agreed.Length; i++)
			{
				if (agreed[i]) continue;
				if (NearEqual(f1.vertices[f1.Edges[index]], f2.vertices[f2.Edges[i]]))
				{
					agreed[i] = true;
					if (index + 1 == agreed.Length) return true;
					else
					{
						return Agree(f1, f2, agreed, index + 1);
					}
				}
			}
			return false;
		}

		private static bool NearEqual(Vertex4D a, Vertex4D b)
		{
			return a.X - er <= b.X && b.X <= a.X + er
				&& a.Y - er <= b.Y && b.Y <= a.Y + er
				&& a.Z - er <= b.Z && b.Z <= a.Z + er
				&& a.W - er <= b.W && b.W <= a.W + er;
		}

	}
}
