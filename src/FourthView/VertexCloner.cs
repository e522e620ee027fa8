/*
 * Builds vertex copies: each cloner is a sequence of transforms and appends one transformed copy
 * of the target per transform. TransList holds axis transforms and always starts with the
 * identity. The matrix cloners use a single matrix or a running product of one. CompoundCloner
 * combines two cloners as every pairing and AddtionalCloner as a concatenation; their Compound
 * helpers merge two TransLists directly instead of wrapping them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
	public class TransList : IEnumerable<AxisTransform>, IVertexCloner
	{
		public static readonly TransList Identity = new TransList(new AxisTransform[] { AxisTransform.Identity });

		private readonly AxisTransform[] data;

		public int Length
		{
			get { return data.Length; }
		}


		public TransList(params string[] source)
			: this(source.Select(s => new AxisTransform(s)).ToArray())
		{
		}

		public TransList(AxisTransform source)
		{
			data = new AxisTransform[] { AxisTransform.Identity, source };
		}

		/// <summary>
		/// Prepends the identity unless the first element already equals it, so index 0 always
		/// holds the identity; an empty array fails on source[0].
		/// </summary>
		public TransList(AxisTransform[] source)
		{
			//恒等変換は必ずIDの順番0
			if (source[0] != AxisTransform.Identity)
			{
				data = new AxisTransform[source.Length + 1];
				data[0] = AxisTransform.Identity;
				for (int i = 0; i < source.Length; i++)
				{
					data[i + 1] = source[i];
				}
			}
			else
			{
				data = source;
			}
		}

		public IEnumerator<AxisTransform> GetEnumerator()
		{
			return ((IEnumerable<AxisTransform>)data).GetEnumerator();
		}

		IEnumerator<ITransform> IEnumerable<ITransform>.GetEnumerator()
		{
			return data.OfType<ITransform>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return data.GetEnumerator();
		}

		/// <summary>
		/// Appends copies in list order with the identity first, so the untransformed target is the
		/// first copy.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, Vertex4D target)
		{
			foreach (AxisTransform t in this.data)
			{
				vertices.Add(t.Transform(target));
			}
		}

		/// <summary>
		/// Output is transform-major: the copy of target[i] under transform t lands at offset t *
		/// target.Count + i.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target)
		{
			foreach (AxisTransform t in this.data)
			{
				for (int i = 0; i < target.Count; i++)
				{
					vertices.Add(t.Transform(target[i]));
				}
			}
		}

		/// <summary>
		/// Builds every pair left[l] * right[r] with l varying fastest: 2 and 3 entries give 6, and
		/// right[1] fills indices 2 and 3. Both lists start with the identity, so entry 0 is
		/// identity * identity.
		/// </summary>
		public static TransList operator *(TransList left, TransList right)
		{
			int leftLen = left.Length;
			AxisTransform[] result = new AxisTransform[leftLen * right.Length];
			for (int r = 0; r < right.Length; r++)
				for (int l = 0; l < leftLen; l++)
				{
					result[r * leftLen + l] = left.data[l] * right.data[r];
				}
			return new TransList(result);
		}

		/// <summary>
		/// Keeps the original entries and appends each one times right, doubling the length, for
		/// example from 3 to 6.
		/// </summary>
		public static TransList operator *(TransList left, AxisTransform right)
		{
			int newLen = left.Length;
			AxisTransform[] result = new AxisTransform[newLen * 2];
			for (int i = 0; i < newLen; i++)
			{
				result[i] = left.data[i];
				result[i + newLen] = left.data[i] * right;
			}
			return new TransList(result);
		}

		/// <summary>
		/// Concatenates the two lists but drops right's leading identity so it appears only once; 3
		/// and 2 entries give 4.
		/// </summary>
		public static TransList operator +(TransList left, TransList right)
		{
			int newLen = left.Length;
			AxisTransform[] result = new AxisTransform[left.Length + right.Length - 1];
			for (int i = 0; i < newLen; i++)
			{
				result[i] = left.data[i];
			}
			for (int i = 1; i < right.Length; i++)
			{
				result[i + left.Length - 1] = right.data[i];
			}
			return new TransList(result);
		}

		public static TransList operator +(TransList left, AxisTransform right)
		{
			int newLen = left.Length;
			AxisTransform[] result = new AxisTransform[newLen + 1];
			for (int i = 0; i < newLen; i++)
			{
				result[i] = left.data[i];
			}
			result[newLen] = right;
			return new TransList(result);
		}

		/// <summary>
		/// Replaces each entry t with right * t * !right and keeps the length.
		/// </summary>
		public static TransList operator %(TransList left, AxisTransform right)
		{
			int newLen = left.Length;
			AxisTransform[] result = new AxisTransform[newLen];
			AxisTransform revRight = !right;
			for (int i = 0; i < newLen; i++)
			{
				result[i] = right * left.data[i] * revRight;
			}
			return new TransList(result);
		}
	}

	public class MatrixRotate : IVertexCloner
	{
		private Matrix5 _matrix;
		private int _order;

		public MatrixRotate(Matrix5 matrix, int order)
		{
			_matrix = matrix;
			_order = order;
		}

		/// <summary>
		/// Emits _order copies, starting from a new Matrix5 and multiplying the running matrix by
		/// _matrix after each copy; an _order of 0 emits nothing.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, Vertex4D target)
		{
			Matrix5 calq = new Matrix5();
			for (int i = 0; i < _order; i++)
			{
				vertices.Add(calq.Transform(target));
				calq.MultiplyTo(_matrix);
			}
		}

		public void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target)
		{
			Matrix5 calq = new Matrix5();
			for (int i = 0; i < _order; i++)
			{
				for (int j = 0; j < target.Count; j++)
				{
					vertices.Add(calq.Transform(target[j]));
				}
				calq.MultiplyTo(_matrix);
			}
		}

		public IEnumerator<ITransform> GetEnumerator()
		{
			Matrix5 transer = new Matrix5();
			for (int i = 0; i < _order; i++)
			{
				yield return transer;
				transer.MultiplyTo(_matrix);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class MatrixSingle : IVertexCloner
	{
		private Matrix5 _matrix;

		public MatrixSingle(Matrix5 matrix)
		{
			this._matrix = matrix;
		}

		public void VertexClone(List<Vertex4D> vertices, Vertex4D target)
		{
			vertices.Add(_matrix.Transform(target));
		}

		public void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target)
		{
			for (int i = 0; i < target.Count; i++)
			{
				vertices.Add(_matrix.Transform(target[i]));
			}
		}

		public IEnumerator<ITransform> GetEnumerator()
		{
			yield return _matrix;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class CompoundCloner : IVertexCloner
	{
		private IVertexCloner _left;
		private IVertexCloner _right;
		public CompoundCloner(IVertexCloner left, IVertexCloner right)
		{
			_left = left;
			_right = right;
		}

		/// <summary>
		/// For each left transform and each right transform, applies the left one and then the
		/// right one to the target, so the right index varies fastest; m and n transforms give m *
		/// n copies.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, Vertex4D target)
		{
			Vertex4D tmp = new Vertex4D();
			foreach (var transL in _left)
			{
				foreach (var transR in _right)
				{
					transL.Transform(ref target, ref tmp);
					transR.Transform(ref tmp);
					vertices.Add(tmp);
				}
			}
		}

		/// <summary>
		/// Uses the same order as the single-vertex form, copying all of target under one pair
		/// before moving to the next pair.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target)
		{
			Vertex4D tmp = new Vertex4D();
			foreach (var transL in _left)
			{
				foreach (var transR in _right)
				{
					for (int i = 0; i < target.Count; i++)
					{
						tmp = transL.Transform(target[i]);
						transR.Transform(ref tmp);
						vertices.Add(tmp);
					}
				}
			}
		}

		public IEnumerator<ITransform> GetEnumerator()
		{
			foreach (var trans1 in _left)
			{
				foreach (var trans2 in _right)
				{
					yield return TransUt.Compound(trans1, trans2);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Null on either side returns the other operand. Two TransLists are multiplied into one
		/// list, though that product varies the left index fastest, while this class's loops vary
		/// the right index fastest. A CompoundCloner operand is reassociated so that its inner side
		/// meets the other operand, which lets adjacent TransLists merge.
		/// </summary>
		public static IVertexCloner Compound(IVertexCloner left, IVertexCloner right)
		{
			if (left == null) return right;
			if (right == null) return left;
			var leftType = left.GetType();
			var rightType = right.GetType();
			if (leftType == rightType && leftType == typeof(TransList))
			{
				return (TransList)left * (TransList)right;
			}
			else if (leftType == typeof(CompoundCloner))
			{
				CompoundCloner aleft = (CompoundCloner)left;
				return new CompoundCloner(aleft._left, Compound(aleft._right, right));
			}
			else if (rightType == typeof(CompoundCloner))
			{
				CompoundCloner aright = (CompoundCloner)right;
				return new CompoundCloner(Compound(left, aright._left), aright._right);
			}
			else
			{
				return new CompoundCloner(left, right);
			}
		}
	}

	public class AddtionalCloner : IVertexCloner
	{
		private IVertexCloner _left;
		private IVertexCloner _right;

		public AddtionalCloner(IVertexCloner left, IVertexCloner right)
		{
			_left = left;
			_right = right;
		}

		/// <summary>
		/// Copies under every left transform, then under every right transform; no identity is
		/// removed, so an identity in each operand yields the target twice.
		/// </summary>
		public void VertexClone(List<Vertex4D> vertices, Vertex4D target)
		{
			foreach (var transL in _left)
			{
				vertices.Add(transL.Transform(target));
			}
			foreach (var transR in _right)
			{
				vertices.Add(transR.Transform(target));
			}
		}

		public void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target)
		{
			foreach (var transL in _left)
			{
				for (int i = 0; i < target.Count; i++)
				{
					vertices.Add(transL.Transform(target[i]));
				}
			}
			foreach (var transR in _right)
			{
				for (int i = 0; i < target.Count; i++)
				{
					vertices.Add(transR.Transform(target[i]));
				}
			}
		}

		public IEnumerator<ITransform> GetEnumerator()
		{
			return _left.Concat(_right).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Only two TransLists are merged, through +, which keeps a single identity; other pairs
		/// are wrapped.
		/// </summary>
		public static IVertexCloner Compound(IVertexCloner left, IVertexCloner right)
		{
			if (left == null) return right;
			if (right == null) return left;
			var leftType = left.GetType();
			var rightType = right.GetType();
			if (leftType == rightType && leftType == typeof(TransList))
			{
				return (TransList)left + (TransList)right;
			}
			else
			{
				return new AddtionalCloner(left, right);
			}
		}
	}

	public static class VertexClonerUt
	{
		/// <summary>
		/// Extension form of CompoundCloner.Compound, so a.Compound(b) builds every pairing of a
		/// and b.
		/// </summary>
		public static IVertexCloner Compound(this IVertexCloner left, IVertexCloner right)
		{
			return CompoundCloner.Compound(left, right);
		}

	}
}
