/*
 * Variable declaration: evaluating it evaluates its child and stores the result under the
 * lower-cased name in the nearest IVariantList ancestor, replacing any earlier value. It then
 * returns Value.Null so enclosing blocks skip it.
 */
using System;
using System.Linq;

namespace FourthView
{
	public class V4Variant : V4Freezable
	{
		private string varName;
		public V4Variant(Token source, V4Node value)
			: base(source)
		{
			varName = source.Content.ToLowerInvariant();
			Add(value);
			Freeze();
		}
		public override Value GetValue()
		{
		    if (_first != null)
		    {
				Value value = _first.GetValue();
				var varlist = Ancestors.OfType<IVariantList>().FirstOrDefault();
				if (varlist != null)
					varlist.VariantList[varName] = value;
			}
			return Value.Null;
		}
		public string VariantName { get { return varName; } }
	}
}
