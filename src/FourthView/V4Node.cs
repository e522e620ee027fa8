using System;
using System.Collections.Generic;

namespace FourthView
{
	/// <summary>
	/// V4LangパーサのAST(抽象構文木)の根本となるクラスです。
	/// </summary>
	public abstract class V4Node
	{
		//このノードの先頭にある文法拡張タグのリスト
		private Tag _firstTag;
		//このノードの最後にある文法拡張タグのリスト
		private Tag _lastTag;
		//このノードの直前にあるノード
		protected V4Node _prev;
		//このノードの直後にあるノード
		protected V4Node _next;
		//このノードの親として登録されているノード
		private V4Container _parent;
		//このリテラル(基本型)の、ソースコード(ファイル)上での行数
		private int _line;
		//このリテラル(基本型)の、ソースコード(ファイル)上での列数
		private int _index;
		/// <summary>
		/// このノードが表す値を取得します。
		/// </summary>
		/// <returns>このノードが表す値が記録されたValueオブジェクト。</returns>
		public abstract Value GetValue();
		/// <summary>
		/// V4Nodeクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="source">ノードの情報を取得する、元となったToken(字句)</param>
		protected V4Node(Token source)
		{
			//行数と列数をTokenから取得する
			_line = source.Line;
			_index = source.Index;
		}
		/// <summary>
		/// このノードに付けられた最初の文法拡張タグを取得します。
		/// </summary>
		public Tag FirstTag { get { return _firstTag; } }
		/// <summary>
		/// このノードに付けられた最後の文法拡張タグを取得します。
		/// </summary>
		public Tag LastTag { get { return _lastTag; } }
		/// <summary>
		/// ソースコード上において、直前にあったノードを取得します。
		/// </summary>
		public V4Node Prev { get { return _prev; } }
		/// <summary>
		/// ソースコード上において、直後にあったノードを取得します。
		/// </summary>
		public V4Node Next { get { return _next; } }
		/// <summary>
		/// このノードが属する親ノードを取得します。親ノードが登録されていない場合はnullを返します。
		/// </summary>
		public virtual V4Container Parent { get { return _parent; } }
		/// <summary>
		/// このノードの、ソースコード(ファイル)上での行数を取得します。
		/// </summary>
		public int Line { get { return _line; } }
		/// <summary>
		/// このノードの、ソースコード(ファイル)上での列数を取得します。
		/// </summary>
		public int Index { get { return _index; } }
		/// <summary>
		/// このノードに付けられた文法拡張タグのコレクションを列挙します。
		/// </summary>
		public IEnumerable<Tag> Tags
		{
			get
			{
				Tag tag = _firstTag;
				while (tag != null)
				{
					yield return tag;
					tag = tag.Next;
				}
			}
		}
		/// <summary>
		/// このノードの祖先の、ファイル上の順序と逆順の、コレクションを取得します。
		/// </summary>
		public IEnumerable<V4Container> Ancestors
		{
		    get
		    {
		        // This starts at the nearest parent and goes up to the root. Parent is virtual, so
		        // an override changes this walk.
		        var p = Parent;
		        while (p != null)
		        {
		            yield return p;
		            p = p.Parent;
		        }
		    }
		}
		/// <summary>
		/// このノードと、このノードの祖先の、ファイル上の順序と逆順の、コレクションを取得します。
		/// </summary>
		public IEnumerable<V4Node> AncestorsAndSelf
		{
		    get
		    {
		        // The node itself comes first, so its own tags win in a first-match search.
		        yield return this;
		        var p = Parent;
		        while (p != null)
		        {
		            yield return p;
		            p = p.Parent;
		        }
		    }
		}
		/// <summary>
		/// このノードの末位に、文法拡張タグを追加します。
		/// </summary>
		/// <param name="tag">追加するタグ。</param>
		public void Add(Tag tag)
		{
			// tag must not be null, since SetParent is called on it.
			if (_firstTag == null)
				_firstTag = tag;
			tag.SetParent(this);
			_lastTag = tag;
		}
		/// <summary>
		/// 指定したコンテナが親ノードであるとみなすよう、このノードのメタデータを更新します。
		/// </summary>
		/// <param name="parent">新しい親ノード。</param>
		public virtual void SetParent(V4Container parent)
		{
			// A node can be given a parent only once. A second call throws.
			if (_parent != null)
				throw new InvalidOperationException("親を上書きすることはできません。");
			//直後にあったノードを再設定
			_prev = parent.Last;
			if (_prev != null)
				_prev._next = this;
			//親ノードを再設定
			_parent = parent;
		}
		/// <summary>
		/// 指定したコンテナが親ノードであるとみなすよう、このノードのメタデータを更新します。
		/// この操作はSetParentと異なり、親ノードの既存の有無に関わらず、また親ノードの
		/// Lastプロパティの値に関わらず失敗しません。
		/// </summary>
		/// <param name="parent">新しい親ノード。</param>
		public virtual void SetParent2(V4Container parent)
		{
			// Only the parent changes. Prev and Next keep their values, and the node does not join
			// the parent's Childs chain.
			_parent = parent;
		}
	}
}
