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
	}
}
