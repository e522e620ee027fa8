/*
 * Evaluates to the -32768 sentinel that V4Edges reads as a chain break.
 */
namespace FourthView
{
	public class V4Separator : V4Node
	{
		public V4Separator(Token source) : base(source) { }
		public override Value GetValue() { return -32768d; }
	}
}
