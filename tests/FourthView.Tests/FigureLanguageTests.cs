using System.Linq;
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
			Assert.Equal("", errors);
			return polychoron;
		}

		static int Edges(string figure)
		{
			return Read(figure).Cells[0].EdgeCount;
		}

		[Fact]
		public void CopyMapsByAxesAndRotateCopiesByMatrix()
		{
			// yXzw maps (1, 2) to (2, -1), one apart from (3, -1); the inverse map would give (-2, 1)
			Assert.Equal(1, Edges("cell { <copy yXzw> [1, 2, 0, 0] [3, -1, 0, 0] edge { length(1) } }"));
			// a * b is a then b: xzYw then yxzw maps (1, 2, 3) to (3, 1, -2), one apart from (4, 1, -2)
			Assert.Equal(1, Edges("cell { <copy sel(xzYw) * yxzw> [1, 2, 3, 0] [4, 1, -2, 0] edge { length(1) } }"));
			// rotatexy(6): six turns of 60 degrees make a hexagon of side 1
			var hexagon = Read("cell { <copy rotatexy(6)> [1, 0, 0, 0] edge { length(1) } }").Cells[0];
			Assert.Equal(new[] { 6, 6 }, new[] { hexagon.VertexCount, hexagon.EdgeCount });
		}
	}
}
