/*
 * Chains two transforms so that left is applied first and right second, and merges neighbouring
 * axis transforms while chaining.
 */
namespace FourthView
{
    public class CompoundTransform : ITransform
    {
        ITransform _left;
        ITransform _right;
        public CompoundTransform(ITransform left, ITransform right)
        {
            _left = left;
            _right = right;
        }
        public Zenvatro.DXManager.Vertex4D Transform(Zenvatro.DXManager.Vertex4D target)
        {
            var result = new Zenvatro.DXManager.Vertex4D();
            _left.Transform(ref target,ref result);
            _right.Transform(ref result);
            return result;
        }
        public void Transform(ref Zenvatro.DXManager.Vertex4D target)
        {
            _left.Transform(ref target);
            _right.Transform(ref target);
        }
        public void Transform(ref Zenvatro.DXManager.Vertex4D target, ref Zenvatro.DXManager.Vertex4D result)
        {
            _left.Transform(ref target, ref result);
            _right.Transform(ref result);
        }

        /// <summary>
        /// Two AxisTransform values become one product with order kept; if one side is already a
        /// chain, the other is folded into its adjacent end, e.g. chain(X, A1) with A2 gives
        /// chain(X, A1*A2). Two chains, or any other pair, are simply wrapped.
        /// </summary>
        internal static ITransform Compound(ITransform left,ITransform right)
        {
            if (left.GetType() == right.GetType())
            {
                if (left.GetType() == typeof(AxisTransform))
                {
                    return (AxisTransform)left * (AxisTransform)right;//行列の積は可換でない
                }
            }
            else
            {
                if (left.GetType()==typeof(CompoundTransform))
                {
                    var l = (CompoundTransform)left;
                    return new CompoundTransform(l._left,Compound(l._right,right));
                }else if(right.GetType()==typeof(CompoundTransform))
                {
                    var r = (CompoundTransform)right;
                    return new CompoundTransform(Compound(left,r._left),r._right);
                }
            }
            return new CompoundTransform(left, right);
        }
    }
    public static class TransUt
    {
        /// <summary>
        /// Extension form, so a.Compound(b) reads in the order the transforms are applied.
        /// </summary>
        public static ITransform Compound(this ITransform left,ITransform right)
        {
            return CompoundTransform.Compound(left, right);
        }
    }
}
