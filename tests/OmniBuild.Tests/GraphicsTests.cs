/*
 * Checks that graphics left in a tool's last-run record come back through the viewer grouped by
 * camera and mapped into image space. A job group holds the image input tool and
 * GraphicsLeavingTool. The test saves the job and loads it, switches offline, sends a two-image
 * set and runs Test. The graphics message must then list camera 0's shapes, then camera 1's, and
 * carry the tag of that image set.
 */
using System;
using System.Collections.Generic;
using Cognex.OmniView;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ToolGroup;
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	/// <summary>
	/// Stands in for a vision tool of the engine: its last-run record holds graphics on the input
	/// tool's images, camera 0's in a collection and one in a space "Fixture" of its own.
	/// </summary>
	[Serializable]
	public class GraphicsLeavingTool : CogToolBase
	{
		/// <summary>
		/// Must be set before CreateLastRunRecord is called. Its output images are the images that
		/// the graphics are drawn on.
		/// </summary>
		public CogMultiImageInput Input;
		public List<ICogGraphic> Camera0 = new List<ICogGraphic>();
		public ICogGraphic Camera1;
		/// <summary>
		/// Drawn in the "Fixture" space, not the root space, because the test sets its
		/// SelectedSpaceName to "Fixture".
		/// </summary>
		public ICogGraphic InFixture;

		/// <summary>
		/// The two sub-records have the input tool's own output image objects as their content.
		/// CogToolGroup.CreateLastRunRecord merges sub-records that have the same content, so these
		/// graphics end up under the input tool's image records. The input must already have run
		/// with at least two images; otherwise image0 or image1 is null and the lines below throw.
		/// </summary>
		public override ICogRecord CreateLastRunRecord()
		{
			ICogRecord record = base.CreateLastRunRecord();
			ICogImage image0 = Input.GetImageInImagePumpDataUsingOutputTerminalPath("OutputRawImage0");
			ICogImage image1 = Input.GetImageInImagePumpDataUsingOutputTerminalPath("OutputRawImage1");
			// AddSpace replaces any space with the same name, so running this again still leaves
			// one "Fixture" space. That space maps into the root "@" by a quarter-turn rotation
			// followed by a shift of 100 in x.
			image0.CoordinateSpaceTree.AddSpace("Fixture", new CogTransform2DLinear { TranslationX = 100, Rotation = Math.PI / 2 });
			CogRecord onImage0 = new CogRecord("image0", image0.GetType(), image0, "image0");
			CogGraphicCollection collection = new CogGraphicCollection();
			collection.AddRange(Camera0);
			onImage0.SubRecords.Add(new CogRecord("shapes", collection.GetType(), collection, "shapes"));
			onImage0.SubRecords.Add(new CogRecord("fixtured", InFixture.GetType(), InFixture, "fixtured"));
			CogRecord onImage1 = new CogRecord("image1", image1.GetType(), image1, "image1");
			CogGraphicInteractiveCollection interactive = new CogGraphicInteractiveCollection { Camera1 };
			onImage1.SubRecords.Add(new CogRecord("interactive", interactive.GetType(), interactive, "interactive"));
			record.SubRecords.Add(onImage0);
			record.SubRecords.Add(onImage1);
			return record;
		}
	}

	public class GraphicsTests
	{
		[Fact]
		public void TestPumpsEachShapeToItsCameraMappedIntoTheImageSpace()
		{
			CogToolGroup job = new CogToolGroup { Name = "Job" };
			CogMultiImageInput input = new CogMultiImageInput { Name = "OmniView Images" };
			CogPolygon polygon = new CogPolygon { Color = CogColorConstants.Yellow };
			polygon.AddVertex(0, 0);
			polygon.AddVertex(1, 0);
			polygon.AddVertex(1, 1);
			// The composite's children are shifted 10 in x. The marker at (1,1) is expected at
			// (11,1), and the circle centred at (0,0) is expected at (10,0).
			CogCompositeShape composite = new CogCompositeShape { ParentFromChildTransform = new CogTransform2DLinear { TranslationX = 10 } };
			composite.Shapes.Add(new CogPointMarker { X = 1, Y = 1, Color = CogColorConstants.Red });
			composite.Shapes.Add(new CogCircle { Radius = 1, Color = CogColorConstants.Blue });
			GraphicsLeavingTool tool = new GraphicsLeavingTool
			{
				Name = "Graphics", Input = input,
				Camera0 =
				{
					new CogPointMarker { X = 1, Y = 2, Color = CogColorConstants.Red },
					new CogLine { X = 1, Y = 2, Rotation = 0.5, Color = CogColorConstants.Blue },
					new CogLineSegment { EndX = 3, EndY = 4 },
					polygon,
					new CogRectangle { X = 1, Y = 2, Width = 3, Height = 4, Color = CogColorConstants.Cyan },
					new CogRectangleAffine { CenterX = 5, CenterY = 5, SideXLength = 2, SideYLength = 3, Rotation = 0.1, Color = CogColorConstants.Magenta },
					new CogCircle { CenterX = 1, CenterY = 1, Radius = 2, Color = CogColorConstants.Orange },
					new CogEllipse { CenterX = 1, CenterY = 1, RadiusX = 2, RadiusY = 3, Color = CogColorConstants.Purple },
					new CogCircularArc { Radius = 1, AngleSpan = 1.5, Color = CogColorConstants.Grey },
					new CogEllipticalArc { RadiusX = 1, RadiusY = 2, AngleSpan = 1, Color = CogColorConstants.White },
					new CogCircularAnnulusSection { Radius = 2, AngleSpan = 1, RadialScale = 0.5, Color = CogColorConstants.Black },
					new CogEllipticalAnnulusSection { RadiusX = 2, RadiusY = 3, AngleSpan = 1, RadialScale = 0.5, Color = CogColorConstants.Red },
					new CogGraphicLabel { X = 4, Y = 5, Text = "OK", BackgroundColor = CogColorConstants.Black },
					composite
				},
				Camera1 = new CogPointMarker { X = 7, Y = 8 },
				InFixture = new CogRectangle { Width = 2, Height = 4, SelectedSpaceName = "Fixture" }
			};
			// The input goes first so that it runs before the tool that reads its outputs, and so
			// that its image records come first in the group's record.
			job.Tools.Add(input);
			job.Tools.Add(tool);

			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Load " + Jobs.Save(viewer, job)));
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Offline"));
				// The tag of the two-image set; the graphics message must carry this same tag.
				uint set = viewer.SendImages(2);
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Test"));
				uint tag;
				// Shapes with no Color set come back Green: the line segment, the label, the
				// fixtured rectangle and camera 1's marker. Worked example for the fixtured
				// rectangle: the 2 by 4 rectangle at the Fixture origin has its centre at (1,2).
				// The quarter turn moves that to (-2,1), and the shift of 100 gives (98,1). It is
				// reported as an affine rectangle with rotation pi/2, which is printed as 1.571.
				Assert.Equal(new[]
				{
					"camera 0",
					"PointMarker Red 1 2",
					"Line Blue 1 2 0.5",
					"LineSegment Green 0 0 3 4",
					"Polygon Yellow 0 0 1 0 1 1",
					"Rectangle Cyan 1 2 3 4",
					"RectangleAffine Magenta 5 5 2 3 0.1 0",
					"Circle Orange 1 1 2",
					"Ellipse Purple 1 1 2 3 0",
					"CircularArc Grey 0 0 1 0 1.5",
					"EllipticalArc White 0 0 1 2 0 0 1",
					"CircularAnnulusSection Black 0 0 2 0 1 0.5",
					"EllipticalAnnulusSection Red 0 0 2 3 0 0 1 0.5",
					"GraphicLabel Green 4 5 on Black \"OK\"",
					"PointMarker Red 11 1",
					"Circle Blue 10 0 1",
					"RectangleAffine Green 98 1 2 4 1.571 0",
					"camera 1",
					"PointMarker Green 7 8"
				}, viewer.GraphicsMessage(out tag));
				Assert.Equal(set, tag);
			}
		}
	}
}
