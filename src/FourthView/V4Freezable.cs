/*
 * Container that can be closed to further children: once Freeze has run, the sealed Add override
 * throws a V4Exception instead of linking the node. V4Variant uses this to keep its single value
 * child.
 */
namespace FourthView
{
	/// <summary>
	/// 子ノードの追加を拒否できるノードを表します。このクラスは抽象クラスです。
	/// </summary>
	public abstract class V4Freezable : V4Container
	{
		//凍結されているかどうか
		private bool _freezed;
		public V4Freezable(Token source)
			: base(source)
		{
		}
		/// <summary>
		/// 凍結を行います。凍結中は、子ノードの追加ができなくなります。
		/// </summary>
		protected void Freeze()
		{
			_freezed = true;
		}
		/// <summary>
		/// 子ノードの末位に、ノードを追加します。このメソッドはオーバーライドできません。
		/// </summary>
		/// <param name="content">追加するノード。</param>
		public sealed override void Add(V4Node content)
		{
			if (_freezed)
				throw new V4Exception(this, "このノードは凍結されているため、子ノードを追加することはできません。");
			base.Add(content);
		}
	}
}
