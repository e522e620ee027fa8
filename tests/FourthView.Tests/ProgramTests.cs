/*
 * Drives ViewModel through Viewer and checks the draw calls recorded for each presented scene.
 * Each step first calls Change, which drops older scenes, and then Next, which waits for the first
 * scene meeting a condition. This keeps a scene drawn before the change from being taken as its
 * result. The tests cover loading the tesseract, error reports with line and column, resetting a
 * rotation, the rotation step's bounds, hiding cells, and view settings.
 */
using System.Linq;
using SharpDX.Direct3D9;
using Xunit;

namespace FourthView.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// [#1, #1, #1, 1] gives the 8 corners of a cube at w = 1. Edges of length 2 join
		/// neighbouring corners, and the copy tag adds seven more cells, eight in all.
		/// </summary>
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
				Assert.Equal(8, viewer.ViewModel.Polychoron.Cells.Length);
				// Only the cell facing the eye is drawn, one triangle strip per face. Eight strip
				// triangles read 10 recorded vertices.
				Assert.Equal(6, scene.Draws.Count);
				Assert.All(scene.Draws, d => Assert.Equal(new { Type = PrimitiveType.TriangleStrip, Count = 8 }, new { d.Type, Count = d.PrimitiveCount }));
			}
		}

		[Theory]
		[InlineData("<bogus> cell { [1, 2, 3, 4] }\n", "【文法エラー】", "行:1, 列:7\n原文：<bogus> cell { [1, 2, 3, 4] }\n")]
		[InlineData("cell {\n  [1, 2, 3, 4]\n  face { 0 1 2 }\n}", "【実行時エラー】", "行:3, 列:12\n原文：  face { 0 1 2 }\n")]
		public void BadFigureIsReportedAtItsLineAndTheFigureShownStays(string figure, string kind, string place)
		{
			// shown first: a figure on one line, with no line break
			using (var viewer = new Viewer("<copy perm4 * XYZW> cell { [#1, #1, #1, 1] edge { length(2) } face { polygon(4) } }"))
			{
				var shown = viewer.ViewModel.Polychoron;
				Assert.Equal(8, shown.Cells.Length);
				viewer.Open(figure);
				Assert.StartsWith("図形ファイル読み込み中にエラーが発生しました：\n" + kind, Assert.Single(viewer.Errors));
				Assert.EndsWith(place, viewer.Errors[0]);
				// A failed load keeps the very same Polychoron object that was shown before.
				Assert.Same(shown, viewer.ViewModel.Polychoron);
			}
		}

		/// <summary>
		/// Flattens every recorded coordinate so SequenceEqual compares whole scenes exactly.
		/// </summary>
		static float[] Points(Scene scene)
		{
			return scene.Draws.SelectMany(d => d.Positions).SelectMany(p => p.ToArray()).ToArray();
		}

		static int Count(Scene scene, PrimitiveType type)
		{
			return scene.Draws.Count(d => d.Type == type);
		}

		[Fact]
		public void ResetRotationUndoesATurnAndTheStepStaysWithinItsEnds()
		{
			using (var viewer = new Viewer(Tesseract))
			{
				var initial = Points(viewer.Next());
				viewer.Change(() => viewer.Status.RotationXY += viewer.ViewModel.RotateAngle);
				// Waits past scenes still drawn before the turn took effect.
				viewer.Next(s => !Points(s).SequenceEqual(initial));
				viewer.Change(() => viewer.ViewModel.ResetRotation.Execute(null));
				viewer.Next(s => Points(s).SequenceEqual(initial));

				var model = viewer.ViewModel;
				model.AnglePlus.Execute(null);
				Assert.Equal(46, model.RotateAngle);
				model.RotateAngle = 180;
				// 180 is the top end and 0 the bottom, and one step from 0 enables both commands.
				Assert.False(model.AnglePlus.CanExecute(null));
				model.RotateAngle = 0;
				Assert.False(model.AngleMinus.CanExecute(null));
				model.AnglePlus.Execute(null);
				Assert.True(model.AngleMinus.CanExecute(null) && model.AnglePlus.CanExecute(null));
			}
		}

		[Fact]
		public void HideAllCellsThenShowAllCells()
		{
			using (var viewer = new Viewer(Tesseract))
			{
				viewer.Next();
				viewer.Change(() => viewer.ViewModel.HideAllCells.Execute(null));
				viewer.Next(s => s.Draws.Count == 0);
				Assert.All(viewer.ViewModel.Polychoron.Cells, c => Assert.False(c.Visible));
				viewer.Change(() => viewer.ViewModel.ShowAllCells.Execute(null));
				viewer.Next(s => s.Draws.Count == 6);
			}
		}

		[Fact]
		public void ViewSettingsReachTheDevice()
		{
			using (var viewer = new Viewer(Tesseract))
			{
				var status = viewer.Status;
				viewer.Next();
				viewer.Change(() => status.EdgeVisible = true);
				// A cube has 12 edges, each a two-index line, so the line list has 24 indices.
				viewer.Next(s => s.Draws.Any(d => d.Type == PrimitiveType.LineList && d.PrimitiveCount == 12 && d.Indices.Length == 24));
				viewer.Change(() => status.Transparent = true);
				// Transparent mode draws each face as a fan instead of a strip.
				viewer.Next(s => Count(s, PrimitiveType.TriangleFan) == 6 && Count(s, PrimitiveType.TriangleStrip) == 0);
				viewer.Change(() => { status.Transparent = false; status.Stereo = true; });
				// Stereo draws the six faces twice.
				viewer.Next(s => Count(s, PrimitiveType.TriangleStrip) == 12);
				// the hole vertices (odd places in a strip) leave the face's centre
				viewer.Change(() => status.FaceHoleSize = 50);
				viewer.Next(s => s.Draws.Where(d => d.Type == PrimitiveType.TriangleStrip)
					.All(d => d.Positions.Where((p, i) => i % 2 == 1).Distinct().Count() == 4));
				viewer.Change(() => status.Black = false);
				// ColorBGRA(-1) sets all four bytes to 255, a white clear.
				viewer.Next(s => s.ClearColor == new SharpDX.ColorBGRA(-1));
			}
		}
	}
}
