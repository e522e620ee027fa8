using System.Collections.Generic;
using Zenvatro.DXManager;

namespace FourthView
{
	/// <summary>
	/// 頂点クローンのクラス。
	/// </summary>
	/// <remarks>
	/// 自分が変換された時、他の頂点クローンも一応変化するようにしておきます。
	/// </remarks>
	public interface IVertexCloner
		: IEnumerable<ITransform>
	{
		/// <summary>
		/// クローンします。
		/// </summary>
		/// <param name="vertices">頂点</param>
		/// <param name="target">クローン先の頂点</param>
		void VertexClone(List<Vertex4D> vertices, Vertex4D target);

		/// <summary>
		/// クローンします。
		/// </summary>
		/// <param name="vertices">頂点</param>
		/// <param name="target">クローン先の頂点</param>
		void VertexClone(List<Vertex4D> vertices, IList<Vertex4D> target);
	}
}
