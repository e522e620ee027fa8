/*
 * Tags attached to nodes. A tag links itself after its parent's last tag, ColorTag carries a color
 * value, and CopyTag holds a transform expression whose evaluation must yield a cloner.
 */
using System;
using Zenvatro.DXManager;

namespace FourthView
{
	public class Tag
	{
		private Tag _prev;
		public Tag Prev
		{
			get { return _prev; }
		}
		private Tag _next;
		public Tag Next
		{
			get { return _next; }
		}
		private V4Node _parent;
		public V4Node Parent
		{
			get { return _parent; }
		}
		private TagType _type;
		public TagType Type
		{
			get { return _type; }
		}
		public Tag(TagType type)
		{
			this._type = type;
		}


		/// <summary>
		/// A tag can be attached only once. It links itself after parent.LastTag but does not
		/// update LastTag here.
		/// </summary>
		public virtual void SetParent(V4Node parent)
		{
			if (_parent != null) throw new InvalidOperationException("タグの親を上書きすることはできません。");
			_prev = parent.LastTag;
			if (_prev != null) _prev._next = this;
			_parent = parent;

		}
	}

	public class ColorTag : Tag
	{
		private int _color;
		public ColorTag(int color)
			: base(TagType.Color)
		{
			_color = color;
		}

		public int Color
		{
			get { return _color; }
		}
	}

	public class CopyTag : Tag
	{
		private V4Node _trans;

		public CopyTag(V4Node trans)
			: base(TagType.Copy)
		{
			// The expression is placed under a private container, so lookups through its Parent
			// reach the tag's parent container, or that node's parent when the tag's parent is not
			// a container.
			dummy = new V4DummyParent(this);
			_trans = trans;
			dummy.Add(trans);
		}

		/// <summary>
		/// Axis and Cloner values become cloners; a matrix or any other value type throws.
		/// </summary>
		public IVertexCloner GetValue()
		{
			var val = _trans.GetValue();
			switch (val.Type)
			{
				case ValueType.Axis:
				case ValueType.Cloner:
					return val.GetCloner();
				default:
				case ValueType.Matrix:
					throw new V4Exception(Parent, "copyタグの引数は、変換式でなければなりません。");
			}
		}

		public override void SetParent(V4Node parent)
		{
			base.SetParent(parent);
		}

		public V4Node Value
		{
			get { return _trans; }
		}

		private V4DummyParent dummy;

		private class V4DummyParent : V4Container
		{
			private CopyTag bypas;

			public V4DummyParent(CopyTag parent)
				: base(default(Token))
			{
				this.bypas = parent;
			}

			public override V4Container Parent
			{
				get
				{
					var p = bypas.Parent as V4Container;
					return p == null ? bypas.Parent.Parent : p;
				}
			}

			public override FourthView.Value GetValue()
			{
				return FourthView.Value.Null;
			}
		}
	}
}
