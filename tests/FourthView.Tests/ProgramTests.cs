using System.Linq;
using SharpDX.Direct3D9;
using Xunit;

namespace FourthView.Tests
{
	public class ProgramTests
	{
		public const string Tesseract =
			"// a tesseract: one cube cell at w = 1, copied to the other seven\n" +
			"<name \"cube\"> <color red> <copy perm4 * XYZW>\n" +
			"cell {\n" +
			"  [#1, #1, #1, 1]\n" +
			"  edge { length(2) }\n" +
			"  face { polygon(4) }\n" +
			"}\n";

		[Fact]
		public void LoadFileOpensTheFigureAndDrawsTheFacesFacingTheEye()
		{
			using (var viewer = new Viewer(Tesseract))
			{
				var scene = viewer.Next();
				Assert.Empty(viewer.Errors);
				var cells = viewer.ViewModel.Polychoron.Cells;
				Assert.Equal(8, cells.Length);
				Assert.All(cells, c => Assert.Equal(new[] { 8, 12, 6 }, new[] { c.VertexCount, c.EdgeCount, c.FaceCount }));
				Assert.Equal(6, scene.Draws.Count);
				Assert.All(scene.Draws, d => Assert.Equal(new { Type = PrimitiveType.TriangleStrip, Count = 8 }, new { d.Type, Count = d.PrimitiveCount }));
			}
		}

		[Theory]
		[InlineData("<bogus> cell { [1, 2, 3, 4] }\n", "【文法エラー】", "行:1, 列:7\n原文：<bogus> cell { [1, 2, 3, 4] }\n")]
		[InlineData("cell {\n  [1, 2, 3, 4]\n  face { 0 1 2 }\n}", "【実行時エラー】", "行:3, 列:12\n原文：  face { 0 1 2 }\n")]
		public void BadFigureIsReportedAtItsLineAndTheFigureShownStays(string figure, string kind, string place)
		{
			using (var viewer = new Viewer("<copy perm4 * XYZW> cell { [#1, #1, #1, 1] edge { length(2) } face { polygon(4) } }"))
			{
				var shown = viewer.ViewModel.Polychoron;
				Assert.Equal(8, shown.Cells.Length);
				viewer.Open(figure);
				Assert.StartsWith("図形ファイル読み込み中にエラーが発生しました：\n" + kind, Assert.Single(viewer.Errors));
				Assert.EndsWith(place, viewer.Errors[0]);
				Assert.Same(shown, viewer.ViewModel.Polychoron);
			}
		}
	}
}
