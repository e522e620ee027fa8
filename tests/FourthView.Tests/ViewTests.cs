/*
 * Checks how view settings change the recorded faces. It covers back-facing cells, w perspective,
 * colour tags, the back and nondirectional tags, rotation with and without inertia, and shutdown.
 * Strips and StripColors keep only triangle-strip draws, so edges and other primitives do not
 * affect the comparisons.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D9;
using Xunit;

namespace FourthView.Tests
{
	public class ViewTests
	{
		static Vector4[] Strips(Scene scene)
		{
			return scene.Draws.Where(d => d.Type == PrimitiveType.TriangleStrip).SelectMany(d => d.Positions).ToArray();
		}

		static Color[] StripColors(Scene scene)
		{
			return scene.Draws.Where(d => d.Type == PrimitiveType.TriangleStrip).SelectMany(d => d.Colors).Select(c => Color.FromBgra(c)).ToArray();
		}

		[Fact]
		public void FacesOfCellsFacingAwayAreDrawnWhenAskedAndSharedFacesOnce()
		{
			using (var viewer = new Viewer(ProgramTests.Tesseract))
			{
				Assert.Equal(6, viewer.Next().Draws.Count);
				// 8 cells of 6 faces, each face shared by two cells
				viewer.Change(() => viewer.Status.HyperBackVisible = true);
				// 8 cells × 6 faces gives 48 face slots; halved for shared faces, that is 24.
				viewer.Next(s => s.Draws.Count == 24);
			}
		}

		[Fact]
		public void WDepthViewZeroDrawsWithoutWPerspective()
		{
			using (var viewer = new Viewer(ProgramTests.Tesseract))
			{
				// the near cube, at w = -1, is drawn larger than the figure
				Assert.Contains(Strips(viewer.Next()), p => Math.Abs(p.X) > 1.1f);
				viewer.Change(() => viewer.Status.WDepthView = 0);
				// Without w perspective every point keeps W = 1 and stays within the cube's extent
				// of 1.
				viewer.Next(s => Strips(s).All(p => Math.Abs(p.X) <= 1 && p.W == 1) && Strips(s).Any(p => p.X == 1));
			}
		}

		[Fact]
		public void ColorTagsColourTheFacesOrLeaveThemToTheVertices()
		{
			// one cube at w = -1, facing the eye
			using (var viewer = new Viewer("<color #00ff00> cell { [#1, #1, #1, -1] edge { length(2) } face { polygon(4) } }"))
			{
				// The tag colours every face green and opaque.
				Assert.All(StripColors(viewer.Next()), c => Assert.True(c.G > c.R && c.R == c.B && c.A == 255, c.ToString()));
				// <color none> leaves the faces to the vertex colour, here blue.
				viewer.Open("<color none> cell { <color blue> [#1, #1, #1, -1] edge { length(2) } face { polygon(4) } }");
				Assert.All(StripColors(viewer.Next()), c => Assert.True(c.B > c.R && c.R == c.G, c.ToString()));
			}
		}

		[Theory]
		[InlineData("<back> cell { [#1, #1, #1, -1] edge { length(2) } face { polygon(4) } }", 0)]
		[InlineData("<nondirectional> cell { [#1, #1, #1, 1] edge { length(2) } face { polygon(4) } }", 6)]
		public void BackTurnsACellAwayAndNondirectionalShowsItAlways(string figure, int faces)
		{
			using (var viewer = new Viewer(figure))
			{
				// A cube at w = -1 is normally drawn, and one at w = 1 is not; the tags reverse
				// each case.
				Assert.Equal(faces, viewer.Next().Draws.Count);
			}
		}

		[Fact]
		public void ARotationTurnsTheDrawnVertices()
		{
			using (var viewer = new Viewer(ProgramTests.Tesseract))
			{
				var before = Strips(viewer.Next());
				// a point on the x axis turns toward y
				viewer.Change(() => viewer.Status.RotationXY = 90);
				var after = Strips(viewer.Next(s => !Strips(s).SequenceEqual(before)));
				// A 90° XY turn must map (x, y) to (-y, x) vertex by vertex, within 1e-5.
				Assert.All(before.Zip(after, (b, a) => Vector4.Distance(new Vector4(-b.Y, b.X, b.Z, b.W), a)), d => Assert.True(d < 1e-5f, d.ToString()));
			}
		}

		[Fact]
		public void InertiaKeepsTurningAndWithoutItTheRotationIsUsedOnce()
		{
			using (var viewer = new Viewer(ProgramTests.Tesseract))
			{
				var status = viewer.Status;
				var before = Strips(viewer.Next());
				viewer.Change(() => status.RotationYU = 10);
				viewer.Next(s => !Strips(s).SequenceEqual(before));
				// Without inertia the rotation is applied once and then reset to 0.
				Assert.Equal(0, status.RotationYU);

				viewer.Change(() => { status.Inertia = true; status.RotationYU = 10; });
				var first = Strips(viewer.Next());
				var second = Strips(viewer.Next());
				// With inertia successive scenes keep turning and the value stays at 10.
				Assert.False(first.SequenceEqual(second));
				Assert.Equal(10, status.RotationYU);
			}
		}

		[Fact]
		public void TerminateStopsTheDrawThreadAndReleasesTheDevice()
		{
			// Not wrapped in using, because the test disposes the viewer itself and then checks
			// afterwards.
			var viewer = new Viewer(ProgramTests.Tesseract);
			viewer.Next();
			viewer.Dispose();
			Assert.True(Device.Current.IsDisposed);
			viewer.Status.Inertia = true;
			viewer.Status.RotationXY = 10;
			Scene scene;
			// Rotation with inertia after Dispose must produce no scene within 500 ms, so drawing
			// has stopped.
			Assert.False(Device.Presented.TryTake(out scene, 500));
		}
	}
}
