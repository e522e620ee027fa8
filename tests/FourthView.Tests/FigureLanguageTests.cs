using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace FourthView.Tests
{
	public class FigureLanguageTests
	{
		/// <summary>Reads a figure as Model.LoadFile does, failing on any error.</summary>
		static Polychoron Read(string figure)
		{
			string errors;
			var polychoron = Polychoron.FromText(figure, out errors);
			// Any error text fails the read.
			Assert.Equal("", errors);
			return polychoron;
		}

		static int[] Counts(string figure)
		{
			// Only the first cell is counted: its vertices, edges and faces.
			var cell = Read(figure).Cells[0];
			return new[] { cell.VertexCount, cell.EdgeCount, cell.FaceCount };
		}

		[Fact]
		public void TheExampleReadsAsATesseractOfNamedCells()
		{
			var cells = Read(ProgramTests.Tesseract).Cells;
			Assert.Equal(Enumerable.Range(1, 8).Select(i => "cube(" + i + ")"), cells.Select(c => c.Name));
			Assert.All(cells, c => Assert.Equal(new[] { 8, 12, 6 }, new[] { c.VertexCount, c.EdgeCount, c.FaceCount }));
		}

		[Fact]
		public void CopyMapsByAxesAndRotateCopiesByMatrix()
		{
			// yXzw maps (1, 2) to (2, -1), one apart from (3, -1); the inverse map would give (-2, 1)
			Assert.Equal(1, Counts("cell { <copy yXzw> [1, 2, 0, 0] [3, -1, 0, 0] edge { length(1) } }")[1]);
			// -yXzw negates every axis: (1, 2) goes to (-2, 1), one apart from (-2, 2)
			Assert.Equal(1, Counts("cell { <copy -yXzw> [1, 2, 0, 0] [-2, 2, 0, 0] edge { length(1) } }")[1]);
			// a * b is a then b: xzYw then yxzw maps (1, 2, 3) to (3, 1, -2), one apart from (4, 1, -2)
			Assert.Equal(1, Counts("cell { <copy sel(xzYw) * yxzw> [1, 2, 3, 0] [4, 1, -2, 0] edge { length(1) } }")[1]);
			// rotatexy(6): six turns of 60 degrees make a hexagon of side 1
			Assert.Equal(new[] { 6, 6, 0 }, Counts("cell { <copy rotatexy(6)> [1, 0, 0, 0] edge { length(1) } }"));
		}

		[Theory]
		[InlineData("edge { 0 1 2 3 0 }", 4)]
		[InlineData("edge { 0 1, 2 3 }", 2)]
		public void EdgeChainsBreakAtAComma(string edges, int count)
		{
			// The four corners of a unit square. A comma ends one chain and starts another, so no
			// edge joins 1 and 2.
			Assert.Equal(count, Counts("cell { [0, 0, 0, 0] [1, 0, 0, 0] [1, 1, 0, 0] [0, 1, 0, 0] " + edges + " }")[1]);
		}

		[Fact]
		public void FaceListsHoldEachFaceInOrder()
		{
			var faces = Read("cell { [0, 0, 0, 0] [1, 0, 0, 0] [1, 1, 0, 0] [0, 1, 0, 0] face { 0 1 2 3, 3 0 1 } }").Cells[0].Faces;
			Assert.Equal(new[] { new short[] { 0, 1, 2, 3 }, new short[] { 3, 0, 1 } }, faces.Select(f => f.Edges));
		}

		[Theory]
		[InlineData("[1 # 1, 0, 0, 0]")]                 // number # number: 2 and 0
		[InlineData("[0, 0, 0, 0] # [1, 0, 0, 0]")]      // vector # vector: the sum and the difference
		[InlineData("#[1, 0, 0, 0]")]                    // # vector: both signs
		[InlineData("[-(#1), 0, 0, 0]")]                 // - on both signs
		public void SharpGivesBothSigns(string vertices)
		{
			// Each input gives two vertices two apart, so there is one edge and no face.
			Assert.Equal(new[] { 2, 1, 0 }, Counts("cell { " + vertices + " edge { length(2) } }"));
		}

		[Fact]
		public void VariablesAtTheTopAndInACell()
		{
			// a = 4 and b = 1. The length is 4 ^ 0.5 * 3 % 5 = 6 % 5 = 1, the distance from [1, 0,
			// 0, 0] to the origin.
			Assert.Equal(1, Counts("a = 4 cell { b = a / 2 - 1 [b, 0, 0, 0] [0, 0, 0, 0] edge { length(a ^ 0.5 * 3 % 5) } }")[1]);
		}

		// each expression is 2: one vertex 2 away from the origin makes one edge
		[Theory]
		[InlineData("sin(p / 2) * 2")]
		[InlineData("max(1, floor(2.5), min(0, 1))")]
		[InlineData("abs([0, 2, 0, 0])")]
		[InlineData("dot([1, 1, 0, 0], [1, 1, 0, 0])")]
		[InlineData("abs(cross([1, 0, 0, 0], [0, 1, 0, 0], [0, 0, 2, 0]))")]
		[InlineData("abs([2, 0, 0, 0] - [])")]          // [] is the origin
		public void NumberAndVectorFunctions(string two)
		{
			Assert.Equal(1, Counts("cell { [" + two + ", 0, 0, 0] [0, 0, 0, 0] edge { length(2) } }")[1]);
		}

		[Fact]
		public void DecimalsReadWithAPointUnderAnyCulture()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// German uses a comma as the decimal separator, so this checks that numbers parse with
			// the invariant culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(1, Counts("cell { [0.5, 0, 0, 0] [-0.5, 0, 0, 0] edge { length(1) } }")[1]);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void NegateCopiesTheSignsOfTheNegativeAxes()
		{
			// X and Z are flipped, so the single vertex copies to four.
			Assert.Equal(4, Counts("cell { <copy negate(XyZw)> [1, 1, 1, 1] }")[0]);
		}

		// a regular pentagon with its sides and diagonals: the convex face steps by one vertex, the star by two
		[Theory]
		[InlineData("convex(5)", 1)]
		[InlineData("star(5)", 2)]
		public void ConvexAndStarTellThePolygonsApart(string faces, int step)
		{
			var cell = Read("cell { <copy rotatexy(5)> [1, 0, 0, 0] edge { length(2 * sin(p / 5), 2 * sin(2 * p / 5)) } " + faces + " }").Cells[0];
			Assert.Equal(10, cell.EdgeCount);
			var face = Assert.Single(cell.Faces).Edges;
			// Neighbouring face vertices must differ by step in either direction, mod 5. For
			// example, a star runs 0 2 4 1 3.
			Assert.All(Enumerable.Range(0, 5), i => Assert.Contains((face[(i + 1) % 5] - face[i] + 5) % 5, new[] { step, 5 - step }));
		}

		// vertices and edges of the 24-cell (twice) and the 600-cell; the even permutations of 1 to 4 pair by swapping 1, 2 and 3, 4
		[Theory]
		[InlineData("cell24", "[1, 1, 0, 0]", "sqrt(2)", 24, 96)]
		[InlineData("cell24cv", "[1, 0, 0, 0]", "1", 24, 96)]
		[InlineData("cell120", "[0, 1, 0, 0]", "1 / t", 120, 720)]
		[InlineData("perm12", "[1, 2, 3, 4]", "2", 12, 6)]
		public void BuiltInCopies(string copy, string vertex, string length, int vertices, int edges)
		{
			// Only vertex and edge counts are compared.
			Assert.Equal(new[] { vertices, edges }, Counts("cell { <copy " + copy + "> " + vertex + " edge { length(" + length + ") } }").Take(2));
		}

		[Theory]
		[InlineData("cell { [0, 0, 0, 0] [1, 0, 0, 0] face { 0 1 } }", "【実行時エラー】", "3つ以上")]
		[InlineData("cell { [0, 0, 0, 0] face { polygon(31) } }", "【実行時エラー】", "30角形を超える")]
		[InlineData("cell { [0, 0, 0, 0] edge { 0 1 } }", "【実行時エラー】", "宣言された頂点の数を超える")]
		[InlineData("cell { [foo(1), 0, 0, 0] }", "【実行時エラー】", "関数'foo'は定義されていません")]
		[InlineData("cell { [a, 0, 0, 0] }", "【実行時エラー】", "変数'a'は宣言されていません")]
		[InlineData("cell { [sin(), 0, 0, 0] }", "【実行時エラー】", "0つの引数を取る関数'sin'は定義されていません")]
		[InlineData("cell { [0, 0, 0, 0] face { 0 1 2 ) } }", "【文法エラー】", "ブロックの終わり( } )")]
		[InlineData("cell { [0, 0, 0, 0] [1, 0, 0, 0] [0, 1, 0, 0] face { 0 1 2 } [1, 1, 0, 0] }", "【実行時エラー】", "Faceブロックより後に頂点")]
		[InlineData("cell { [1, 2, 3, 4, 5] }", "【実行時エラー】", "5次元以上")]
		[InlineData("<color nocolor> cell { [1, 2, 3, 4] }", "【文法エラー】", "有効な色名ではありません")]
		public void BadFiguresAreRefused(string figure, string kind, string message)
		{
			string errors;
			// A refused figure gives null, with the error kind at the start of the text. Messages
			// are matched by fragment, so surrounding wording may change.
			Assert.Null(Polychoron.FromText(figure, out errors));
			Assert.StartsWith(kind, errors);
			Assert.Contains(message, errors);
		}
	}
}
