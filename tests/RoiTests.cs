/*
 * Tests the region-of-interest layer of ImageBox through MouseBox, a subclass that calls its
 * protected mouse handlers at image coordinates and records every RoiChanged action in order.
 * RoiTests creates shapes either by drawing them with the tools through Click and Drag, or
 * directly through ViewerRoi.Add via AddShape. It then checks the shapes' geometry with Describe,
 * which prints each shape type in a compact text form. It also checks the hit codes and cursors of
 * the Selection tool, the notifications from adding, inserting, removing and clearing, and the
 * painted result through GreenPixels. BackColor is checked on a VisionImage alone, with no box.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Xunit;
using Tool = Emgu.CV.UI.PanAndZoomPictureBox.ViewerTools;
using Action = Emgu.CV.UI.ROI.Contour.ContoursChangedAction;

namespace Tests
{
    /// <summary>
    /// An ImageBox past the licence check showing a 200x150 image, driven through its own mouse
    /// handlers at image coordinates (zoom 1).
    /// </summary>
    public class MouseBox : ImageBox
    {
        /// <summary>
        /// Filled by the RoiChanged handler wired in the constructor, oldest action first; tests
        /// read its first entry, its last entry or the whole sequence.
        /// </summary>
        public readonly List<Action> Changes = new List<Action>();

        public MouseBox()
        {
            Initialize();
            // The client area is larger than the 200x150 image that is about to be attached.
            Size = new Size(240, 190);
            VisionImage image = new VisionImage();
            image.ReadFile(ImageBoxTests.WritePng(200, 150));
            Attach(image);
            // The sender and contour arguments are ignored; only the action is kept.
            RoiChanged += (s, c, a) => Changes.Add(a);
        }

        /// <summary>
        /// Turns an image point into client coordinates by subtracting the scroll values, which is
        /// enough only at zoom 1. The fraction is dropped by the int cast after the offset is
        /// taken. For example, with a scroll value of -20, image x 139.4 becomes client x 159.
        /// </summary>
        MouseEventArgs At(float x, float y, MouseButtons b) =>
            new MouseEventArgs(b, 1, (int)(x - HorizontalScrollBar.Value), (int)(y - VerticalScrollBar.Value), 0);

        /// <summary>
        /// Used both to hover, with no button, and as a drag step, with Left.
        /// </summary>
        public void Move(float x, float y, MouseButtons b = MouseButtons.None) => OnMouseMove(At(x, y, b));

        public void Down(float x, float y)
        {
            // Hovering first lets the move handler pick whatever lies under the point before the
            // press, as a real pointer would.
            Move(x, y);
            OnMouseDown(At(x, y, MouseButtons.Left));
        }

        public void Click(float x, float y, MouseButtons b = MouseButtons.Left)
        {
            // Press and release come at the same point with no move between them, so nothing is
            // dragged. With a right button, this is how multi-point tools are finished.
            Move(x, y);
            OnMouseDown(At(x, y, b));
            OnMouseUp(At(x, y, b));
        }

        /// <summary>Presses at (x0, y0), moves there in ten equal steps with the button down, releases.</summary>
        public void Drag(float x0, float y0, float x1, float y1)
        {
            // From (50, 40) to (110, 80) the steps are (56, 44), (62, 48) and so on up to (110,
            // 80): exactly the points the Freehand row expects after its start point.
            Down(x0, y0);
            for (int i = 1; i <= 10; i++)
                Move(x0 + (x1 - x0) * i / 10, y0 + (y1 - y0) * i / 10, MouseButtons.Left);
            // The release is sent with no final move, because the tenth step has already put the
            // pointer there.
            OnMouseUp(At(x1, y1, MouseButtons.Left));
        }

        /// <summary>Number of pure green pixels (the ROI default colour) the box paints.</summary>
        public int GreenPixels()
        {
            // The whole control is rendered, so every green pixel on screen counts; tests compare
            // counts before and after a change rather than exact values.
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));
                int n = 0;
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        // A loose threshold, so any strongly green pixel counts, not only pure
                        // 0,255,0.
                        if (c.G > 200 && c.R < 100 && c.B < 100) n++;
                    }
                return n;
            }
        }
    }

    public class RoiTests
    {
        /// <summary>
        /// Prints at most one decimal with no trailing zero: 72.11 prints as 72.1, and 60.0 prints
        /// as 60.
        /// </summary>
        static string F(PointContour p) => $"{p.X:0.#},{p.Y:0.#}";

        static string Describe(Shape shape)
        {
            // The PositioningContour case comes before PointContour and also goes through F, so
            // positioning shapes print their weight after the point.
            switch (shape)
            {
                case PositioningContour p: return $"{F(p)} {p.Weight:0.#}";
                case PointContour p: return F(p);
                case LineContour l: return F(l.Start) + " " + F(l.End);
                case RectangleContour r: return $"{r.Left:0.#},{r.Top:0.#} {r.Width:0.#}x{r.Height:0.#}";
                case RotatedRectangleContour r: return $"{F(r.Center)} {r.Width:0.#}x{r.Height:0.#} {r.Angle:0.#}";
                case ArcContour a: return $"{F(a.Center)} r{a.Radius:0.#} {a.StartAngle:0.#}+{a.SweepAngle:0.#}";
                case Arc1Contour a: return F(a.StartPoint) + " " + F(a.MidPoint) + " " + F(a.EndPoint);
                case OvalContour o: return $"{F(o.Center)} {o.Width:0.#}x{o.Height:0.#}";
                case AnnulusContour a: return $"{F(a.Center)} r{a.InnerRadius:0.#}-{a.OuterRadius:0.#} {a.StartAngle:0.#}-{a.EndAngle:0.#}";
                // Polylines, polygons, curves and freehand shapes reach this case and print their
                // points. A shape that is not an OpenClosedContour throws InvalidCastException
                // here.
                default: return string.Join(" ", ((OpenClosedContour)shape).Points.Select(F));
            }
        }

        /// <summary>
        /// Pairs a flat x, y list into points: Pts(60, 80, 100, 120) gives (60, 80) and (100, 120).
        /// An odd last value is dropped by the integer halving.
        /// </summary>
        static PointContour[] Pts(params float[] xy) =>
            Enumerable.Range(0, xy.Length / 2).Select(i => new PointContour(xy[2 * i], xy[2 * i + 1])).ToArray();

        /// <summary>Adds one shape of the named type, each lying around (100, 100), through ViewerRoi.Add.</summary>
        static void AddShape(ViewerRoi roi, string type)
        {
            // An unknown name matches no case and adds nothing. The three-point shapes all share
            // the V of (60, 80), (100, 120) and (140, 80).
            switch (type)
            {
                case "Point": roi.Add(new PointContour(100, 100)); break;
                case "Positioning": roi.Add(new PositioningContour(100, 100, 12, 100)); break;
                case "Line": roi.Add(new LineContour(60, 100, 140, 100)); break;
                case "Polyline": roi.Add(new PolylineContour(Pts(60, 80, 100, 120, 140, 80))); break;
                case "Polygon": roi.Add(new PolygonContour(Pts(60, 80, 100, 120, 140, 80))); break;
                // A polygon with no points at all, which the hit-code table expects to miss
                // everywhere.
                case "EmptyPolygon": roi.Add(new PolygonContour()); break;
                case "Curve": roi.Add(new CurveContour(Pts(60, 80, 100, 120, 140, 80))); break;
                case "Rectangle": roi.Add(new RectangleContour(80, 80, 40, 40)); break;
                case "RotatedRectangle": roi.Add(new RotatedRectangleContour(new PointContour(100, 100), 60, 40, 0)); break;
                case "Arc": roi.Add(new ArcContour(new PointContour(100, 100), 40, 0, 90)); break;
                case "Arc1": roi.Add(new Arc1Contour(new PointContour(140, 100), new PointContour(100, 140), new PointContour(60, 100), Arc1Contour.ArcType.Three)); break;
                case "Oval": roi.Add(new OvalContour(100, 100, 60, 40)); break;
                case "Annulus": roi.Add(new AnnulusContour(new PointContour(100, 100), 20, 50, 0, 90)); break;
                case "FreehandRegion": roi.Add(new FreehandRegionContour(Pts(60, 80, 100, 120, 140, 80))); break;
                case "FreehandLine": roi.Add(new FreehandLineContour(Pts(60, 80, 100, 120, 140, 80))); break;
            }
        }

        // clicks 0: a drag from (50,40) to (110,80); otherwise left clicks at the first `clicks` of
        // (50,40), (110,80), (120,60), then a right click at the last one.
        [Theory]
        [InlineData(Tool.Point, 1, "50,40")]
        [InlineData(Tool.Line, 2, "50,40 110,80")]
        [InlineData(Tool.Rectangle, 0, "50,40 60x40")]
        [InlineData(Tool.RotatedRectangle, 0, "80,60 60x40 0")]
        [InlineData(Tool.Arc, 0, "50,40 r72.1 0+180")]
        [InlineData(Tool.Arc1, 0, "50,40 80,60 110,80")]
        [InlineData(Tool.Oval, 0, "80,60 60x40")]
        [InlineData(Tool.Annulus, 0, "50,40 r24-72.1 0-360")]
        [InlineData(Tool.Polyline, 3, "50,40 110,80 120,60")]
        [InlineData(Tool.Polygon, 3, "50,40 110,80 120,60")]
        [InlineData(Tool.Curve, 3, "50,40 110,80 120,60")]
        [InlineData(Tool.Freehand, 0, "50,40 56,44 62,48 68,52 74,56 80,60 86,64 92,68 98,72 104,76 110,80")]
        [InlineData(Tool.FreehandLine, 0, "50,40 110,80")]
        public void EachToolDrawsOneRoiWithTheTracedGeometry(Tool tool, int clicks, string geometry)
        {
            MouseBox box = new MouseBox();
            int before = box.GreenPixels();
            box.ActiveTool = tool;
            // A dragged shape spans (50, 40) to (110, 80). That is a box of 110 - 50 = 60 by 80 -
            // 40 = 40, centred at (80, 60) for the centred shapes. For the arc and annulus it is a
            // radius of sqrt(60² + 40²) ≈ 72.1 around the start point.
            if (clicks == 0)
                box.Drag(50, 40, 110, 80);
            PointF[] at = { new PointF(50, 40), new PointF(110, 80), new PointF(120, 60) };
            for (int i = 0; i < clicks; i++)
                box.Click(at[i].X, at[i].Y);
            // The right click at the last point finishes the shape without adding a point: the
            // Line row clicks twice and still ends with two points.
            if (clicks > 0)
                box.Click(at[clicks - 1].X, at[clicks - 1].Y, MouseButtons.Right);

            // Exactly one ROI exists despite the extra right click, and the first notification is
            // Add.
            Assert.Equal(1, box.Roi.Count);
            Assert.Equal(geometry, Describe(box.Roi[0].Shape));
            Assert.Equal(Action.Add, box.Changes[0]);
            // More than 20 new green pixels show that the new ROI is painted.
            Assert.True(box.GreenPixels() > before + 20);

            // Hovered where it was started, the ROI is picked and drawn with its handles.
            box.ActiveTool = Tool.Selection;
            box.Move(50, 40);
            Assert.NotEqual(0, box.Roi[0].EditObj.Index);
            // The count is discarded; rendering with the ROI picked simply has to complete.
            box.GreenPixels();
        }

        [Fact]
        public void AnnulusIsDrawnWhileTheToolHasGivenItNoInnerRadiusYet()
        {
            MouseBox box = new MouseBox();
            box.ActiveTool = Tool.Annulus;
            box.Down(50, 40);
            box.Move(56, 40, MouseButtons.Left);

            // A press followed by a 6-pixel move gives outer radius 6 while the inner radius is
            // still 0, and this degenerate annulus must still paint.
            Assert.Equal("50,40 r0-6 0-360", Describe(box.Roi[0].Shape));
            Assert.True(box.GreenPixels() > 20);
        }

        [Theory]
        [InlineData(Tool.Polyline)]
        [InlineData(Tool.Polygon)]
        [InlineData(Tool.Curve)]
        public void RightClickRemovesAShapeLeftWithOnePoint(Tool tool)
        {
            MouseBox box = new MouseBox();
            box.ActiveTool = tool;
            box.Click(50, 40);
            // With only one point placed, the finishing right click discards the shape: Remove is
            // reported and isDirty is false afterwards.
            box.Click(50, 40, MouseButtons.Right);

            Assert.Equal(0, box.Roi.Count);
            Assert.Equal(Action.Remove, box.Changes.Last());
            Assert.False(box.Roi.isDirty);
        }

        // Hover (x, y) with the Selection tool, then drag by (10, 6): the hit code and cursor picked
        // on hover, and the shape after the drag. A point ROI at (180, 140) must stay where it is.
        [Theory]
        [InlineData("Point", 100, 100, 1, "SizeAll", "110,106")]
        [InlineData("Positioning", 212, 100, 3, "SizeNS", "100,100 2.8")]
        [InlineData("Positioning", 150, 100, 6, "SizeAll", "110,106 0")]
        [InlineData("Line", 100, 100, 3, "SizeAll", "70,106 150,106")]
        [InlineData("Line", 140, 100, 2, "Cross", "60,100 150,106")]
        [InlineData("Polyline", 100, 120, 3, "Cross", "60,80 110,126 140,80")]
        [InlineData("Polygon", 100, 80, 1, "SizeAll", "110,86 150,126 190,86")]
        [InlineData("Curve", 60, 80, 2, "Cross", "70,86 100,120 140,80")]
        [InlineData("Rectangle", 120, 120, 3, "Cross", "80,80 50x46")]
        [InlineData("Rectangle", 100, 100, 5, "SizeAll", "90,86 40x40")]
        [InlineData("RotatedRectangle", 70, 80, 1, "Cross", "105,103 50x34 0")]
        [InlineData("RotatedRectangle", 130, 100, 10, "SizeWE", "105,100 70x40 0")]
        [InlineData("Arc", 100, 140, 3, "Cross", "100,100 r47.1 0+77.7")]
        [InlineData("Arc1", 100, 140, 2, "Cross", "140,100 110,146 60,100")]
        [InlineData("Oval", 130, 100, 7, "Cross", "100,100 80x40")]
        [InlineData("Annulus", 100, 150, 7, "Cross", "100,100 r20-56.9 0-79.9")]
        [InlineData("Annulus", 100, 100, 1, "SizeAll", "110,106 r20-50 0-90")]
        [InlineData("FreehandRegion", 100, 120, 1, "SizeAll", "110,126 150,166 190,126")]
        [InlineData("FreehandLine", 140, 80, 4, "Cross", "60,80 100,120 150,86")]
        public void SelectionDragMovesTheHoveredHandle(string type, float x, float y, int code, string cursor, string geometry)
        {
            MouseBox box = new MouseBox();
            AddShape(box.Roi, type);
            box.Roi.Add(new PointContour(180, 140));
            box.ActiveTool = Tool.Selection;

            // Hovering with no button picks the hit code and sets the cursor, and the drag that
            // follows moves that part by (10, 6). A body hit moves the whole shape, as the Point
            // goes from 100,100 to 110,106. A handle moves one part only: the Line end at (140,
            // 100) goes to 150,106 while the start stays at 60,100, and the Rectangle corner at
            // (120, 120) grows 40x40 to 50x46.
            box.Move(x, y);
            Assert.Equal(code, box.Roi[0].EditObj.Index);
            // The cursor's text is cut down to the bare cursor name before it is compared.
            Assert.Equal(cursor, box.Cursor.ToString().Replace("[Cursor:", "").TrimEnd(']'));
            box.Drag(x, y, x + 10, y + 6);

            Assert.Equal(geometry, Describe(box.Roi[0].Shape));
            Assert.Equal("180,140", Describe(box.Roi[1].Shape));
            // Moving an existing ROI reports Change, not Add.
            Assert.Equal(Action.Change, box.Changes.Last());
        }

        // A corner dragged past the fixed sides becomes the corner it now is and resizes against
        // the same sides: the lower right past both, the lower left past the top alone.
        [Theory]
        [InlineData(130, 120, 60, 70, 50, 60, "60,70 20x20 0")]
        [InlineData(70, 120, 80, 70, 90, 60, "110,70 40x20 0")]
        public void RotatedRectangleCornerDraggedPastTheFixedSidesTurnsIntoTheUpperLeft(float x, float y, float x1, float y1, float x2, float y2, string geometry)
        {
            MouseBox box = new MouseBox();
            AddShape(box.Roi, "RotatedRectangle");
            box.ActiveTool = Tool.Selection;
            // The rotated rectangle covers x 70-130 and y 80-120. In the first row, the lower
            // right corner (130, 120) passes both the left side at 70 and the top at 80 to reach
            // (50, 60), giving x 50-70, y 60-80, centre (60, 70), 20x20. In the second row, the
            // lower left corner (70, 120) passes only the top, ending at (90, 60), giving x
            // 90-130, y 60-80, centre (110, 70), 40x20.
            box.Down(x, y);
            box.Move(x1, y1, MouseButtons.Left);
            box.Move(x2, y2, MouseButtons.Left);

            Assert.Equal((int)RotatedRectangleContour.PosType.LeftUp, box.Roi[0].EditObj.Index);
            Assert.Equal(geometry, Describe(box.Roi[0].Shape));
        }

        [Fact]
        public void ArcStartHandleDraggedAcrossZeroDegreesKeepsTheEndInPlace()
        {
            MouseBox box = new MouseBox();
            // The arc starts at 10° and sweeps 90°, so it ends at 100°. Angles grow with y
            // pointing down, so the start handle sits at (100 + 40 cos 10°, 100 + 40 sin 10°) ≈
            // (139.4, 106.9).
            box.Roi.Add(new ArcContour(new PointContour(100, 100), 40, 10, 90));
            box.ActiveTool = Tool.Selection;
            box.Move(139.4f, 106.9f);
            // Dragging to y 93.1 puts the start at -10°, which is reported as 350°.
            box.Drag(139.4f, 106.9f, 139.4f, 93.1f);

            ArcContour arc = (ArcContour)box.Roi[0].Shape;
            Assert.Equal(350, arc.StartAngle, 0);
            // Start plus sweep less a full turn must still be the 100° end, so the sweep grows to
            // 110: 350 + 110 - 360 = 100.
            Assert.Equal(100, arc.StartAngle + arc.SweepAngle - 360, 0);
        }

        [Fact]
        public void HoverClearsThePreviousPickSoOnlyTheLastPickedRoiMoves()
        {
            MouseBox box = new MouseBox();
            // Two 40x40 rectangles, centred at (40, 40) and (140, 100).
            box.Roi.Add(new RectangleContour(20, 20, 40, 40));
            box.Roi.Add(new RectangleContour(120, 80, 40, 40));
            box.ActiveTool = Tool.Selection;
            int bothGreen = box.GreenPixels();

            box.Move(40, 40);
            // Code 5 is the body hit at a rectangle's centre, the same code the Rectangle drag row
            // picks at (100, 100).
            Assert.Equal(5, box.Roi[0].EditObj.Index);
            // The picked ROI is drawn in contrast colours with its handles; the other stays green.
            Assert.InRange(box.GreenPixels(), 1, bothGreen * 2 / 3);
            // Hovering the second rectangle resets the first rectangle's pick to 0.
            box.Move(140, 100);
            Assert.Equal(0, box.Roi[0].EditObj.Index);
            box.Drag(140, 100, 150, 106);

            // Only the second rectangle moved, by (10, 6): from 120,80 to 130,86.
            Assert.Equal("20,20 40x40", Describe(box.Roi[0].Shape));
            Assert.Equal("130,86 40x40", Describe(box.Roi[1].Shape));
            // Hovering empty space at (5, 140) clears the last pick and gives back the default
            // cursor.
            box.Move(5, 140);
            Assert.Equal(0, box.Roi[1].EditObj.Index);
            Assert.Equal(Cursors.Default, box.Cursor);
        }

        // Hit codes (HitTestContour) at image points, first match wins; 0 is a miss.
        [Theory]
        [InlineData("Point", 108, 100, 1)]
        [InlineData("Positioning", 100, 85, 1)]
        [InlineData("Positioning", 100, -12, 4)]
        [InlineData("Positioning", 100, 50, 7)]
        [InlineData("Line", 60, 100, 1)]
        [InlineData("Line", 100, 115, 0)]
        [InlineData("Polyline", 80, 100, 1)]
        [InlineData("Polyline", 100, 80, 0)]
        [InlineData("Polygon", 100, 80, 1)]
        [InlineData("Polygon", 140, 80, 4)]
        [InlineData("EmptyPolygon", 100, 100, 0)]
        [InlineData("Curve", 120, 100, 1)]
        [InlineData("Rectangle", 80, 80, 1)]
        [InlineData("Rectangle", 100, 80, 6)]
        [InlineData("Rectangle", 80, 100, 9)]
        [InlineData("Rectangle", 108, 108, 0)]
        [InlineData("RotatedRectangle", 130, 120, 3)]
        [InlineData("RotatedRectangle", 100, 60, 7)]
        [InlineData("RotatedRectangle", 100, 80, 9)]
        [InlineData("RotatedRectangle", 110, 100, 13)]
        [InlineData("Arc", 140, 100, 2)]
        [InlineData("Arc", 128.3, 128.3, 1)]
        [InlineData("Arc", 71.7, 71.7, 0)]
        [InlineData("Arc1", 140, 100, 1)]
        [InlineData("Arc1", 100, 100, 4)]
        [InlineData("Arc1", 128.3, 128.3, 4)]
        [InlineData("Arc1", 100, 60, 0)]
        [InlineData("Oval", 70, 100, 6)]
        [InlineData("Oval", 100, 80, 8)]
        [InlineData("Oval", 121.2, 114.1, 1)]
        [InlineData("Annulus", 124.7, 124.7, 10)]
        [InlineData("Annulus", 150, 100, 6)]
        [InlineData("Annulus", 120, 100, 4)]
        [InlineData("Annulus", 135, 100, 2)]
        [InlineData("Annulus", 100, 135, 3)]
        [InlineData("Annulus", 114.1, 114.1, 8)]
        [InlineData("Annulus", 140.6, 129.4, 9)]
        [InlineData("Annulus", 60, 100, 0)]
        [InlineData("FreehandRegion", 140, 80, 1)]
        [InlineData("FreehandRegion", 120, 100, 0)]
        [InlineData("FreehandLine", 120, 100, 1)]
        public void HitCodesOfEachShapeType(string type, float x, float y, int code)
        {
            MouseBox box = new MouseBox();
            AddShape(box.Roi, type);
            // The arc points are worked from the circle. (128.3, 128.3) lies at 45° on radius 40
            // (100 + 40 × 0.7071), inside a 0-90° sweep, so it hits. (71.7, 71.7) lies at 225°,
            // outside the sweep, so it misses. (124.7, 124.7) lies at 45° on radius 35, between
            // the annulus radii 20 and 50. A point inside the rectangle but away from its handles
            // and centre, such as (108, 108), misses.
            Assert.Equal(code, box.Roi.HitTestContour(0, new PointF(x, y)));
        }

        [Fact]
        public void ViewerRoiAddInsertRemoveAndClearNotify()
        {
            MouseBox box = new MouseBox();
            ViewerRoi roi = box.Roi;
            Rgb32Value red = Rgb32Value.RedColor;
            // Each of the 14 types is added twice, first with the default colour and then with
            // red. So even indices hold default-coloured items, odd indices red ones, and 28 Adds
            // are recorded in all.
            roi.Add(new PointContour(1, 1)); roi.Add(new PointContour(1, 1), red);
            roi.Add(new PositioningContour(1, 1, 12, 100)); roi.Add(new PositioningContour(1, 1, 12, 100), red);
            roi.Add(new LineContour(0, 0, 1, 1)); roi.Add(new LineContour(0, 0, 1, 1), red);
            roi.Add(new PolylineContour(Pts(0, 0, 1, 1))); roi.Add(new PolylineContour(Pts(0, 0, 1, 1)), red);
            roi.Add(new PolygonContour(Pts(0, 0, 1, 1))); roi.Add(new PolygonContour(Pts(0, 0, 1, 1)), red);
            roi.Add(new CurveContour(Pts(0, 0, 1, 1))); roi.Add(new CurveContour(Pts(0, 0, 1, 1)), red);
            roi.Add(new RectangleContour(0, 0, 1, 1)); roi.Add(new RectangleContour(0, 0, 1, 1), red);
            roi.Add(new RotatedRectangleContour()); roi.Add(new RotatedRectangleContour(), red);
            roi.Add(new ArcContour()); roi.Add(new ArcContour(), red);
            roi.Add(new Arc1Contour()); roi.Add(new Arc1Contour(), red);
            roi.Add(new OvalContour()); roi.Add(new OvalContour(), red);
            roi.Add(new AnnulusContour()); roi.Add(new AnnulusContour(), red);
            roi.Add(new FreehandRegionContour()); roi.Add(new FreehandRegionContour(), red);
            roi.Add(new FreehandLineContour()); roi.Add(new FreehandLineContour(), red);

            // Every second item, starting at index 0, shows the types in the order they were
            // added.
            Assert.Equal(new[] { "Point", "Positioning", "Line", "Polyline", "Polygon", "Curve", "Rectangle", "RotatedRectangle", "Arc", "Arc1", "Oval", "Annulus", "FreehandRegion", "FreehandLine" },
                roi.Items.Where((c, i) => i % 2 == 0).Select(c => c.Type.ToString()));
            Assert.All(roi.Items.Select((c, i) => (c, i)), t => Assert.Equal(t.i % 2 == 0 ? roi.DefaultColor : red, t.c.Color));
            Assert.Equal(Enumerable.Repeat(Action.Add, 28), box.Changes);

            Contour inserted = new Contour(new PointContour(5, 5));
            // InsertAt reports Add, just as Add does.
            roi.InsertAt(1, inserted);
            Assert.Same(inserted, roi[1]);
            roi.RemoveAt(0);
            Assert.Same(inserted, roi[0]);
            // An index past the end is ignored, with no exception and no notification.
            roi.RemoveAt(99);
            Assert.Equal(new[] { Action.Add, Action.Remove }, box.Changes.Skip(28).ToArray());
            roi.Clear();
            // A second Clear on the now-empty collection reports nothing, so only one Clear is
            // recorded.
            roi.Clear();
            Assert.Equal(0, roi.Count);
            Assert.Equal(new[] { Action.Add, Action.Remove, Action.Clear }, box.Changes.Skip(28).ToArray());
        }

        [Fact]
        public void BackColorAveragesThePixelsUnderTheRoi()
        {
            // The image is grey 50 with one grey 200 pixel at (2, 1).
            VisionImage image = new VisionImage();
            image.ReadFile(ImageBoxTests.WritePng(8, 8));

            // Red stands for the grey level. A single point reads just its pixel, 200. The 3x3
            // rectangle at (4, 4) misses (2, 1) and reads the plain 50. The line along row 1
            // crosses the bright pixel, so its mean falls between the two.
            Assert.Equal(200, new Contour(new PointContour(2, 1)).BackColor(image).Red);
            Assert.Equal(88, new Contour(new LineContour(0, 1, 4, 1)).BackColor(image).Red);
            Assert.Equal(50, new Contour(new RectangleContour(4, 4, 3, 3)).BackColor(image).Red);
        }
    }
}
