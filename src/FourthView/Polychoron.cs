/*
 * Holds a four-dimensional solid as an array of cells and drives its per-frame work: Transform
 * moves every cell's vertices into view space, then Draw renders faces and edges from those
 * results. Settings come from the static status object, but cells read them through static fields
 * that are copied from it only at set points. GetStates_Calc runs before hole, color and transform
 * work, and GetStatus_Draw runs before drawing, so a change to status is not seen until the
 * matching copy runs. In transparent mode faces are gathered into a shared list during the cell
 * loop and drawn together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvatro.DXManager;
using System.ComponentModel;

namespace FourthView
{
    public class Polychoron
    {
        private Cell[] cells;

        /// <summary>
        /// Read by GetStates_Calc and GetStatus_Draw; the static fields below are snapshots of it,
        /// not live views.
        /// </summary>
        public static Status status;

        //書き変わるタイミング#Polychoron#
        public static bool Transparent;
        public static bool HyperBackVisible;
        public static bool WGraduation;
        public static bool WParallel;
        public static bool ZParallel;

        public static bool FaceVisible;
        public static bool EdgeVisible;

        //書き変わるタイミング#Redraw#
        public static float ZDepth;
        public static float WDepth;
        public static float Light;
        public static float Shadow;

        public static byte ClearRate;

        public static int CellInterval;

        /// <summary>
        /// Keeps the given array itself, so Cells exposes the same array; Face.SetSameSide is
        /// handed the solid only after the cells are stored.
        /// </summary>
        public Polychoron(Cell[] source)
        {
            cells = source;
            Face.SetSameSide(this);
        }

        public void RecalcFaceHole(int holeSize)
        {
            GetStates_Calc();

            // Converts a percentage to a fraction before it reaches the faces, e.g. 25 becomes
            // 0.25.
            float fholeSize = holeSize / 100.0f;

            foreach (var cell in cells)
            {
                cell.RecalcFaceHole(fholeSize);
            }
        }

        public void RecalcColor()
        {
            GetStates_Calc();
            foreach (var cell in cells)
            {
                cell.RecalcColor();
            }
        }

        public void Transform(Matrix5 world, Matrix5 view)
        {
            GetStates_Calc();
            foreach (var cell in cells)
            {
                cell.Transform(world,view);
            }
        }
        public void Draw()
        {
            GetStatus_Draw();
            // Order matters: every face's flag is cleared before any cell draws, and ResetDrawList
            // runs before any cell adds to the list, while DrawFaceList runs only after all cells
            // have.
            ResetFaceDrawFlags();
            if (status.Transparent)
            {
                Face.ResetDrawList();
            }
            foreach (var cell in cells)
            {
                cell.Draw();
            }
            if (status.Transparent)
            {
                Face.DrawFaceList();
            }
        }

        private void ResetFaceDrawFlags()
        {
            foreach (var cell in cells)
            {
                cell.ResetFaceDrawFlags();
            }
        }

        /// <summary>
        /// Copies the transform and lighting settings; Light and Shadow arrive as percentages and
        /// are stored as fractions, e.g. 40 becomes 0.4.
        /// </summary>
        public static void GetStates_Calc()
        {
            CellInterval = status.CellInterval;
            WParallel = status.WParallel;
            ZParallel = status.ZParallel;
            ZDepth = status.ZDepth;
            WDepth=status.WDepth;
            Light = status.Light / 100f;
            Shadow = status.Shadow / 100f;
        }

        /// <summary>
        /// Copies only the settings that Draw and Cell.Draw consult; called at the start of each
        /// Draw.
        /// </summary>
        public static void GetStatus_Draw()
        {
            Transparent = status.Transparent;
            HyperBackVisible = status.HyperBackVisible;
            WGraduation = status.WGraduation;
            FaceVisible = status.FaceVisible;
            EdgeVisible = status.EdgeVisible;
            ClearRate = status.ClearRate;
        }

        public static Polychoron FromText(string source, out string errors)
        {
            return PolychoronReader.FromText(source, out errors);
        }

        public Cell[] Cells
        {
            get { return cells; }
        }
    }

    /// <summary>
    /// One 3D cell of the solid: source vertices stay fixed while Transform writes placed and
    /// projected positions into result, and its faces are given both arrays through SetVertices.
    /// </summary>
    public class Cell : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for any cell whose visibility changes, before that cell's PropertyChanged; starts
        /// as an empty delegate so it can be invoked without a null check.
        /// </summary>
        public static Action VisibleChanged = delegate { };

        public string Name { get; set; }

        public Face[] Faces;

        Vertex4D[] vertices;
        Vertex4D normal;

        Vertex4D center;

        bool _visible=true;

        /// <summary>
        /// Vertex index pairs; each two entries form one edge, so six entries give EdgeCount 3.
        /// </summary>
        short[] edges;
        Vertex4D[] result;
        Vertex4D result_normal;

        int _edgeCount;
        public int EdgeCount { get { return _edgeCount; } }
        int _vertexCount;
        /// <summary>
        /// Reports the invariant count, which is passed separately from the vertex array and need
        /// not equal its length kept in _vertexCount.
        /// </summary>
        public int VertexCount { get { return invariantVertexCount; } }

        public int FaceCount { get { return Faces.Length; } }

        int invariantVertexCount;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // XOR is true only when the value actually changes, so setting the same value
                // raises no events.
                if (_visible ^ value)
                {
                    _visible = value;
                    VisibleChanged();
                    OnPropertyChanged("Visible");
                }
            }
        }

        bool _hyperBack;
        public bool HyperBack
        {
            get { return _hyperBack; }

            private set
            {
                if (_hyperBack ^ value)
                {
                    _hyperBack = value;
                    OnPropertyChanged("HyperBack");
                }
            }
        }

        private Cell()
        {
        }

        internal Cell(Vertex4D[] source, Vertex4D normal, Face[] faces, short[] edges, int invariantCount, string name)
        {
            _visible = true;

            vertices = source;
            this.normal = normal;

            this.Faces = faces;
            this.edges = edges;

            _vertexCount = vertices.Length;
            _edgeCount = edges.Length / 2;

            this.invariantVertexCount = invariantCount;

            Name = name;

            result = new Vertex4D[_vertexCount];

            // The center averages only the first invariantCount vertices; e.g. two vertices at X =
            // 0 and X = 2 give center X = 1.
            for (int i = 0; i < invariantCount; i++) center.Add(ref vertices[i]);
            center.Multiply(1.0f / invariantCount);


            // Each face is handed both the source array and the result array that Transform fills.
            foreach (var item in faces)
            {
                item.SetVertices(vertices, result);
            }
        }

        /// <summary>面の穴サイズを再計算</summary>
        /// <param name="holeSize">穴の大きさ。大きくなると穴が広がる。</param>
        public void RecalcFaceHole(float holeSize)
        {
            foreach (var item in Faces)
            {
                item.RecalcHole(holeSize);
            }
        }


        /// <summary>面の色を再計算</summary>
        public void RecalcColor()
        {
            foreach (var item in Faces)
            {
                item.RecalcColor();
            }
        }


        /// <summary>座標変換, Polychoron.Draw()の前に行う</summary>
        /// <param name="world">ワールド変換マトリクス</param>
        /// <param name="view">ビュー変換マトリクス</param>
        public void Transform(Matrix5 world, Matrix5 view)
        {
            // The normal goes through the world matrix only, not the view matrix, and feeds the
            // hyper-back test below.
            world.Transform(ref normal, ref result_normal);

            // Per-vertex steps are chained into one multicast delegate and run in the order added:
            // placement, optional W alpha, view transform, then W flattening or projection.
            Action<int> app;


            // With a positive interval each vertex is shifted by a share of the cell's center
            // before the world transform; e.g. interval 50 and center X 2 add 1 to every X,
            // spreading cells apart.
            if (Polychoron.CellInterval > 0)
            {
                float _x = this.center.X * Polychoron.CellInterval / 100.0f;
                float _y = this.center.Y * Polychoron.CellInterval / 100.0f;
                float _z = this.center.Z * Polychoron.CellInterval / 100.0f;
                float _w = this.center.W * Polychoron.CellInterval / 100.0f;
                app = (d) =>
                {
                    result[d].X = vertices[d].X + _x;
                    result[d].Y = vertices[d].Y + _y;
                    result[d].Z = vertices[d].Z + _z;
                    result[d].W = vertices[d].W + _w;
                    // Color is copied by hand here because only the coordinates are set field by
                    // field.
                    result[d].Color = vertices[d].Color;
                    world.Transform(ref result[d]);
                };
            }
            else
            {
                app = (d) => world.Transform(ref vertices[d], ref result[d]);
            }

            if (Polychoron.WGraduation)
            {
                app += (int d) =>
                {
                    // Alpha comes from world-space W before the view step: W = -1 gives 256,
                    // clamped to 255; W = 0 gives 128; W = 1 gives 0.
                    result[d].SetA((byte)Math.Max(Math.Min(result[d].W * -128 + 128, 255), 0));
                };
            }

            app += (int d) => view.Transform(ref result[d]);

            if (Polychoron.WParallel)
            {
                // In W-parallel mode a cell is hyper-back when its world normal points toward
                // positive W, and every vertex is flattened to W = 1 instead of projected.
                HyperBack = result_normal.W > 0;
                app += (int d) => result[d].W = 1f;
            }
            else
            {
                // Vertex 0 is placed by the world matrix alone, without the cell offset, so the
                // back test uses an untranslated point; the loop below then overwrites result[0].
                world.Transform(ref vertices[0], ref result[0]);
                HyperBack = result_normal.Get4DInnerProduct(ref result[0],Polychoron.WDepth) < 0;
                app += (int d) => result[d].Projection();
            }

            for (int d = 0; d < _vertexCount; d++)
            {
                app(d);
            }

            // Face colors are recomputed on every transform, after all vertices are placed.
            foreach (var item in Faces)
            {
                item.RecalcColor();
            }
        }

        public void ResetFaceDrawFlags()
        {
            foreach (var item in Faces)
            {
                item.Drawed = false;
            }
        }

        /// <summary>描画する(Transform()実行後に呼び出さないと例外が発生するか、前回Transform()した位置に表示される。
        /// 透明でない場合、撒かれる順序により見た目が変わる。撒かれた後に撒かれた物に重なって見える。</summary>
        public void Draw()
        {
            // Hidden cells, and hyper-back cells while those are not shown, draw neither faces nor
            // edges.
            if (!_visible) return;
            if (!Polychoron.HyperBackVisible && _hyperBack) return;
            if (Polychoron.FaceVisible)
            {
                // Transparent faces are only queued here; Polychoron.Draw renders the queue after
                // all cells.
                if (Polychoron.Transparent)
                {
                    foreach (var item in Faces)
                    {
                        item.AddDrawList();
                    }
                }
                else
                {
                    foreach (var item in Faces)
                    {
                        item.Draw();
                    }
                }
            }
            if (Polychoron.EdgeVisible && _edgeCount!=0)
            {
                // Edges use the first invariantVertexCount transformed vertices, so edge indices
                // are expected below that count.
                DG.SetVertices(result, invariantVertexCount);
                DG.DrawLines(edges, _edgeCount);
            }
        }

        /// <summary>
        /// The first transform in trans is skipped; the rest produce copies named (2), (3) and so
        /// on, appended to the caller's list, and this cell then takes the suffix (1).
        /// </summary>
        public void TransClone(List<Cell> cells, IVertexCloner trans)
        {
            int index = 1;
            foreach (var item in trans.Skip(1))
            {
                index++;
                cells.Add(TransCopy(item, index));
            }

            this.Name += "(1)";
        }

        /// <summary>
        /// Vertices go through the ref overload, while the normal and center go through the
        /// value-returning one.
        /// </summary>
        Cell TransCopy(ITransform trans, int index)
        {
            return Copy((newVerts) =>
            {
                for (int i = 0; i < _vertexCount; i++)
                {
                    trans.Transform(ref vertices[i], ref newVerts[i]);
                }
            }, (v) =>
            {
                return trans.Transform(v);
            }, index);
        }

        /// <summary>
        /// The copy gets new vertex, result and face arrays but shares the edges array with this
        /// cell; result_normal and HyperBack stay at defaults until its first Transform.
        /// </summary>
        Cell Copy(Action<Vertex4D[]> vertexCopy, Func<Vertex4D, Vertex4D> normalCopy, int index)
        {
            var newVerts = new Vertex4D[_vertexCount];
            var newResult = new Vertex4D[_vertexCount];
            var newFaces = new Face[Faces.Length];

            vertexCopy(newVerts);

            for (int i = 0; i < Faces.Length; i++)
            {
                newFaces[i] = Faces[i].Clone(newVerts, newResult);
            }

            return new Cell()
            {
                edges = this.edges,
                _edgeCount = this._edgeCount,
                Faces = newFaces,
                invariantVertexCount = this.invariantVertexCount,
                normal = normalCopy(normal),
                center = normalCopy(center),
                _vertexCount = this._vertexCount,
                vertices = newVerts,
                result = newResult,
                Name = string.Format("{0}({1})", this.Name, index)
            };
        }

        /// <summary>
        /// Called only from setters that saw a real change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
