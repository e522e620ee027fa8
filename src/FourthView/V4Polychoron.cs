/*
 * Root node of the V4 tree. Its constructor seeds a variable table with numeric constants and the
 * coordinate transforms that scripts apply through Copy tags. Its evaluation turns each child cell
 * into one or more Cells. V4Reference nodes resolve names against this table after any cell-level
 * table, and V4Variant children at this level write into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FourthView
{
	/// <summary>
	/// 4次元正多胞体のカスタマイズ文法を表します。
	/// </summary>
	public class V4Polychoron : V4Container, IVariantList
	{
		private Dictionary<string, Value> varList;
		public V4Polychoron()
			: base(new Token(TokenType.EOF, null, 0, 0))
		{
			double _t = 1.61803398874989484820458683437;
			float _x = 0.80901699437f;
			float _c = -0.30901699437f;
			//正8胞体用の座標変換
			TransList _perm4 = new TransList("xyzw", "yxwz", "zwxy", "wzyx");
			//正16胞体用の座標変換
			TransList _negate = new TransList("Xyzw") * new AxisTransform("xYzw") * new AxisTransform("xyZw") * new AxisTransform("xyzW");
			TransList _negate_even = new TransList("xyzw", "XYzw", "XyZw", "XyzW", "xYZw", "xYzW", "xyZW", "XYZW");
			MatrixSingle mR60 = new MatrixSingle(new Matrix5(0.5f, -0.5f, 0.5f, -0.5f, 0.5f, 0.5f, -0.5f, -0.5f, -0.5f, 0.5f, 0.5f, -0.5f, 0.5f, 0.5f, 0.5f, 0.5f));
			MatrixSingle mR36 = new MatrixSingle(new Matrix5(1.0f, 0.0f, 0.0f, 0.0f, 0.0f, _x, 0.5f, _c, 0.0f, 0.5f, _c, _x, 0.0f, _c, _x, 0.5f));
			//正24胞体用の座標変換
			AddtionalCloner _cell24_cv = new AddtionalCloner(_perm4 * new AxisTransform("XYZW"), VertexClonerUt.Compound(mR60, _negate));
			TransList _perm12 = new TransList(
				"xyzw", "xzwy", "xwyz", "yxwz", "yzxw", "ywzx",
				"zxyw", "zywx", "zwxy", "wxzy", "wyxz", "wzyx");

			//パーサー用の変数宣言
			varList = new Dictionary<string, Value>();

			//定数変数宣言
			varList.Add("t", _t);
			varList.Add("p", Math.PI);
			//座標変換用
			varList.Add("perm3", new TransList("xyzw", "yzxw", "zxyw"));
			varList.Add("perm4", _perm4);
			varList.Add("perm12", _perm12);
			varList.Add("cell24", new TransList("xyzw", "yXwZ", "YxWz", "XYZW") * new TransList("xyzw", "xzwy", "xwyz", "zxyw", "zywx", "zwxy"));
			varList.Add("negate", _negate);
			varList.Add("negate_even", _negate_even);
			varList.Add("cell24cv", _cell24_cv);
			varList.Add("cell120", new AddtionalCloner(_cell24_cv, VertexClonerUt.Compound(mR36, new TransList("xYzw") * new AxisTransform("xyZw") * new AxisTransform("xyzW") * _perm12)));
		}
		public Dictionary<string, Value> VariantList { get { return varList; } }
		/// <summary>
		/// このノードが表す値を取得します。
		/// </summary>
		/// <returns>このノードが表す値が記録された、Polychoronオブジェクトを格納しているValueオブジェクト。</returns>
		public override Value GetValue()
		{
			List<Cell> cells = new List<Cell>();
			Value val;
			Cell c;
			foreach (V4Node node in Childs)
			{
				val = node.GetValue();
				switch (val.Type)
				{
					case ValueType.Cell:
						c = val.GetCell();
						// The original cell is added first. Each Copy tag then hands the same list
						// to TransClone with that tag's cloner, in tag order.
						cells.Add(c);
						foreach (CopyTag tag in node.Tags.OfType<CopyTag>())
							c.TransClone(cells, tag.GetValue());
						break;
					// Variable declarations evaluate to Value.Null and are skipped here.
					case ValueType.None:
						break;
					default:
						throw new V4Exception(node, "Cellブロックの外側には、変数宣言以外を記述することはできません。");
				}
			}
			return new Polychoron(cells.ToArray());
		}
		/// <summary>
		/// Convenience wrapper that evaluates the whole tree and unwraps the Polychoron.
		/// </summary>
		public Polychoron GetPolychoron() { return GetValue().GetPolychoron(); }
	} //class V4Polychoron
} //namespace FourthView
