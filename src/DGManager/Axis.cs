namespace Zenvatro.DXManager
{
	/// <summary>
	/// 符号付きの座標軸（N は負の向き、C は軸なし）
	/// </summary>
	public enum Axis : sbyte
	{
		/// <summary>
		/// Values run from -4 to 4, so adding 4 gives an index from 0 to 8, and negating a value
		/// flips the direction.
		/// </summary>
		NW = -4, NZ, NY, NX, C = 0, X, Y, Z, W = 4
	}
}
