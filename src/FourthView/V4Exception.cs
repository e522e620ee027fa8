/*
 * Exception for V4 language errors that keeps the offending AST node, whose Line and Index locate
 * the error.
 */
using System;

namespace FourthView
{
	/// <summary>
	/// V4言語の処理で発生する例外を表します。
	/// </summary>
	public sealed class V4Exception : ApplicationException
	{
		private readonly V4Node _obj;
		public V4Exception(V4Node source, string message)
			: base(message)
		{
			_obj = source;
		}
		/// <summary>
		/// 例外のソースとなったノードを取得します。
		/// </summary>
		public V4Node Node { get { return _obj; } }
	}
}
