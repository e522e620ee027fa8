/*
 * Holds a 4D affine map as 25 public floats and applies it to vertices as [x y z w 1] × M, so the
 * fifth row adds a translation and the fifth column is never read. Rotations and the view matrix
 * are built in a row-major 25-float array (index row * 5 + col) and copied in with Set. MultiplyTo
 * appends a later map on the right, which is how the Rotate methods accumulate turns.
 */
using System;
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>
	/// 4次元の点を [x y z w 1] × M で写す 5 × 5 の同次行列（SharpDX と同じ行ベクトルの流儀。5行目が平行移動）
	/// </summary>
	public class Matrix5 : ITransform
	{
		public float r1c1, r1c2, r1c3, r1c4, r1c5,
			r2c1, r2c2, r2c3, r2c4, r2c5,
			r3c1, r3c2, r3c3, r3c4, r3c5,
			r4c1, r4c2, r4c3, r4c4, r4c5,
			r5c1, r5c2, r5c3, r5c4, r5c5;

		/// <summary>単位行列を作る</summary>
		public Matrix5()
		{
			Initialize();
		}

		/// <summary>左上の 4 × 4 を行ごとに与える。残りは単位行列</summary>
		public Matrix5(float m11, float m12, float m13, float m14,
			float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34,
			float m41, float m42, float m43, float m44)
		{
			Set(new[] {
				m11, m12, m13, m14, 0,
				m21, m22, m23, m24, 0,
				m31, m32, m33, m34, 0,
				m41, m42, m43, m44, 0,
				0, 0, 0, 0, 1 });
		}

		/// <summary>単位行列に戻す</summary>
		public void Initialize()
		{
			Set(IdentityElements());
		}

		private static float[] IdentityElements()
		{
			var m = new float[25];
			// Stepping by 6 through a row-major 5 × 5 array hits only the diagonal: 0, 6, 12, 18,
			// 24.
			for (int i = 0; i < 25; i += 6) m[i] = 1;
			return m;
		}

		private float[] Elements()
		{
			return new[] {
				r1c1, r1c2, r1c3, r1c4, r1c5,
				r2c1, r2c2, r2c3, r2c4, r2c5,
				r3c1, r3c2, r3c3, r3c4, r3c5,
				r4c1, r4c2, r4c3, r4c4, r4c5,
				r5c1, r5c2, r5c3, r5c4, r5c5 };
		}

		private void Set(float[] m)
		{
			r1c1 = m[0]; r1c2 = m[1]; r1c3 = m[2]; r1c4 = m[3]; r1c5 = m[4];
			r2c1 = m[5]; r2c2 = m[6]; r2c3 = m[7]; r2c4 = m[8]; r2c5 = m[9];
			r3c1 = m[10]; r3c2 = m[11]; r3c3 = m[12]; r3c4 = m[13]; r3c5 = m[14];
			r4c1 = m[15]; r4c2 = m[16]; r4c3 = m[17]; r4c4 = m[18]; r4c5 = m[19];
			r5c1 = m[20]; r5c2 = m[21]; r5c3 = m[22]; r5c4 = m[23]; r5c5 = m[24];
		}

		/// <summary>from 軸上の点が to 軸の方へ回る回転（軸は 0 から x, y, z, w）</summary>
		private static Matrix5 Rotation(int from, int to, float angle)
		{
			float[] m = IdentityElements();
			float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
			// Row from gets cos on the diagonal and sin in column to, so the from unit vector maps
			// to (cos, sin) in that plane. For example, from 0, to 1 and angle π/2 send (1, 0, 0,
			// 0) to (0, 1, 0, 0). The angle is in radians.
			m[from * 6] = m[to * 6] = cos;
			m[from * 5 + to] = sin;
			m[to * 5 + from] = -sin;
			var result = new Matrix5();
			result.Set(m);
			return result;
		}

		public static Matrix5 RotationXY(float angle) { return Rotation(0, 1, angle); }
		public static Matrix5 RotationYZ(float angle) { return Rotation(1, 2, angle); }
		public static Matrix5 RotationXZ(float angle) { return Rotation(0, 2, angle); }
		public static Matrix5 RotationXU(float angle) { return Rotation(0, 3, angle); }
		public static Matrix5 RotationYU(float angle) { return Rotation(1, 3, angle); }
		public static Matrix5 RotationZU(float angle) { return Rotation(2, 3, angle); }

		public void RotateXY(float angle) { MultiplyTo(RotationXY(angle)); }
		public void RotateYZ(float angle) { MultiplyTo(RotationYZ(angle)); }
		public void RotateXZ(float angle) { MultiplyTo(RotationXZ(angle)); }
		public void RotateXU(float angle) { MultiplyTo(RotationXU(angle)); }
		public void RotateYU(float angle) { MultiplyTo(RotationYU(angle)); }
		public void RotateZU(float angle) { MultiplyTo(RotationZU(angle)); }

		/// <summary>この行列に右から m を掛ける（this = this × m）</summary>
		public void MultiplyTo(Matrix5 m)
		{
			// Both operands are copied out before Set writes back, so m may be this itself. With
			// row vectors the product applies this first, then m.
			float[] a = Elements(), b = m.Elements(), r = new float[25];
			for (int row = 0; row < 5; row++)
				for (int col = 0; col < 5; col++)
					for (int k = 0; k < 5; k++)
						r[row * 5 + col] += a[row * 5 + k] * b[k * 5 + col];
			Set(r);
		}

		/// <summary>
		/// 4次元のビュー行列。x, y, z はそのまま、W' = (w + distance) / baseDepth。
		/// Vertex4D.Projection() の後、w = 0 の点は大きさを保ち、視点は w = -distance にある
		/// </summary>
		public static Matrix5 View(float distance, float baseDepth)
		{
			var result = new Matrix5();
			// For distance 3 and baseDepth 3, w = 0 gives W' = 1 and w = -3 gives 0. A baseDepth
			// of 0 gives infinite or NaN entries, not an exception.
			result.r4c4 = 1.0f / baseDepth;
			result.r5c4 = distance / baseDepth;
			return result;
		}

		public Vertex4D Transform(Vertex4D target)
		{
			Transform(ref target, ref target);
			return target;
		}

		public void Transform(ref Vertex4D target)
		{
			Transform(ref target, ref target);
		}

		public void Transform(ref Vertex4D target, ref Vertex4D result)
		{
			// Coordinates are copied to locals first because the other overloads pass the same
			// variable as target and result.
			float x = target.X, y = target.Y, z = target.Z, w = target.W;
			result.X = x * r1c1 + y * r2c1 + z * r3c1 + w * r4c1 + r5c1;
			result.Y = x * r1c2 + y * r2c2 + z * r3c2 + w * r4c2 + r5c2;
			result.Z = x * r1c3 + y * r2c3 + z * r3c3 + w * r4c3 + r5c3;
			result.W = x * r1c4 + y * r2c4 + z * r3c4 + w * r4c4 + r5c4;
			result.Color = target.Color;
		}
	}
}
