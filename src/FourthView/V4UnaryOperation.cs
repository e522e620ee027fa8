/*
 * Evaluates a one-operand expression node by dispatching on the operator character and the
 * operand's runtime type through a table that a static constructor fills once. '+' and '-' cover
 * numbers, number lists, vectors, vector lists and axes. '#' covers only single numbers and
 * vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FourthView
{
    public class V4UnaryOperation : V4Freezable
    {
        static Dictionary<Tuple<char, ValueType>, Func<Value, Value>> operations;

        private char opr;

        public V4UnaryOperation(Token source, V4Node operand) : base(source)
        {
            // Only the first character of the token's content picks the operator.
            opr = source.Content[0];

            Add(operand);
            Freeze();
        }

        public char OperatorChar
        {
            get { return opr; }
        }

        public override Value GetValue()
        {
            Value value = _first.GetValue();

            Func<Value, Value> fnc;
            // Types with no entry, such as Cloner, or '#' applied to a list, raise a V4Exception
            // here.
            if (!operations.TryGetValue(Tuple.Create<char, ValueType>(opr, value.Type), out fnc))
                throw new V4Exception(this, "'" + Value.GetName(value.Type) + "'に対する'" + opr + "'演算子は定義されていません。");

            return fnc(value);
        }

        static V4UnaryOperation()
        {
            operations = new Dictionary< Tuple<char, ValueType>, Func<Value, Value> >();
            // '+' on numbers, lists and vectors returns the same Value instance unchanged.
            operations[ Tuple.Create<char, ValueType>('+', ValueType.Number) ] = (v) => v;
            operations[ Tuple.Create<char, ValueType>('-', ValueType.Number) ] = (v) => -v.GetNumber();
            // '#' pairs a value with its negation: 4 gives {4, -4}.
            operations[ Tuple.Create<char, ValueType>('#', ValueType.Number) ] = 
                (v) => { double val = v.GetNumber(); return new double[]{ val, -val }; };

            operations[ Tuple.Create<char, ValueType>('+', ValueType.NumberList) ] = (v) => v;
            // Negation builds a new array or list; the operand's list is not changed.
            operations[ Tuple.Create<char, ValueType>('-', ValueType.NumberList) ] =
                (v) => v.GetNumberList().Select(x => -x).ToArray();

            operations[ Tuple.Create<char, ValueType>('+', ValueType.Vector) ] = (v) => v;
            operations[ Tuple.Create<char, ValueType>('-', ValueType.Vector) ] = (v) => -v.GetVertex();
            operations[ Tuple.Create<char, ValueType>('#', ValueType.Vector) ] = 
                (v) => { var val = v.GetVertex(); return new List<Zenvatro.DXManager.Vertex4D>(){ val, -val }; };

            operations[ Tuple.Create<char, ValueType>('+', ValueType.VectorList) ] = (v) => v;
            operations[Tuple.Create<char, ValueType>('-', ValueType.VectorList)] =
                (v) => v.GetVertexList().Select(x => -x).ToList();

            // Unlike the other '+' entries, an axis is extracted and converted back into a Value
            // rather than returned as is.
            operations[ Tuple.Create<char, ValueType>('+', ValueType.Axis) ] = (v) => v.GetAxis();
            operations[Tuple.Create<char, ValueType>('-', ValueType.Axis)] = (v) => -v.GetAxis();
        }
    }
}
