/*
 * Converts Axis values, which are offsets from -4 to 4, to two-character labels by indexing at
 * axis + 4. Negate flips the sign. FromChar maps the characters of "WZYXcxyzw" back to Axis values
 * and treats any unknown character as 0.
 */
namespace Zenvatro.DXManager
{
	public static class AxisUt
	{
		readonly static string[] axisList = new [] { "-w", "-z", "-y", "-x", " C", " x", " y", " z", " w" };

		public static string ToString2(this Axis axis) { return axisList[(sbyte)axis + 4]; }

		/// <summary>
		/// どの軸が例えば-1のときに+1で動くかを知る
		/// </summary>
		public static Axis Negate(this Axis axis) { return (Axis)(sbyte)-(sbyte)axis; }

		/// <summary>
		/// 入力された文字に反応して軸を決める
		/// </summary>
		/// <param name="c">対象文字</param>
		public static Axis FromChar(char c)
		{
			int axis = "WZYXcxyzw".IndexOf(c);
			if (axis == -1) {
				axis = 0;
			}
			else axis -= 4;
			return (Axis)axis;

		}
	}
}
