/*
 * Maps 4D vertices by choosing one signed input coordinate for each output coordinate, so each
 * transform is four signed axes and uses only sign changes, no arithmetic. Transforms come from
 * four-letter strings. They combine with * (left applied first), invert with ! and negate with
 * unary minus, and equality and hashing compare the four fields.
 */
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>座標軸の入れ替えと符号の反転による4次元の変換。"yXzw" は (x, y, z, w) を (y, -x, z, w) に写す</summary>
	public struct AxisTransform : ITransform
	{
		public static readonly AxisTransform Identity = new AxisTransform("xyzw");

		/// <summary>出力の各軸が受け取る、符号付きの入力軸</summary>
		public Axis X, Y, Z, W;

		/// <summary>4文字の軸名から作る（小文字は正、大文字は負の向き）</summary>
		public AxisTransform(string axes)
		{
			// The string needs at least four characters or indexing throws
			// IndexOutOfRangeException; characters after the fourth are ignored.
			X = AxisUt.FromChar(axes[0]);
			Y = AxisUt.FromChar(axes[1]);
			Z = AxisUt.FromChar(axes[2]);
			W = AxisUt.FromChar(axes[3]);
		}

		public Vertex4D Transform(Vertex4D target)
		{
			return new Vertex4D(target.GetElement(X), target.GetElement(Y), target.GetElement(Z), target.GetElement(W), target.Color);
		}

		public void Transform(ref Vertex4D target)
		{
			target = Transform(target);
		}

		public void Transform(ref Vertex4D target, ref Vertex4D result)
		{
			result = Transform(target);
		}

		/// <summary>出力軸 axis（符号付き）が受け取る入力軸</summary>
		private Axis Source(Axis axis)
		{
			// A negative axis is looked up through its positive counterpart and the answer's sign
			// is flipped, so Source(NX) is X negated.
			if (axis < 0) return Source(axis.Negate()).Negate();
			switch (axis)
			{
				case Axis.X: return X;
				case Axis.Y: return Y;
				case Axis.Z: return Z;
				case Axis.W: return W;
				default: return Axis.C;
			}
		}

		/// <summary>left を掛けてから right を掛ける変換</summary>
		public static AxisTransform operator *(AxisTransform left, AxisTransform right)
		{
			// Worked example: left xzYw with right yxzw gives X = left.Source(Y) = Z, Y =
			// left.Source(X) = X and Z = left.Source(Z) = NY, which is zxYw. It sends (1, 2, 3) to
			// (3, 1, -2), the same as applying xzYw and then yxzw.
			return new AxisTransform
			{
				X = left.Source(right.X),
				Y = left.Source(right.Y),
				Z = left.Source(right.Z),
				W = left.Source(right.W)
			};
		}

		/// <summary>逆変換</summary>
		public static AxisTransform operator !(AxisTransform source)
		{
			var result = new AxisTransform();
			Axis[] outputs = { Axis.X, Axis.Y, Axis.Z, Axis.W };
			Axis[] inputs = { source.X, source.Y, source.Z, source.W };
			// Output i that reads input a is undone by making output |a| read input i with a's
			// sign. For yXzw this sets result.Y = X and result.X = NY, giving Yxzw, which sends
			// (2, -1) back to (1, 2).
			for (int i = 0; i < 4; i++)
			{
				Axis input = inputs[i] < 0 ? inputs[i].Negate() : inputs[i];
				Axis output = inputs[i] < 0 ? outputs[i].Negate() : outputs[i];
				switch (input)
				{
					case Axis.X: result.X = output; break;
					case Axis.Y: result.Y = output; break;
					case Axis.Z: result.Z = output; break;
					case Axis.W: result.W = output; break;
				}
			}
			return result;
		}

		/// <summary>全ての軸の符号を反転した変換</summary>
		public static AxisTransform operator -(AxisTransform source)
		{
			return new AxisTransform { X = source.X.Negate(), Y = source.Y.Negate(), Z = source.Z.Negate(), W = source.W.Negate() };
		}

		public static bool operator ==(AxisTransform left, AxisTransform right)
		{
			return left.X == right.X && left.Y == right.Y && left.Z == right.Z && left.W == right.W;
		}

		public static bool operator !=(AxisTransform left, AxisTransform right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return obj is AxisTransform && this == (AxisTransform)obj;
		}

		public override int GetHashCode()
		{
			// The cast turns each signed axis into one byte (NW becomes 252), so the four fields
			// pack into 32 bits without overlap.
			return (byte)X | (byte)Y << 8 | (byte)Z << 16 | (byte)W << 24;
		}
	}
}
