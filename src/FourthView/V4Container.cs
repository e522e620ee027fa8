using System.Collections.Generic;

namespace FourthView
{
	/// <summary>
	/// 複数のV4Nodeを保持するV4Nodeの拡張を定義します。このクラスは抽象クラスです。
	/// </summary>
	public abstract class V4Container : V4Node
	{
		//最初のとき
		protected V4Node _first;
		//最後のとき
		protected V4Node _last;

		/// <summary>
		/// V4Containerクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="source">ノードの情報を取得する、元となったToken(字句)</param>
		protected V4Container(Token source)
			: base(source)
		{
		}
		/// <summary>
		/// このノードの直後にある、最初のノードを取得します。
		/// </summary>
		public V4Node First { get { return _first; } }
		/// <summary>
		/// このノードの直前にある、最後のノードを取得します。
		/// </summary>
		public V4Node Last { get { return _last; } }
		/// <summary>
		/// このノードの末位に、ノードを追加します。このメソッドは仮想メソッドです。
		/// </summary>
		/// <param name="content">追加するノード。</param>
		public virtual void Add(V4Node content)
		{
			// A null child is skipped, so it never joins the chain or gets this container as its
			// parent.
			if (content == null)
				return;
			//1つ目なら最初に指定する
			if (_first == null)
				_first = content;
			// This must run before _last moves: SetParent reads Last to link the new node after
			// the current last child.
			content.SetParent(this);
			_last = content;
		}
		/// <summary>
		/// このノードが保持する子ノードのコレクションを列挙します。
		/// </summary>
		public IEnumerable<V4Node> Childs {
			get
			{
				// This walks the Next links that SetParent builds. An empty container yields
				// nothing.
				V4Node node = _first;
				while (node != null)
				{
					yield return node;
					node = node.Next;
				}
			}
		}
	} //class V4Container
} //namespace FourthView
