/*
 * Exposes a named set of Value entries through one read-only dictionary property.
 */
using System.Collections.Generic;

namespace FourthView
{
    // 変数リスト取得が可能であることを示すインタフェイス
    public interface IVariantList
    {
        Dictionary<string, Value> VariantList { get; }
    }
}
