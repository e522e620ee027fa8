/*
 * Builds row-vector, left-handed view and projection matrices. The x and y scales come from
 * DG.Width and DG.Height, so DG.Initialize must have stored the view size first. The negative
 * height term makes +y point up on screen.
 */
using System;
using SharpDX;

namespace Zenvatro.DXManager
{

	public static class MatrixUt
	{
		/// <summary>
		/// OrthoLH Contraction Matrix
		/// </summary>
		public static SharpDX.Matrix OrthoLH(float zNear, float zFar)
		{
			// Depth becomes (z − zNear) / d, which is 0 at zNear and 1 at zFar.
			float d = zFar - zNear;
			float w2 = 2.0f / DG.Width;
			float h2 = -2.0f / DG.Height;

			return new SharpDX.Matrix(
				w2, 0, 0, 0,
				0, h2, 0, 0,
				0, 0, 1 / d, 0,
				-w2 / 2, -h2 / 2, -zNear / d, 1);
		}

		/// <summary>
		/// 透視変換マトリックス（レンズの輪郭を取る）
		/// </summary>
		public static Matrix PerspectiveLH(float zBase, float zNear, float zFar)
		{
			// The third column copies z into w for the perspective divide, and depth comes out as
			// p × (1 − zNear / z): 0 at z = zNear and 1 at z = zFar. With Initialize's values 600,
			// 60 and 6000, a point at z = 600 spans one pixel per unit; LookAtLH(0, 0, 0, 600)
			// puts the origin at that depth.
			float p = zFar / (zFar - zNear);
			float w2 = 2.0f / DG.Width * zBase;
			float h2 = -2.0f / DG.Height * zBase;

			return new Matrix(
						   w2, 0, 0, 0,
						   0, h2, 0, 0,
						   0, 0, p, 1,
						   -w2 / 2, -h2 / 2, -p * zNear, 0);
		}

		public static void PerspectiveLH(float zBase, float zNear, float zFar, out Matrix result)
		{
			float p = zFar / (zFar - zNear);
			float w2 = 2.0f / DG.Width * zBase;
			float h2 = -2.0f / DG.Height * zBase;

			result = new Matrix(
						   w2, 0, 0, 0,
						   0, h2, 0, 0,
						   0, 0, p, 1,
						   -w2 / 2, -h2 / 2, -p * zNear, 0);
		}

		/// <summary>
		/// ビュー変換マトリックス（見る位置を区別する）
		/// </summary>
		public static Matrix LookAtLH(float x, float y, float z, float distance)
		{
			return new Matrix(
						   1, 0, 0, 0,
						   0, 1, 0, 0,
						   0, 0, 1, 0,
						   -x, -y, -z + distance, 1);
		}

		/// <summary>
		/// ビュー変換マトリックス（見る位置を区別して、Y軸で回転させる）
		/// </summary>
		public static Matrix LookAtLH(float x, float y, float z, float yRotate, float distance)
		{
			// The scene is turned about Y by −yRotate, and the translation row is (−x, −y, −z)
			// turned the same way, with distance then added on z.
			float sin = (float)Math.Sin(-yRotate);
			float cos = (float)Math.Cos(-yRotate);

			return new Matrix(
						   cos, 0, -sin, 0,
						   0, 1, 0, 0,
						   sin, 0, cos, 0,
						   -x * cos - z * sin, -y, x * sin - z * cos + distance, 1);
		}
	}
}
