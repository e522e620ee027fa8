/*
 * Numeric literal node: a comma token becomes the -32768 separator sentinel, and other text parses
 * with invariant culture.
 */
using System;

namespace FourthView
{
	public class V4Factor : V4Node
	{
		public V4Factor(Token source) : base(source) { value = source.Type == TokenType.Comma ? -32768d : double.Parse(source.Content, System.Globalization.CultureInfo.InvariantCulture); }
		public override Value GetValue() { return value; }
		private double value;
		public double Value { get { return value; } }
	}
}
