/*
 * Variable use: looks up its lower-cased name in IVariantList ancestors from nearest outward, so a
 * cell's variable hides a polychoron's; throws V4Exception if none has it.
 */
using System;
using System.Linq;

namespace FourthView
{
	public class V4Reference : V4Node
	{
		private string varName;
		public V4Reference(Token source)
			: base(source)
		{
			varName = source.Content.ToLowerInvariant();
		}
		public override Value GetValue()
		{
			Value val;
			foreach (IVariantList varl in Ancestors.OfType<IVariantList>())
				if (varl.VariantList.TryGetValue(varName, out val))
					return val;
			throw new V4Exception(this, "変数'" + varName + "'は宣言されていません。");
		}
		public string VariantName { get { return varName; } }
	}
}
