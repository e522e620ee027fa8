/*
 * Evaluates a two-operand expression node by looking up a handler keyed on the operator character
 * and the runtime types of both operand values, then applying it. The static constructor builds
 * that single shared table once, before any instance is used. It does so through small helpers
 * that expand one scalar lambda into its scalar, list-with-scalar and scalar-with-list forms.
 * Handlers return plain doubles, arrays, lists or axis results, which are turned into Value by
 * conversions on that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
    public class V4BinaryOperation : V4Freezable
    {
        /// <summary>
        /// Maps (operator, left type, right type) to a handler; it is filled only in the static
        /// constructor and is shared by every node.
        /// </summary>
        static Dictionary<Tuple<char, ValueType, ValueType>, Func<Value, Value, Value>> operations;

        private char opr;

        public V4BinaryOperation(Token source, V4Node left, V4Node right) : base(source)
        {
            // Only the first character of the token's content selects the operator, so any further
            // characters play no part in dispatch.
            opr = source.Content[0];

            Add(left);
            Add(right);
            // Freezing comes after both operands are added, so the node holds exactly these two
            // children in this order.
            Freeze();
        }

        public char OperatorChar
        {
            get { return opr; }
        }

        public override Value GetValue()
        {
            // _first is evaluated before _last, so the two operands' side effects happen in that
            // order, and both happen before the type check can fail.
            Value x = _first.GetValue();
            Value y = _last.GetValue();

            Func<Value, Value, Value> fnc;
            // Any type pair without an entry ends here; for example, no entry pairs two lists, so
            // NumberList + NumberList throws.
            if (!operations.TryGetValue(Tuple.Create<char, ValueType, ValueType>(opr, x.Type, y.Type), out fnc))
                throw new V4Exception(this, "'" + Value.GetName(x.Type) + "'と'" + Value.GetName(y.Type) + "'に対する'" + opr + "'演算子は定義されていません。");

            return fnc(x, y);
        }

        static V4BinaryOperation()
        {
            operations = new Dictionary< Tuple<char, ValueType, ValueType>, Func<Value, Value, Value> >();
            // '#' yields the sum and the difference as a pair: 5 # 3 gives {8, 2}, and for vectors
            // a two-element vertex list.
            operations[ Tuple.Create<char, ValueType, ValueType>('#', ValueType.Number, ValueType.Number) ] =
                (x, y) => { var vx = x.GetNumber(); var vy = y.GetNumber(); return new double[]{ vx + vy, vx - vy }; };
            operations[ Tuple.Create<char, ValueType, ValueType>('#', ValueType.Vector, ValueType.Vector) ] =
                (x, y) => { var vx = x.GetVertex(); var vy = y.GetVertex(); return new List<Vertex4D>(){ vx + vy, vx - vy }; };

            // Each call registers three entries (Number/Number, NumberList/Number,
            // Number/NumberList), so 2 + [1,2,3] gives [3,4,5].
            AddOperationNN('+', (x, y) => x + y);
            AddOperationNN('-', (x, y) => x - y);
            AddOperationNN('*', (x, y) => x * y);
            // These are double operations, so dividing by zero yields infinity or NaN rather than
            // throwing.
            AddOperationNN('/', (x, y) => x / y);
            // The C# remainder takes the sign of the left operand: -7 % 3 gives -1.
            AddOperationNN('%', (x, y) => x % y);
            AddOperationNN('^', (x, y) => Math.Pow(x, y));

            AddOperationVV('+', (x, y) => x + y);
            AddOperationVV('-', (x, y) => x - y);

            // Vectors pair with numbers only for '*' and '/' with the vector on the left, and only
            // for '*' with the number on the left.
            AddOperationVN('*', (x, y) => x * y);
            AddOperationVN('/', (x, y) => x / y);
            // Number-times-vector reuses the vector-times-number operator with the operands
            // swapped.
            AddOperationNV('*', (x, y) => y * x);

            // Cloner and axis products are registered for single values only; an axis operand is
            // first wrapped in a TransList before being combined.
            operations[ Tuple.Create<char, ValueType, ValueType>('*', ValueType.Cloner, ValueType.Cloner) ] =
                (x, y) => Value.Create( CompoundCloner.Compound( x.GetCloner(), y.GetCloner() ));

            // The result type here is whatever TransList's '*' with an axis produces.
            operations[Tuple.Create<char, ValueType, ValueType>('*', ValueType.Axis, ValueType.Axis)] =
                (x, y) => { return new TransList(x.GetAxis()) * y.GetAxis(); };
            operations[ Tuple.Create<char, ValueType, ValueType>('*', ValueType.Cloner, ValueType.Axis) ] =
                (x, y) => Value.Create( CompoundCloner.Compound( x.GetCloner(), new TransList(y.GetAxis()) ) );
            operations[Tuple.Create<char, ValueType, ValueType>('*', ValueType.Axis, ValueType.Cloner)] =
                (x, y) => Value.Create(CompoundCloner.Compound(new TransList(x.GetAxis()), y.GetCloner()));
        }

        /// <summary>
        /// Adapts a scalar number lambda to the Value-level signature for the scalar pair and both
        /// mixed list forms.
        /// </summary>
        static void AddOperationNN(char oprChar, Func<double, double, double> func)
        {
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Number, ValueType.Number)] = 
                (x, y) => func(x.GetNumber(), y.GetNumber());
            operations[ Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.NumberList, ValueType.Number) ] = NListNOperator(func);
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Number, ValueType.NumberList)] = NNListOperator(func);
        }

        static void AddOperationVV(char oprChar, Func<Vertex4D, Vertex4D, Vertex4D> func)
        {
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Vector, ValueType.Vector)] = 
                (x, y) => func(x.GetVertex(), y.GetVertex());
            operations[ Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.VectorList, ValueType.Vector) ] = VListVOperator(func);
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Vector, ValueType.VectorList)] = VVListOperator(func);
        }

        /// <summary>
        /// The number operand is narrowed from double to float before the vertex lambda sees it.
        /// </summary>
        static void AddOperationNV(char oprChar, Func<float, Vertex4D, Vertex4D> func)
        {
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Number, ValueType.Vector)] = 
                (x, y) => func((float)x.GetNumber(), y.GetVertex());
            operations[ Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.NumberList, ValueType.Vector) ] = NListVOperator(func);
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Number, ValueType.VectorList)] = NVListOperator(func);
        }
        static void AddOperationVN(char oprChar, Func<Vertex4D, float, Vertex4D> func)
        {
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Vector, ValueType.Number)] = 
                (x, y) => func(x.GetVertex(), (float)y.GetNumber());
            operations[ Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.VectorList, ValueType.Number) ] = VListNOperator(func);
            operations[Tuple.Create<char, ValueType, ValueType>(oprChar, ValueType.Vector, ValueType.NumberList)] = VNListOperator(func);
        }

        /// <summary>
        /// The list helpers apply the lambda element by element in list order and build a new
        /// result, leaving the source list untouched; an empty list gives an empty result.
        /// </summary>
        static Func<Value, Value, Value> VListVOperator(Func<Vertex4D, Vertex4D, Vertex4D> func)
        {
            return (x, y) =>
                {
                    var lx = x.GetVertexList();
                    var vy = y.GetVertex();
                    return lx.Select(val => func(val, vy)).ToList();
                };
        }
        static Func<Value, Value, Value> VVListOperator(Func<Vertex4D, Vertex4D, Vertex4D> func)
        {
            return (x, y) =>
                {
                    var vx = x.GetVertex();
                    var ly = y.GetVertexList();
                    return ly.Select(val => func(vx, val)).ToList();
                };
        }

        static Func<Value, Value, Value> VListNOperator(Func<Vertex4D, float, Vertex4D> func)
        {
            return (x, y) =>
            {
                var lx = x.GetVertexList();
                var vy = y.GetNumber();
                return lx.Select(val => func(val, (float)vy)).ToList();
            };
        }
        static Func<Value, Value, Value> NVListOperator(Func<float, Vertex4D, Vertex4D> func)
        {
            return (x, y) =>
            {
                var vx = x.GetNumber();
                var ly = y.GetVertexList();
                return ly.Select(val => func((float)vx, val)).ToList();
            };
        }
        static Func<Value, Value, Value> VNListOperator(Func<Vertex4D, float, Vertex4D> func) 
        {
            return (x, y) =>
            {
                var vx = x.GetVertex();
                var ly = y.GetNumberList();
                return ly.Select(val => func(vx, (float)val)).ToList();
            };
        }
        static Func<Value, Value, Value> NListVOperator(Func<float, Vertex4D, Vertex4D> func)
        {
            return (x, y) =>
            {
                var lx = x.GetNumberList();
                var vy = y.GetVertex();
                return lx.Select(val => func((float)val, vy)).ToList();
            };
        }
        /// <summary>
        /// The scalar stays on the left for every element: 2 - [1,2,3] gives [1,0,-1].
        /// </summary>
        static Func<Value, Value, Value> NNListOperator(Func<double, double, double> func)
        {
            return (x, y) =>
            {
                var vx = x.GetNumber();
                var ly = y.GetNumberList();
                return ly.Select(val => func(vx, val)).ToArray();
            };
        }
        /// <summary>
        /// The list element stays on the left: [1,2,3] - 1 gives [0,1,2].
        /// </summary>
        static Func<Value, Value, Value> NListNOperator(Func<double, double, double> func)
        {
            return (x, y) =>
            {
                var lx = x.GetNumberList();
                var vy = y.GetNumber();
                return lx.Select(val => func(val, vy)).ToArray();
            };
        }
    }
}
