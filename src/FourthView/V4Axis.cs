/*
 * Leaf node that parses its token text into an AxisTransform at construction and returns it when
 * evaluated.
 */
using Zenvatro.DXManager;

namespace FourthView
{
	public class V4Axis : V4Node
	{
		public V4Axis(Token source) : base(source) { value = new AxisTransform(source.Content); }
		public override Value GetValue() { return value; }
		private AxisTransform value;
		public AxisTransform Value { get { return value; } }
	}
}
