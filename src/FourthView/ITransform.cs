/*
 * Declares three ways to transform a Vertex4D: by returning a new value, in place through a ref
 * argument, or into a separate ref result.
 */
namespace FourthView
{
    /// <summary>4次元の点に対して5次元行列や線形式による操作で変換を掛ける</summary>
    public interface ITransform
    {
        Zenvatro.DXManager.Vertex4D Transform(Zenvatro.DXManager.Vertex4D target);

        void Transform(ref Zenvatro.DXManager.Vertex4D target);

        void Transform(ref Zenvatro.DXManager.Vertex4D target, ref Zenvatro.DXManager.Vertex4D result);
    }
}
