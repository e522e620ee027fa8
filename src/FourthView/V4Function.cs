/*
 * Evaluates a function-call node of the script. It evaluates each child to a Value, collects their
 * types and takes the first entry of a static table whose name and argument types fit. The table
 * covers numeric math, vector products, rotation matrices, axis selections and polygon helpers
 * that read the vertices of the nearest V4Cell ancestor. The polygon entries run AutoPolygon
 * searches with different shape tests. Lambda results such as doubles, vertices, matrices, edge
 * arrays and face lists become Value through the implicit conversions of Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;

namespace FourthView
{
    public class V4Function : V4Container
    {
        /// <summary>
        /// One table entry: a lowercase name, an argument type signature and the operation to run.
        /// </summary>
        private class FDB
        {
            public readonly string Name;
            public readonly ValueType[] Arguments;
            public readonly Func<Value[], V4Function, Value> Operation;
            /// <summary>
            /// When set, the entry accepts one or more arguments, all of the type in Arguments[0].
            /// </summary>
            public bool Params;

            public FDB(Func<Value[], V4Function, Value> operation, string name, params ValueType[] args)
            {
                this.Name = name;
                this.Arguments = args;
                this.Operation = operation;
            }

            public bool IsMatch(string funcName, ValueType[] args)
            {
                if (this.Name != funcName)
                    return false;
                
                // Example: min with Params accepts (Number, Number, Number) but rejects an empty
                // call or a mixed (Number, Vector) call.
                if (this.Params)
                {
                    if (args.Length == 0)
                        return false;
                    for (int i = 0; i < args.Length; i++)
                        if (args[i] != Arguments[0])
                            return false;
                    
                }
                else
                {
                    if (args.Length != Arguments.Length)
                        return false;
                    for (int i = 0; i < Arguments.Length; i++)
                        if (args[i] != Arguments[i])
                            return false;
                }
                
                return true;
            }
        }
        
        /// <summary>
        /// Lookup takes the first entry that matches, so overloads such as the two log entries and
        /// the two abs entries are told apart only by argument count or type.
        /// </summary>
        private static FDB[] operations = new FDB[]{
            new FDB((Value[] args, V4Function f) => Math.Sin(args[0].GetNumber()), "sin", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Cos(args[0].GetNumber()), "cos", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Tan(args[0].GetNumber()), "tan", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Log(args[0].GetNumber()), "log", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Log(args[1].GetNumber(), args[0].GetNumber()), "log", ValueType.Number, ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Sqrt(args[0].GetNumber()), "sqrt", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Abs(args[0].GetNumber()), "abs", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Asin(args[0].GetNumber()), "asin", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Acos(args[0].GetNumber()), "acos", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Atan(args[0].GetNumber()), "atan", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Sinh(args[0].GetNumber()), "sinh", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Cosh(args[0].GetNumber()), "cosh", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Tanh(args[0].GetNumber()), "tanh", ValueType.Number),
            new FDB((Value[] args, V4Function f) => Math.Floor(args[0].GetNumber()), "floor", ValueType.Number),
            new FDB((Value[] args, V4Function f) => args.Select(a => a.GetNumber()).Max(), "max", ValueType.Number) { Params = true },
            new FDB((Value[] args, V4Function f) => args.Select(a => a.GetNumber()).Min(), "min", ValueType.Number) { Params = true },
            new FDB((Value[] args, V4Function f) => args[0].GetVertex().Magnitude, "abs", ValueType.Vector),
            new FDB((Value[] args, V4Function f) => Vertex4D.DotProduct4D(args[0].GetVertex(), args[1].GetVertex()), "dot", ValueType.Vector, ValueType.Vector),
            new FDB((Value[] args, V4Function f) => Vertex4D.CrossProduct(args[0].GetVertex(), args[1].GetVertex(), args[2].GetVertex()), "cross", ValueType.Vector, ValueType.Vector, ValueType.Vector),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationXY((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotatexy", ValueType.Number),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationYZ((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotateyz", ValueType.Number),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationXZ((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotatexz", ValueType.Number),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationXU((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotatexw", ValueType.Number),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationYU((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotateyw", ValueType.Number),
            new FDB((Value[] args, V4Function f) => new MatrixRotate(
                Matrix5.RotationZU((float)Math.PI * 2f / (float)args[0].GetNumber()),
                (int)args[0].GetNumber()), "rotatezw", ValueType.Number),
            
            new FDB((Value[] args, V4Function f) => new TransList(args.Select(a => a.GetAxis()).ToArray()), "sel", ValueType.Axis) { Params = true },
            //polygon functions
            new FDB(Func_Length, "length", ValueType.Number) { Params = true },
            new FDB(Func_Polygon, "polygon", ValueType.Number) { Params = true },
            new FDB(Func_Convex, "convex", ValueType.Number) { Params = true },
            new FDB(Func_Star, "star", ValueType.Number) { Params = true },
            new FDB(Func_Negate, "negate", ValueType.Axis) { Params = true }
        };
        
        private string funcName;

        public V4Function(Token source)
            : base(source)
        {
            // Lowercasing the token makes name lookup case-insensitive against the lowercase
            // table.
            funcName = source.Content.ToLowerInvariant();
        }

        public override Value GetValue()
        {
            // All arguments are evaluated before lookup because the match depends on their runtime
            // types.
            Value[] args = Childs.Select(c => c.GetValue()).ToArray();
            ValueType[] types = args.Select(v => v.Type).ToArray();
            FDB fdb = operations.FirstOrDefault(f => f.IsMatch(funcName, types));
            if (fdb == null)
                throw new V4Exception(this, types.Length + "つの引数を取る関数'" + funcName + "'は定義されていません。");
            return fdb.Operation(args, this);
        }

        public string FunctionName
        {
            get { return funcName; }
        }

        private static Value Func_Negate(Value[] args, V4Function f)
        {
            // Only the first argument is read; the result starts as the identity, and one
            // AxisTransform is multiplied in for each component below zero.
            AxisTransform src = args[0].GetAxis();
            TransList result = TransList.Identity;
            if (src.X < 0)
                result *= new AxisTransform("Xyzw");
            if (src.Y < 0)
                result *= new AxisTransform("xYzw");
            if (src.Z < 0)
                result *= new AxisTransform("xyZw");
            if (src.W < 0)
                result *= new AxisTransform("xyzW");
            return result;
        }

        private static Value Func_Length(Value[] args, V4Function f)
        {
            List<short> edges = new List<short>();
            // Throws if the node has no V4Cell ancestor.
            Vertex4D[] verts = f.Ancestors.OfType<V4Cell>().First().Vertices.ToArray();
            foreach (Value arg in args)
                Func_Length(edges, arg, verts);
            return edges.ToArray();
        }
        
        private static void Func_Length(List<short> edges, Value args, Vertex4D[] verts)
        {
            double dist = args.GetNumber();
            // The bounds are squared so they can be compared with squared distances without a
            // square root; for a length of 1 the window is about 0.99990 to 1.00010.
            double dist2 = (dist - 2.5e-5f) * (dist - 2.5e-5f);
            double dist3 = (dist + 2.5e-5f) * (dist + 2.5e-5f);
            double dx, dy, dz, dw;
            int last = verts.Length - 1;
            // Each unordered vertex pair is visited once with i < j, and a match is stored as the
            // flat index pair that AutoPolygon reads as an edge.
            for (int i = 0; i < last; ++i) for (int j = i + 1; j <= last; ++j)
            {
                dx = (verts[i].X - verts[j].X);
                dy = (verts[i].Y - verts[j].Y);
                dz = (verts[i].Z - verts[j].Z);
                dw = (verts[i].W - verts[j].W);
                // The local dist is reused to hold the squared distance of the current pair.
                dist =  dx * dx + dy * dy + dz * dz + dw * dw;
                if (dist2 <= dist && dist <= dist3)
                {
                    edges.Add((short)i);
                    edges.Add((short)j);
                }
            }
        }

        private static Value Func_Polygon(Value[] args, V4Function f)
        {
            // Accepts every closed planar cycle of a requested size.
            AutoPolygon poly = new AutoPolygon(args.Select(a => (int)a.GetNumber()).ToArray(), f, (v, s) => true);

            return poly.GetValue();
        }
        
        private static Value Func_Convex(Value[] args, V4Function f)
        {
            int[] vari = args.Select(a => (int)a.GetNumber()).ToArray();
            AutoPolygon poly = new AutoPolygon(vari, f, (verts, s) =>
            {
                Vertex4D edge1, edge2;
                double angle = 0.0;
                int size = s.Length;
                // A convex polygon with n vertices has an interior angle sum of (n − 2)π, and the
                // test allows 1e-6 on either side; for example a square gives 4 × π/2 = 2π.
                double convex = (size - 2) * Math.PI;
                double limitMax = convex + 1e-6;
                convex -= 1e-6;
                for (int i = 0; i < size; i++)
                {
                    // At each vertex, the angle is taken between the edges to the next and the
                    // previous vertex, wrapping around with the modulo.
                    edge1 = verts[s[(i + 1) % size]] - verts[s[i]];
                    edge2 = verts[s[(i + size - 1) % size]] - verts[s[i]];
                    angle += Vertex4D.Angle(ref edge1, ref edge2);
                }
                return convex <= angle && angle <= limitMax;
            });

            return poly.GetValue();
        }

        private static Value Func_Star(Value[] args, V4Function f)
        {
            int[] vari = args.Select(a => (int)a.GetNumber()).ToArray();
            AutoPolygon poly = new AutoPolygon(vari, f, (verts, s) =>
            {
                Vertex4D edge1, edge2;
                double angle = 0.0;
                int size = s.Length;
                // Four or fewer vertices are always rejected.
                if (size <= 4)
                    return false;
                // Only an upper bound is applied: a regular pentagram's five tips of π/5 each sum
                // to π = (5 − 4)π, which passes.
                double star = (size - 4) * Math.PI + 1e-6;
                for (int i = 0; i < size; i++)
                {
                    edge1 = verts[s[(i + 1) % size]] - verts[s[i]];
                    edge2 = verts[s[(i + size - 1) % size]] - verts[s[i]];
                    angle += Vertex4D.Angle(ref edge1, ref edge2);
                }
                return angle <= star;
            });

            return poly.GetValue();
        }
    }
}
