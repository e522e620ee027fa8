/*
 * Holds a 20-byte vertex whose layout matches DG's vertex declaration, a four-float position
 * followed by a packed color, and also serves as a 4D vector type. Instance methods change the
 * vertex in place, while static methods and operators return new values. Between two vertices, *
 * is the 3D cross product and % the 3D dot product, both ignoring W; DotProduct4D, Angle and
 * CrossProduct use all four components.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenvatro.DXManager
{
 	/// <summary>
	/// The structure of vertices 4D.  They are used for vertex buffer.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct Vertex4D
	{
		[FieldOffset(0)]
		public float X;
		[FieldOffset(4)]
		public float Y;
		[FieldOffset(8)]
		public float Z;
		[FieldOffset(12)]
		public float W;

		/// <summary>
		/// Color shares bytes 16–19 with b, g, r and a. On a little-endian machine 0xAARRGGBB
		/// stores blue in byte 16 and alpha in byte 19, so SetA changes only the alpha of Color.
		/// </summary>
		[FieldOffset(16)]
		public int Color;
		[FieldOffset(16)]
		public byte b;
		[FieldOffset(17)]
		public byte g;
		[FieldOffset(18)]
		public byte r;
		[FieldOffset(19)]
		public byte a;

		public Vertex4D(float x, float y, float z, float w, int Color)
		{
			// The overlapping bytes must be assigned for the struct constructor to compile; Color
			// then overwrites them.
			b = g = r = a = 0;
			X = x;
			Y = y;
			Z = z;
			W = w;
			this.Color = Color;
		}

		public void SetA(byte a)
		{
			this.a = a;
		}

		/// <summary>
		/// 透視変形
		/// </summary>
		public void Projection()
		{
			// A W of 0 yields infinities or NaN. Afterward W is 1, so projecting twice changes
			// nothing.
			X /= W;
			Y /= W;
			Z /= W;
			W = 1;
		}

		public override string ToString()
		{
			return string.Format("({0,7:F3}, {1,7:F3}, {2,7:F3}, {3,7:F3})#{4:x8}", X, Y, Z, W, Color);
		}

		/// <summary>
		/// Returns −(this · origin) with origin's W raised by distance; this = (0, 0, 0, 1), origin
		/// W 0 and distance 5 give −5.
		/// </summary>
		public float Get4DInnerProduct(ref Vertex4D origin, float distance)
		{
			return -X * origin.X - Y * origin.Y - Z * origin.Z - (distance + origin.W) * W;
		}

		public float Get3DInnerProduct(float distance)
		{
			return -X * X - Y * Y - (distance + Z) * Z;
		}

		public void Normalize3D()
		{
			// Only X, Y and Z are scaled; W is set to 1 rather than kept, and a zero-length vector
			// turns into NaN.
			float l = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
			X /= l;
			Y /= l;
			Z /= l;
			W = 1;
		}

		public void Normalize4D()
		{
			float l = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			X /= l;
			Y /= l;
			Z /= l;
			W /= l;
		}

		/// <summary>
		/// Sets this to a vector perpendicular to the edges arg1 − origin, arg2 − origin and arg3 −
		/// origin. The arguments arrive by value, so Subtract alters only the copies, and Color is
		/// left as it was.
		/// </summary>
		public void CrossProduct(Vertex4D origin, Vertex4D arg1, Vertex4D arg2, Vertex4D arg3)
		{
			arg1.Subtract(ref origin);
			arg2.Subtract(ref origin);
			arg3.Subtract(ref origin);
			// a to f are the 2 × 2 minors of arg2 and arg3. Each result component expands a 4 × 4
			// determinant along arg1, so the result dotted with any of the three edges is 0.
			float a = arg2.Z * arg3.W - arg2.W * arg3.Z;
			float b = arg2.Y * arg3.W - arg2.W * arg3.Y;
			float c = arg2.Y * arg3.Z - arg2.Z * arg3.Y;
			float d = arg2.X * arg3.W - arg2.W * arg3.X;
			float e = arg2.X * arg3.Z - arg2.Z * arg3.X;
			float f = arg2.X * arg3.Y - arg2.Y * arg3.X;

			X = arg1.Y * a - arg1.Z * b + arg1.W * c;
			Y = -arg1.X * a + arg1.Z * d - arg1.W * e;
			Z = arg1.X * b - arg1.Y * d + arg1.W * f;
			W = -arg1.X * c + arg1.Y * e - arg1.Z * f;
		}

		/// <summary>
		/// The same expansion without an origin, for vectors that are already relative to one; the
		/// result's Color is -1.
		/// </summary>
		public static Vertex4D CrossProduct(
			Vertex4D arg1, Vertex4D arg2, Vertex4D arg3)
		{
			float a = arg2.Z * arg3.W - arg2.W * arg3.Z;
			float b = arg2.Y * arg3.W - arg2.W * arg3.Y;
			float c = arg2.Y * arg3.Z - arg2.Z * arg3.Y;
			float d = arg2.X * arg3.W - arg2.W * arg3.X;
			float e = arg2.X * arg3.Z - arg2.Z * arg3.X;
			float f = arg2.X * arg3.Y - arg2.Y * arg3.X;
			return new Vertex4D(
			  arg1.Y * a - arg1.Z * b + arg1.W * c,
			  -arg1.X * a + arg1.Z * d - arg1.W * e,
			  arg1.X * b - arg1.Y * d + arg1.W * f,
			  -arg1.X * c + arg1.Y * e - arg1.Z * f, -1);
		}

		public bool IsZero4D
		{
			// Every component must lie within 2.5e-6 of zero.
			get	{ return Math.Abs(X) <= 0.0000025f
						  && Math.Abs(Y) <= 0.0000025f
						  && Math.Abs(Z) <= 0.0000025f
						  && Math.Abs(W) <= 0.0000025f; }
		}

		public bool IsZero3D
		{
			get { return Math.Abs(X) <= 0.0000025f
						  && Math.Abs(Y) <= 0.0000025f
						  && Math.Abs(Z) <= 0.0000025f; }
		}

		public void Negate()
		{
			X = -X;
			Y = -Y;
			Z = -Z;
			W = -W;
		}

		public void Add(ref Vertex4D arg)
		{
			X += arg.X;
			Y += arg.Y;
			Z += arg.Z;
			W += arg.W;
		}

		public void Subtract(ref Vertex4D arg)
		{
			X -= arg.X;
			Y -= arg.Y;
			Z -= arg.Z;
			W -= arg.W;
		}

		public void Divide(float value)
		{
			X /= value;
			Y /= value;
			Z /= value;
			W /= value;
		}

		public void Multiply(float value)
		{
			X *= value;
			Y *= value;
			Z *= value;
			W *= value;
		}

		public float GetElement(Axis axis)
		{
			// Negative axes return the negated component; any other value, such as 0, gives 0.
			switch (axis)
			{
				case Axis.NX:
					return -X;
				case Axis.X:
					return X;
				case Axis.NY:
					return -Y;
				case Axis.Y:
					return Y;
				case Axis.NZ:
					return -Z;
				case Axis.Z:
					return Z;
				case Axis.NW:
					return -W;
				case Axis.W:
					return W;
				default:
					return 0;
			}
		}

		public static float DotProduct4D(ref Vertex4D left, ref Vertex4D right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z + left.W * right.W;
		}

		public static float Angle(ref Vertex4D left, ref Vertex4D right)
		{
			// The cosine is clamped to [−1, 1] so that rounding just past 1 cannot make Acos
			// return NaN; a zero-length input still gives NaN.
			return (float)Math.Acos(
				Math.Min(1.0, Math.Max(-1.0,
				(left.X * right.X
				+ left.Y * right.Y
				+ left.Z * right.Z
				+ left.W * right.W)
				/ (Math.Sqrt(left.X * left.X + left.Y * left.Y + left.Z * left.Z + left.W * left.W)
				*  Math.Sqrt(right.X * right.X + right.Y * right.Y + right.Z * right.Z + right.W * right.W)))));
		}

		public static float DotProduct4D(Vertex4D left, Vertex4D right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z + left.W * right.W;
		}

		public float Magnitude
		{
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }
		}

		/// <summary>
		/// Binary + and −, the cross product * and CrossProduct set Color to -1, opaque white,
		/// while unary −, scalar * and / keep the vertex's own color.
		/// </summary>
		public static Vertex4D operator +(Vertex4D left, Vertex4D right)
		{
			return new Vertex4D(left.X + right.X, left.Y + right.Y, left.Z + right.Z,
								left.W + right.W, -1);
		}

		public static Vertex4D operator -(Vertex4D left, Vertex4D right)
		{
			return new Vertex4D(left.X - right.X, left.Y - right.Y, left.Z - right.Z,
								left.W - right.W, -1);
		}

		public static Vertex4D operator *(Vertex4D left, Vertex4D right)
		{
			return new Vertex4D(
			  left.Y * right.Z - left.Z * right.Y,
			  left.Z * right.X - left.X * right.Z,
			  left.X * right.Y - left.Y * right.X, 1, -1);
		}

		public static float operator %(Vertex4D left, Vertex4D right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static Vertex4D operator -(Vertex4D arg)
		{
			return new Vertex4D(-arg.X, -arg.Y, -arg.Z, -arg.W, arg.Color);
		}

		public static Vertex4D operator *(Vertex4D left, float right)
		{
			return new Vertex4D(left.X * right, left.Y * right, left.Z * right, left.W * right, left.Color);
		}

		public static Vertex4D operator /(Vertex4D left, float right)
		{
			return new Vertex4D(left.X / right, left.Y / right, left.Z / right, left.W / right, left.Color);
		}
	}
}
