using System;
using Zenvatro.DXManager;

namespace FourthView
{
	#region TagType

	/// <summary>
	/// タグ。
	/// </summary>
	#region public enum TagType
	public enum TagType
	{
		/// <summary>
		/// 普通
		/// </summary>
		Normal,

		/// <summary>
		/// 裏
		/// </summary>
		Back,

		/// <summary>
		/// 非方向。向き指定できない。
		/// </summary>
		NonDirectional,

		/// <summary>
		/// 色指定
		/// </summary>
		Color,

		/// <summary>
		/// 頂点クローン
		/// </summary>
		Copy,

		/// <summary>
		/// 名前。
		/// </summary>
		Name,
	}
	#endregion
	#endregion

	#region Token

	/// <summary>
	/// 字句解析のトークン
	/// </summary>
	#region public enum TokenType
	public enum TokenType
	{
		/// <summary>
		/// (
		/// </summary>
		LeftParenthesis,
		/// <summary>
		/// )
		/// </summary>
		RightParenthesis,

		/// <summary>
		/// [
		/// </summary>
		LeftBracket,
		/// <summary>
		/// ]
		/// </summary>
		RightBrachet,

		/// <summary>
		/// {
		/// </summary>
		LeftBrace,
		/// <summary>
		/// }
		/// </summary>
		RightBrace,

		/// <summary>
		/// <
		/// </summary>
		LeftAngle,
		/// <summary>
		/// >
		/// </summary>
		RightAngle,

		/// <summary>
		/// ,
		/// </summary>
		Comma,

		/// <summary>
		/// =
		/// </summary>
		Equal,

		/// <summary>
		/// 軸
		/// </summary>
		Axis,

		/// <summary>
		/// 係数
		/// </summary>
		Factor,

		/// <summary>
		/// 算術記号
		/// </summary>
		MathSymbol,

		/// <summary>
		/// 名前
		/// </summary>
		Name,

		/// <summary>
		/// EOF
		/// </summary>
		EOF,
	}
	#endregion
	#endregion

	#region ValueType

	/// <summary>
	/// ユーザープログラムの値の型
	/// </summary>
	#region public enum ValueType
	public enum ValueType
	{
		/// <summary>
		/// なし
		/// </summary>
		None,

		/// <summary>
		/// 胞体
		/// </summary>
		Polychoron,

		/// <summary>
		/// 胞
		/// </summary>
		Cell,

		/// <summary>
		/// 面
		/// </summary>
		Face,

		/// <summary>
		/// 面リスト
		/// </summary>
		FaceList,

		/// <summary>
		/// 辺リスト
		/// </summary>
		Edges,

		/// <summary>
		/// 数リスト
		/// </summary>
		NumberList,

		/// <summary>
		/// ベクタリスト
		/// </summary>
		VectorList,

		/// <summary>
		/// 数
		/// </summary>
		Number,

		/// <summary>
		/// ベクタ
		/// </summary>
		Vector,

		/// <summary>
		/// 軸
		/// </summary>
		Axis,

		/// <summary>
		/// 行列
		/// </summary>
		Matrix,

		/// <summary>
		/// クローナ
		/// </summary>
		Cloner,
	}
	#endregion

	#endregion

}
