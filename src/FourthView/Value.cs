/*
 * Wraps every kind of result a node's GetValue can produce: each private nested subclass holds one
 * payload, reports its ValueType and overrides the getters it supports. The base getters throw
 * InvalidOperationException naming the source type. Nodes return raw values through the implicit
 * conversions, and callers switch on Type before calling the matching getter. A few wrappers
 * answer more than one getter, so a single face can stand in for a face list and an axis transform
 * for a cloner.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>
	/// V4言語で記述されたノードが表す値を定義します。このクラスは抽象クラスです。
	/// </summary>
	public abstract class Value
	{
		//このノードが表す型のリテラルを定義した配列
		private static readonly string[] TypeNames
			= "― 多胞体 胞 面 面リスト 辺リスト 複数の実数 複数のベクトル 実数 ベクトル 軸形式 行列 変換形式".Split(' ');
		//このノードが表す値として指定できるもの
		private static Value _null = new VNull();
		/// <summary>
		/// このノードが表す値の種類を特定する列挙値
		/// </summary>
		public abstract ValueType Type { get; }
		/// <summary>
		/// 値を持たないValueを表すValueを取得します。
		/// </summary>
		public static Value Null { get { return _null; } }
		/// <summary>
		/// 指定したValueTypeを表す日本語の名称を取得します。
		/// </summary>
		/// <param name="_type">名称を取得するValueType。</param>
		/// <returns>名称を表す文字列。</returns>
		public static string GetName(ValueType _type)
		{
			// Indexes TypeNames by the enum's integer value, so the names' order must follow
			// ValueType's declaration order; a value past the end throws IndexOutOfRangeException.
			return TypeNames[(int)_type];
		}
		/// <summary>
		/// 型間の変換を伴わない演算が行える値を表すValueクラスの派生クラスであるか否かを示す値を取得します。
		/// </summary>
		public bool IsOperatable { get { return (int)Type >= (int)ValueType.Number; } }
		/// <summary>
		/// Default getters throw; each wrapper overrides only those for its payload. The message
		/// starts with TypeNames[Type], the source type's name, followed by the requested target.
		/// </summary>
		public virtual Polychoron GetPolychoron() { throw new InvalidOperationException(TypeNames[(int)Type] + "→多胞体の変換は定義されていません。"); }
		public virtual Cell GetCell() { throw new InvalidOperationException(TypeNames[(int)Type] + "→胞の変換は定義されていません。"); }
		public virtual Face GetFace() { throw new InvalidOperationException(TypeNames[(int)Type] + "→面の変換は定義されていません。"); }
		public virtual List<Face> GetFaceList() { throw new InvalidOperationException(TypeNames[(int)Type] + "→面リストの変換は定義されていません。"); }
		public virtual short[] GetEdges() { throw new InvalidOperationException(TypeNames[(int)Type] + "→辺リストの変換は定義されていません。"); }
		public virtual double GetNumber() { throw new InvalidOperationException(TypeNames[(int)Type] + "→実数の変換は定義されていません。"); }
		public virtual double[] GetNumberList() { throw new InvalidOperationException(TypeNames[(int)Type] + "→複数の実数の変換は定義されていません。"); }
		public virtual Vertex4D GetVertex() { throw new InvalidOperationException(TypeNames[(int)Type] + "→ベクトルの変換は定義されていません。"); }
		public virtual List<Vertex4D> GetVertexList() { throw new InvalidOperationException(TypeNames[(int)Type] + "→複数のベクトルの変換は定義されていません。"); }
		public virtual AxisTransform GetAxis() { throw new InvalidOperationException(TypeNames[(int)Type] + "→軸形式の変換は定義されていません。"); }
		public virtual Matrix5 GetMatrix() { throw new InvalidOperationException(TypeNames[(int)Type] + "→行列の変換は定義されていません。"); }
		public virtual IVertexCloner GetCloner() { throw new InvalidOperationException(TypeNames[(int)Type] + "→変換形式の変換は定義されていません。"); }
		/// <summary>
		/// 指定したPolychoronを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したPolychoronを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(Polychoron value) { return new VPolychoron(value); }
		/// <summary>
		/// 指定したCellを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したCellを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(Cell value) { return new VCell(value); }
		/// <summary>
		/// 指定したFaceを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したFaceを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(Face value) { return new VFace  (value); }
		/// <summary>
		/// 指定したListへのFaceへの参照を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したListへのFaceへの参照を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(List<Face> value) { return new VFaceList(value); }
		/// <summary>
		/// 指定した構成辺のインデックスの配列を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した構成辺のインデックスの配列を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(short[] value) { return new VEdges (value); }
		/// <summary>
		/// 指定した数値を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した数値を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(double value) { return new VNumber(value); }
		/// <summary>
		/// 指定した複数の数値を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した複数の数値を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(double[] value) { return new VNumberList(value); }
		/// <summary>
		/// 指定したベクトルを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したベクトルを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(Vertex4D value) { return new VVector(value); }
		/// <summary>
		/// 指定した複数のベクトルを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した複数のベクトルを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(List<Vertex4D> value) { return new VVectorList(value); }
		/// <summary>
		/// 指定した軸形式を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した軸形式を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(AxisTransform value) { return new VAxis(value); }
		/// <summary>
		/// 指定した行列を内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定した行列を内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(Matrix5 value) { return new VMatrix(value); }
		/// <summary>
		/// 指定したクローナを内包するValueクラスのインスタンスを作成します。
		/// </summary>
		/// <param name="value">内包する値。</param>
		/// <returns>指定したクローナを内包する、Valueクラスのインスタンス。</returns>
		public static Value Create(IVertexCloner value) { return new VCloner(value); }
		#region 演算子オーバーロード
		/// <summary>
		/// These conversions let GetValue implementations return a Polychoron, Cell, double,
		/// Vertex4D and so on directly; each builds the same wrapper as the matching Create
		/// overload.
		/// </summary>
		public static implicit operator Value(Polychoron value) { return new VPolychoron(value); }
		public static implicit operator Value(Cell value) { return new VCell(value); }
		public static implicit operator Value(Face value) { return new VFace(value); }
		public static implicit operator Value(List<Face> value) { return new VFaceList(value); }
		public static implicit operator Value(short[] value) { return new VEdges(value); }
		/// <summary>
		/// The -32768d returned by V4Factor and V4Separator goes through this conversion.
		/// </summary>
		public static implicit operator Value(double value) { return new VNumber(value); }
		public static implicit operator Value(double[] value) { return new VNumberList(value); }
		public static implicit operator Value(Vertex4D value) { return new VVector(value); }
		public static implicit operator Value(List<Vertex4D> value) { return new VVectorList(value); }
		public static implicit operator Value(AxisTransform value) { return new VAxis(value); }
		public static implicit operator Value(Matrix5 value) { return new VMatrix(value); }
		//座標変換を行うクラスのインスタンス
		public static implicit operator Value(TransList value) { return new VCloner(value); }
		public static implicit operator Value(MatrixRotate value) { return new VCloner(value); }
		public static implicit operator Value(CompoundCloner value) { return new VCloner(value); }
		public static implicit operator Value(AddtionalCloner value) { return new VCloner(value); }
		#endregion
		#region 値を持たないValue
		/// <summary>
		/// Protected so only derived classes, here the nested wrappers, can create instances.
		/// </summary>
		protected Value() { }
		/// <summary>
		/// Type None; one shared instance is exposed as Value.Null, which V4Variant returns and the
		/// cell and polychoron loops skip.
		/// </summary>
		private sealed class VNull : Value
		{
			public VNull() { }
			//O : Type ValueType.None
			public override ValueType Type { get { return ValueType.None; } }
		}
		#endregion
		/// <summary>
		/// Result type for polychorons; V4Polychoron.GetPolychoron unwraps it.
		/// </summary>
		private sealed class VPolychoron : Value
		{
			private Polychoron _value;
			public VPolychoron(Polychoron value) { _value = value; }
			//O : Type ValueType.Polychoron
			public override ValueType Type { get { return ValueType.Polychoron; } }
			public override Polychoron GetPolychoron() { return _value; }
		}
		/// <summary>
		/// Wraps a Cell; V4Polychoron reads it with GetCell.
		/// </summary>
		private sealed class VCell : Value
		{
			private Cell _value;
			public VCell(Cell value) { _value = value; }
			//O : Type ValueType.Cell
			public override ValueType Type { get { return ValueType.Cell; } }
			public override Cell GetCell() { return _value; }
		}
		private sealed class VFace : Value
		{
			private Face _value;
			public VFace(Face value) { _value = value; }
			//O : Type ValueType.Face
			public override ValueType Type { get { return ValueType.Face; } }
			public override Face GetFace() { return _value; }
			/// <summary>
			/// Wraps the face in a new one-element list, so V4Cell can read Face and FaceList
			/// results through the same GetFaceList call.
			/// </summary>
			public override List<Face> GetFaceList() { return new List<Face>() { _value } ; }
		}
		private sealed class VFaceList : Value
		{
			private List<Face> _value;
			public VFaceList(List<Face> value) { _value = value; }
			//O : Type ValueType.FaceList
			public override ValueType Type { get { return ValueType.FaceList; } }
			/// <summary>
			/// Returns the stored list itself, so V4Cell's AddRange reads the list the face block
			/// built.
			/// </summary>
			public override List<Face> GetFaceList() { return _value; }
		}
		private sealed class VEdges : Value
		{
			private short[] _value;
			public VEdges(short[] value) { _value = value; }
			//O : Type ValueType.Edges
			public override ValueType Type { get { return ValueType.Edges; } }
			/// <summary>
			/// Returns the stored array of index pairs, which V4Cell appends to the cell's edges.
			/// </summary>
			public override short[] GetEdges() { return _value; }
		}
		private sealed class VNumber : Value
		{
			private double _value;
			public VNumber(double value) { _value = value; }
			//O : Type ValueType.Number
			public override ValueType Type { get { return ValueType.Number; } }
			/// <summary>
			/// V4Edges and V4Face cast this double to short before their range checks.
			/// </summary>
			public override double GetNumber() { return _value; }
		}
		private sealed class VNumberList : Value
		{
			private double[] _value;
			public VNumberList(double[] value) { _value = value; }
			//O : Type ValueType.NumberList
			public override ValueType Type { get { return ValueType.NumberList; } }
			/// <summary>
			/// V4Vector reads elements 0 and 1 of this array as a component's value and its
			/// alternative.
			/// </summary>
			public override double[] GetNumberList() { return _value; }
		}
		private sealed class VVector : Value
		{
			private Vertex4D _value;
			public VVector(Vertex4D value) { _value = value; }
			//O : Type ValueType.Vector
			public override ValueType Type { get { return ValueType.Vector; } }
			/// <summary>
			/// Single vector; V4Cell routes it through the Copy-tag cloners into the cell's
			/// vertices.
			/// </summary>
			public override Vertex4D GetVertex() { return _value; }
		}
		private sealed class VVectorList : Value
		{
			private List<Vertex4D> _value;
			public VVectorList(List<Vertex4D> value) { _value = value; }
			//O : Type ValueType.VectorList
			public override ValueType Type { get { return ValueType.VectorList; } }
			/// <summary>
			/// Produced when a vector has alternative components; V4Cell clones the whole list.
			/// </summary>
			public override List<Vertex4D> GetVertexList() { return _value; }
		}
		private sealed class VAxis : Value
		{
			private AxisTransform _value;
			public VAxis(AxisTransform value) { _value = value; }
			//O : Type ValueType.Axis
			public override ValueType Type { get { return ValueType.Axis; } }
			public override AxisTransform GetAxis() { return _value; }
			/// <summary>
			/// Lets an axis transform serve where a cloner is wanted by wrapping it in a new
			/// TransList.
			/// </summary>
			public override IVertexCloner GetCloner() { return new TransList(_value); }
		}
		/// <summary>
		/// Matrix5 wrapper; GetCloner is not overridden, so asking it for a cloner throws.
		/// </summary>
		private sealed class VMatrix : Value
		{
			private Matrix5 _value;
			public VMatrix(Matrix5 value) { _value = value; }
			//O : Type ValueType.Matrix
			public override ValueType Type { get { return ValueType.Matrix; } }
			public override Matrix5 GetMatrix() { return _value; }
		}
		private sealed class VCloner : Value
		{
			private IVertexCloner _value;
			public VCloner(IVertexCloner value) { _value = value; }
			//O : Type ValueType.Cloner
			public override ValueType Type { get { return ValueType.Cloner; } }
			/// <summary>
			/// Holds any IVertexCloner, whichever operator or Create overload built it; Type is
			/// Cloner for all of them.
			/// </summary>
			public override IVertexCloner GetCloner() { return _value; }
		}
	}
}
#pragma warning restore 1591
