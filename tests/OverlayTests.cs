/*
 * Checks how overlays on a VisionImage are drawn by an ImageBox. The constructor docks a new box
 * in a shown 240 by 200 form and attaches a 100 by 80 image of grey 50. Each test adds items to
 * the default overlay or to the overlay named marks, then calls Paint to render the box through
 * DrawToBitmap into shot. It then probes shot with Count and Near, which map image coordinates to
 * screen pixels through the zoom and scroll values. Items added without a colour are checked as
 * red. Further tests cover clearing, the delayed OverlaysChanged event, cloning, drawing modes,
 * contrast colours, text placement and sizes kept at any zoom.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Overlays of an image attached to a box shown in a form; the box is drawn to a bitmap
    /// through its own paint path and its pixels are read at image coordinates.
    /// </summary>
    public class OverlayTests : IDisposable
    {
        /// <summary>
        /// The form gives the box a window and a size, and DockStyle.Fill makes the box cover its
        /// 240 x 200 client area.
        /// </summary>
        readonly Form form = new Form { ClientSize = new Size(240, 200) };
        readonly ImageBox box = ImageBoxTests.NewBox();
        /// <summary>
        /// Not readonly, because AttachBands replaces it with the banded image.
        /// </summary>
        VisionImage image = new VisionImage();
        /// <summary>
        /// The last rendering of the box: Paint disposes and replaces it, and Dispose releases the
        /// final one.
        /// </summary>
        Bitmap shot;

        public OverlayTests()
        {
            box.Dock = DockStyle.Fill;
            form.Controls.Add(box);
            form.Show();
            image.ReadFile(ImageBoxTests.WritePng(100, 80));
            box.Attach(image);
        }

        public void Dispose()
        {
            // Lets the refresh timer started by the Add calls fire while the box still has a handle.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 40)
                Application.DoEvents();
            // Disposing the form also disposes the box, which is one of its child controls.
            shot?.Dispose();
            form.Dispose();
        }

        static PointContour P(float x, float y) => new PointContour(x, y);

        void Paint()
        {
            // DrawToBitmap runs the box's own paint, so the shot shows the overlays at the current
            // zoom and scroll.
            shot?.Dispose();
            shot = new Bitmap(box.Width, box.Height);
            box.DrawToBitmap(shot, new Rectangle(Point.Empty, box.Size));
        }

        /// <summary>Counts the pixels of colour c drawn over the image rectangle (x, y, w, h).</summary>
        int Count(Color c, float x, float y, float w = 1, float h = 1)
        {
            // Image x maps to screen (x - scroll) * zoom, with the start truncated and the end
            // rounded up so that partly covered screen pixels count; at zoom 4 and scroll 20, x 29
            // with w 3 gives columns 36 up to 48.
            double z = box.ZoomScale;
            int x0 = (int)((x - box.HorizontalScrollBar.Value) * z), y0 = (int)((y - box.VerticalScrollBar.Value) * z);
            int x1 = (int)Math.Ceiling((x + w - box.HorizontalScrollBar.Value) * z), y1 = (int)Math.Ceiling((y + h - box.VerticalScrollBar.Value) * z);
            int n = 0;
            // Both ranges are clipped to the shot, so a rectangle partly off screen counts only
            // what is visible.
            for (int sy = Math.Max(0, y0); sy < Math.Min(shot.Height, y1); sy++)
                for (int sx = Math.Max(0, x0); sx < Math.Min(shot.Width, x1); sx++)
                    if (shot.GetPixel(sx, sy).ToArgb() == c.ToArgb())
                        n++;
            return n;
        }

        /// <summary>Whether colour c is drawn within a pixel of image point (x, y).</summary>
        bool Near(Color c, float x, float y) => Count(c, x - 1, y - 1, 3, 3) > 0;

        /// <summary>
        /// Sets Index to 1 on every item of the overlay; the contrast tests expect items marked
        /// this way to draw in black, white or light grey chosen from the image beneath.
        /// </summary>
        static void Contrast(Overlay overlay)
        {
            for (int i = 0; i < overlay.Count; i++)
            {
                Overlay.OverlayStructure s = overlay.Items[i];
                s.Index = 1;
                overlay.Items[i] = s;
            }
        }

        [Theory]
        [InlineData("Point"), InlineData("PointSymbol"), InlineData("Points"), InlineData("Positioning")]
        [InlineData("Line"), InlineData("Polyline"), InlineData("Curve"), InlineData("Polygon")]
        [InlineData("Text"), InlineData("TextOptions"), InlineData("Arc"), InlineData("Arc1"), InlineData("Arc1Back")]
        [InlineData("Rectangle"), InlineData("RotatedRectangle"), InlineData("Oval")]
        [InlineData("Bitmap"), InlineData("BitmapRect")]
        public void EachAddedItemIsDrawnWhereItLies(string kind)
        {
            // d is the default overlay and n the one under the name marks.
            Overlay d = image.Overlays.Default, n = image.Overlays["marks"];
            // A plain 10 x 10 orange bitmap, used by the two bitmap cases.
            Bitmap orange = new Bitmap(10, 10);
            using (Graphics g = Graphics.FromImage(orange))
                g.Clear(Color.Orange);
            Color c = Color.Red;
            // hit lists image points that must have colour c within one pixel and miss lists
            // points that must not; miss starts out empty.
            PointF[] hit, miss = new PointF[0];
            switch (kind)
            {
                case "Point":
                    // The default point mark is found 5 pixels right of the point and 5 above it,
                    // but not on the point itself.
                    d.AddPoint(P(50, 40));
                    hit = new[] { new PointF(55, 40), new PointF(50, 35) };
                    miss = new[] { new PointF(50, 40) };
                    break;
                case "PointSymbol":
                    // The Pixel symbol marks the point itself and nothing 5 pixels away.
                    n.AddPoint(P(50, 40), PointContour.PointSymbolType.Pixel);
                    hit = new[] { new PointF(50, 40) };
                    miss = new[] { new PointF(55, 40) };
                    break;
                case "Points":
                    c = Color.Lime;
                    d.AddPoints(new[] { P(20, 20), P(80, 60) }, Rgb32Value.GreenColor, PointContour.PointSymbolType.Cross);
                    hit = new[] { new PointF(25, 20), new PointF(85, 60) };
                    break;
                case "Positioning":
                    n.AddPositioningContour(new PositioningContour(30, 40, 12, 100));
                    hit = new[] { new PointF(30, 28), new PointF(70, 40) };
                    miss = new[] { new PointF(30, 60) };
                    break;
                case "Line":
                    d.AddLine(new LineContour(10, 10, 90, 10));
                    hit = new[] { new PointF(50, 10) };
                    miss = new[] { new PointF(50, 14) };
                    break;
                case "Polyline":
                    c = Color.Blue;
                    n.AddPolyline(new PolylineContour(new[] { P(10, 60), P(40, 60), P(40, 75) }), Rgb32Value.BlueColor);
                    hit = new[] { new PointF(25, 60), new PointF(40, 68) };
                    // (25, 67.5) is the midpoint of the segment that would close the polyline from
                    // (40, 75) back to (10, 60), so the default mode must leave it open.
                    miss = new[] { new PointF(25, 67.5f) };
                    break;
                case "Curve":
                    c = Color.Magenta;
                    d.AddCurve(new CurveContour(new[] { P(10, 30), P(30, 30), P(50, 30), P(70, 30) }), Rgb32Value.MagentaColor);
                    hit = new[] { new PointF(40, 30) };
                    miss = new[] { new PointF(40, 34) };
                    break;
                case "Polygon":
                    c = Color.Cyan;
                    n.AddPolygon(new PolygonContour(new[] { P(20, 20), P(60, 20), P(40, 60) }), Rgb32Value.CyanColor, Overlay.DrawingMode.PaintValue);
                    hit = new[] { new PointF(40, 35) };
                    // (40, 35) lies inside the triangle, so PaintValue fills it, while (70, 35)
                    // lies outside.
                    miss = new[] { new PointF(70, 35) };
                    break;
                case "Text":
                    d.AddText("MMMM", P(20, 50));
                    // Text has no point hits; instead more than 20 red pixels must lie in the 40 x
                    // 15 band just above the origin, and none around (30, 55) below it.
                    hit = new PointF[0];
                    miss = new[] { new PointF(30, 55) };
                    Paint();
                    Assert.True(Count(c, 20, 35, 40, 15) > 20);
                    break;
                case "TextOptions":
                    c = Color.Yellow;
                    var options = new Overlay.OverlayTextOptions("Arial", 10f, Overlay.HorizontalTextAlignment.Right);
                    options.VerticalAlignment = Overlay.VerticalTextAlignment.Top;
                    options.BackgroundColor = Rgb32Value.YellowColor;
                    n.AddText("MMMM", P(50, 40), Rgb32Value.BlueColor, options);
                    // Right and Top alignment put the yellow background below and to the left of
                    // (50, 40), so only (47, 43) finds it.
                    hit = new[] { new PointF(47, 43) };
                    miss = new[] { new PointF(53, 37), new PointF(53, 43), new PointF(47, 37) };
                    break;
                case "Arc":
                    // With y growing downwards, the arc from 0 sweeping 180 passes (70, 40) and
                    // the bottom point (50, 60) but never the top (50, 20).
                    d.AddArc(new ArcContour(P(50, 40), 20, 0, 180));
                    hit = new[] { new PointF(50, 60), new PointF(70, 40) };
                    miss = new[] { new PointF(50, 20) };
                    break;
                case "Arc1":
                    c = Color.Lime;
                    // The three points bow the arc upwards through (50, 20); (36, 26) lies about
                    // 19.8 from (50, 40), on the same circle within a pixel.
                    n.AddArc(new Arc1Contour(P(30, 40), P(50, 20), P(70, 40), Arc1Contour.ArcType.Three), Rgb32Value.GreenColor);
                    hit = new[] { new PointF(50, 20), new PointF(36, 26) };
                    miss = new[] { new PointF(50, 60) };
                    break;
                case "Arc1Back":
                    // The same three-point arc mirrored through (50, 60), drawn in DrawValue mode
                    // with an explicit red.
                    n.AddArc(new Arc1Contour(P(30, 40), P(50, 60), P(70, 40), Arc1Contour.ArcType.Three), Rgb32Value.RedColor, Overlay.DrawingMode.DrawValue);
                    hit = new[] { new PointF(50, 60), new PointF(36, 54) };
                    miss = new[] { new PointF(50, 20) };
                    break;
                case "Rectangle":
                    d.AddRectangle(new RectangleContour(20, 20, 40, 30));
                    // Points on the top and right edges are hit and the centre is missed, because
                    // the default mode only outlines.
                    hit = new[] { new PointF(40, 20), new PointF(60, 35) };
                    miss = new[] { new PointF(40, 35) };
                    break;
                case "RotatedRectangle":
                    c = Color.Blue;
                    // Turned 90 degrees, the 40 x 20 rectangle about (50, 40) spans x 40 to 60 and
                    // y 20 to 60, so (40, 40) and (50, 20) lie on its edges and (30, 40) outside.
                    n.AddRotatedRectangle(new RotatedRectangleContour(P(50, 40), 40, 20, 90), Rgb32Value.BlueColor);
                    hit = new[] { new PointF(40, 40), new PointF(50, 20) };
                    miss = new[] { new PointF(30, 40) };
                    break;
                case "Oval":
                    d.AddOval(new OvalContour(50, 40, 40, 20), Rgb32Value.RedColor, Overlay.DrawingMode.PaintValue);
                    // The hits and the miss fit an oval centred at (50, 40), 40 wide and 20 high,
                    // filled by PaintValue.
                    hit = new[] { new PointF(50, 40), new PointF(32, 40) };
                    miss = new[] { new PointF(50, 53) };
                    break;
                case "Bitmap":
                    c = Color.Orange;
                    n.AddBitmap(orange, new PointF(60, 50));
                    // At its natural size the bitmap covers x 60 to 69, so (72, 55) stays clear
                    // even with Near's one-pixel margin.
                    hit = new[] { new PointF(65, 55) };
                    miss = new[] { new PointF(72, 55) };
                    break;
                default:
                    c = Color.Orange;
                    n.AddBitmap(orange, new RectangleF(60, 50, 30, 20));
                    // Stretched into the 30 x 20 rectangle, the bitmap reaches (85, 65), well past
                    // its natural 10 pixels.
                    hit = new[] { new PointF(85, 65) };
                    miss = new[] { new PointF(55, 55) };
                    break;
            }
            Paint();
            foreach (PointF p in hit)
                Assert.True(Near(c, p.X, p.Y), kind + " not drawn at " + p);
            foreach (PointF p in miss)
                Assert.False(Near(c, p.X, p.Y), kind + " drawn at " + p);
        }

        [Fact]
        public void ItemsFollowZoomAndScroll()
        {
            image.Overlays.Default.AddPoint(P(30, 20), PointContour.PointSymbolType.Pixel);
            box.ZoomScale = 4;
            box.HorizontalScrollBar.Value = 20;
            box.VerticalScrollBar.Value = 10;
            Paint();

            // The 2 x 2 mark at (29, 19) lands on screen at ((29 - 20) * 4, (19 - 10) * 4), 8 x 8.
            Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(36, 36).ToArgb());
            // Pixels 36 and 43 are the first and last of the 8-pixel mark, while 35 and 44 are the
            // screen pixels just outside it.
            Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(43, 43).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), shot.GetPixel(35, 36).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), shot.GetPixel(44, 43).ToArgb());
        }

        [Fact]
        public void ClearEmptiesTheOverlayAndRepaintsTheBox()
        {
            Overlay n = image.Overlays["marks"];
            n.AddLine(new LineContour(10, 10, 90, 10));
            int paints = 0;
            box.Paint += (s, e) => paints++;

            // The Paint handler has already run by the time Clear returns, with no message pumping
            // in between.
            n.Clear();

            Assert.Equal(0, n.Count);
            Assert.True(paints > 0);
            Paint();
            Assert.False(Near(Color.Red, 50, 10));

            // A box not shown yet has no window to refresh.
            VisionImage other = new VisionImage();
            other.ReadFile(ImageBoxTests.WritePng(10, 10));
            ImageBoxTests.NewBox().Attach(other);
            // This part passes as long as Clear does not throw for a box that has no window.
            other.Overlays.Default.Clear();
        }

        [Fact]
        public void BurstOfChangesRaisesOneOverlaysChanged()
        {
            Overlay n = image.Overlays["marks"];
            int raised = 0;
            Overlay last = null;
            image.Overlays.OverlaysChanged += o => { raised++; last = o; };

            // Two adds and a Merge form one burst, and nothing is raised while they run.
            image.Overlays.Default.AddLine(new LineContour(10, 10, 90, 10));
            n.AddRectangle(new RectangleContour(20, 20, 40, 30));
            n.Merge();
            Assert.Equal(0, raised);
            Stopwatch watch = Stopwatch.StartNew();
            // Pumping messages for 300 ms lets the delayed notice fire exactly once, passing
            // marks, the overlay changed last.
            while (watch.ElapsedMilliseconds < 300)
                Application.DoEvents();

            Assert.Equal(1, raised);
            Assert.Same(n, last);
        }

        [Fact]
        public void CloneCarriesTheOverlays()
        {
            image.Overlays.Default.AddLine(new LineContour(10, 10, 90, 10));
            image.Overlays["marks"].AddRectangle(new RectangleContour(20, 20, 40, 30), Rgb32Value.BlueColor);

            // Clone copies both overlays, and the copy shows them once it is attached.
            VisionImage copy = image.Clone();
            box.Attach(copy);
            Paint();

            Assert.Equal(1, copy.Overlays.Default.Count);
            Assert.True(Near(Color.Red, 50, 10));
            Assert.True(Near(Color.Blue, 40, 20));

            // The copy's named overlays are its own: adding to one tells the copy only.
            Stopwatch watch = Stopwatch.StartNew();
            // Pumping first lets the notices left over from the adds above go out before the
            // counters are hooked up.
            while (watch.ElapsedMilliseconds < 100)
                Application.DoEvents();
            int raised = 0, raisedOnSource = 0;
            copy.Overlays.OverlaysChanged += o => raised++;
            image.Overlays.OverlaysChanged += o => raisedOnSource++;
            copy.Overlays["marks"].AddLine(new LineContour(10, 70, 90, 70), Rgb32Value.GreenColor);
            watch.Restart();
            while (watch.ElapsedMilliseconds < 100)
                Application.DoEvents();
            // Only the copy raised, and only once, while the source's marks overlay still holds
            // just its rectangle.
            Assert.Equal((1, 0), (raised, raisedOnSource));
            Assert.Equal(1, image.Overlays["marks"].Count);
            Paint();
            // Rgb32Value.GreenColor is checked as Color.Lime, full green in System.Drawing.
            Assert.True(Near(Color.Lime, 50, 70));
        }

        // Polyline: open, closed, filled. Polygon: closed in either draw mode, filled in either
        // paint mode. Curve: closed and filled through four points. Arc and oval: filled.
        [Theory]
        [InlineData("Polyline", Overlay.DrawingMode.DrawValue, false, false)]
        [InlineData("Polyline", Overlay.DrawingMode.ClosedDraw, true, false)]
        [InlineData("Polyline", Overlay.DrawingMode.ClosedPaint, true, true)]
        [InlineData("Polygon", Overlay.DrawingMode.DrawValue, true, false)]
        [InlineData("Polygon", Overlay.DrawingMode.PaintValue, true, true)]
        [InlineData("Polygon", Overlay.DrawingMode.ClosedDraw, true, false)]
        [InlineData("Polygon", Overlay.DrawingMode.ClosedPaint, true, true)]
        [InlineData("Curve", Overlay.DrawingMode.DrawValue, false, false)]
        [InlineData("Curve", Overlay.DrawingMode.ClosedDraw, true, false)]
        [InlineData("Curve", Overlay.DrawingMode.PaintValue, true, true)]
        [InlineData("Arc", Overlay.DrawingMode.PaintValue, true, true)]
        [InlineData("RotatedRectangle", Overlay.DrawingMode.PaintValue, true, true)]
        public void DrawingModesCloseAndFill(string kind, Overlay.DrawingMode mode, bool closed, bool filled)
        {
            Overlay o = image.Overlays.Default;
            // A 40 x 40 square from (20, 20) to (60, 60), whose closing side runs down x = 20.
            PointContour[] points = { P(20, 20), P(60, 20), P(60, 60), P(20, 60) };
            switch (kind)
            {
                case "Polyline": o.AddPolyline(new PolylineContour(points), Rgb32Value.RedColor, mode); break;
                case "Polygon": o.AddPolygon(new PolygonContour(points), Rgb32Value.RedColor, mode); break;
                case "Curve": o.AddCurve(new CurveContour(points), Rgb32Value.RedColor, mode); break;
                // Centred at (40, 40) and turned 45 degrees, the square's corners lie about 28.3
                // from the centre, so the left corner reaches x 11.7.
                case "RotatedRectangle": o.AddRotatedRectangle(new RotatedRectangleContour(P(40, 40), 40, 40, 45), Rgb32Value.RedColor, mode); break;
                // An arc about (20, 40) with radius 40, from -90 sweeping 180, runs from (20, 0)
                // through (60, 40) to (20, 80); closing it draws the chord along x = 20.
                default: o.AddArc(new ArcContour(P(20, 40), 40, -90, 180), Rgb32Value.RedColor, mode); break;
            }
            Paint();

            // The probe covering x 10 to 22 and y 38 to 42 straddles x = 20 at mid height, where
            // each closing edge lies, and (40, 40) is inside every shape.
            Assert.Equal(closed, Count(Color.Red, 10, 38, 12, 4) > 0);
            Assert.Equal(filled, Near(Color.Red, 40, 40));
            // The square turned 45° is filled solid within, and not past its top corner (40, 11.7).
            if (kind == "RotatedRectangle")
            {
                // At zoom 1 the 20 x 20 image square about the centre is 400 screen pixels, and
                // all of them must be red.
                Assert.Equal(400, Count(Color.Red, 30, 30, 20, 20));
                Assert.Equal(0, Count(Color.Red, 0, 0, 100, 10));
            }
        }
    
        /// <summary>Attaches a 100 x 80 image of three upright bands, grey 30, 100 and 220.</summary>
        void AttachBands()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (Bitmap bitmap = new Bitmap(100, 80))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(30, 30, 30));
                // The bands cover x 0 to 32, 33 to 65 and 66 to 99, so x 15, 50 and 80 fall one in
                // each.
                g.FillRectangle(new SolidBrush(Color.FromArgb(100, 100, 100)), 33, 0, 33, 80);
                g.FillRectangle(new SolidBrush(Color.FromArgb(220, 220, 220)), 66, 0, 34, 80);
                bitmap.Save(path);
            }
            // The test's image is replaced, so later uses of image and its overlays refer to the
            // banded one.
            image = new VisionImage();
            image.ReadFile(path);
            box.Attach(image);
        }

        // Contrast items take black over light pixels, white over mid grey and light grey over
        // dark ones, sampled along the shape.
        [Theory]
        [InlineData("Line", 15, 40, "LightGray", 15, 44)]
        [InlineData("Line", 50, 40, "White", 50, 44)]
        [InlineData("Line", 80, 40, "Black", 80, 44)]
        [InlineData("Arc", 50, 60, "White", 50, 20)]
        [InlineData("ArcBack", 50, 60, "White", 50, 20)]
        [InlineData("Arc1", 50, 60, "White", 50, 20)]
        [InlineData("Oval", 50, 20, "White", 40, 30)]
        public void ContrastItemsTakeColoursFromTheImage(string kind, float x, float y, string colour, float missX, float missY)
        {
            AttachBands();
            Overlay o = image.Overlays.Default;
            switch (kind)
            {
                // The line crosses all three bands at y 40, and the misses 4 pixels below check
                // that it stays thin.
                case "Line": o.AddLine(new LineContour(5, 40, 95, 40)); break;
                case "Arc": o.AddArc(new ArcContour(P(50, 40), 20, 0, 180)); break;
                // Starting at 180 and sweeping -180 covers the same lower half from the other end.
                case "ArcBack": o.AddArc(new ArcContour(P(50, 40), 20, 180, -180)); break;
                case "Arc1": o.AddArc(new Arc1Contour(P(30, 40), P(50, 60), P(70, 40), Arc1Contour.ArcType.Three)); break;
                // A circle of radius 20 about (50, 40): (50, 20) lies on it, while (40, 30) lies
                // inside and must stay unfilled.
                default: o.AddOval(new OvalContour(50, 40, 40, 40)); break;
            }
            Contrast(o);
            Paint();

            Assert.True(Near(Color.FromName(colour), x, y));
            Assert.False(Near(Color.FromName(colour), missX, missY));
            // No red anywhere, so contrast items never fall back to the default colour.
            Assert.Equal(0, Count(Color.Red, 0, 0, 100, 80));
        }

        // The background box of a text sits by the origin as the alignment and angle say; the
        // items drawn after a turned text keep their place.
        [Theory]
        [InlineData(Overlay.HorizontalTextAlignment.Left, Overlay.VerticalTextAlignment.Bottom, 0f, false, true, false, false)]
        [InlineData(Overlay.HorizontalTextAlignment.Center, Overlay.VerticalTextAlignment.Top, 0f, false, false, true, true)]
        [InlineData(Overlay.HorizontalTextAlignment.Right, Overlay.VerticalTextAlignment.Baseline, 0f, true, false, true, false)]
        [InlineData(Overlay.HorizontalTextAlignment.Left, Overlay.VerticalTextAlignment.Bottom, 90f, false, false, false, true)]
        public void TextOptionsPlaceTheText(Overlay.HorizontalTextAlignment h, Overlay.VerticalTextAlignment v, float angle,
            bool upLeft, bool upRight, bool downLeft, bool downRight)
        {
            var options = new Overlay.OverlayTextOptions("Arial", 10f, h);
            options.VerticalAlignment = v;
            options.Angle = angle;
            options.BackgroundColor = Rgb32Value.YellowColor;
            image.Overlays.Default.AddText("MMMM", P(50, 40), Rgb32Value.BlueColor, options);
            image.Overlays.Default.AddLine(new LineContour(10, 70, 90, 70));
            Paint();

            // Four 4 x 4 probes sit around the origin (50, 40): up-left at x 44 to 48 and y 34 to
            // 38, up-right from x 52, and the lower two from y 42.
            Assert.Equal(upLeft, Count(Color.Yellow, 44, 34, 4, 4) > 0);
            Assert.Equal(upRight, Count(Color.Yellow, 52, 34, 4, 4) > 0);
            Assert.Equal(downLeft, Count(Color.Yellow, 44, 42, 4, 4) > 0);
            Assert.Equal(downRight, Count(Color.Yellow, 52, 42, 4, 4) > 0);
            // The line added after the text is still drawn in its own place, so the text's angle
            // does not carry over to later items.
            Assert.True(Near(Color.Red, 50, 70));
        }

        // Strokes stay one screen pixel wide, text keeps its screen size and edit handles keep
        // a radius of four screen pixels at any zoom.
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(4)]
        public void StrokesTextAndHandlesKeepTheirScreenSize(double zoom)
        {
            box.ZoomScale = zoom;
            var options = new Overlay.OverlayTextOptions("Arial", 10f);
            options.BackgroundColor = Rgb32Value.YellowColor;
            image.Overlays.Default.AddLine(new LineContour(0, 10, 99, 10));
            image.Overlays.Default.AddText("MMMM", P(10, 30), Rgb32Value.BlueColor, options);
            image.Overlays.Default.AddCurve(new CurveContour(new[] { P(40, 20), P(47, 13), P(54, 20) }), Rgb32Value.MagentaColor);
            image.Overlays["marks"].AddRectangle(new RectangleContour(20, 40, 30, 20));
            Contrast(image.Overlays["marks"]);
            Paint();

            // A column 1/zoom wide is one screen column: at zoom 4 with scroll 0, x 5 gives column
            // 20 alone, and one red pixel there means the line is one pixel thick.
            Assert.Equal(1, Count(Color.Red, 5, 0, (float)(1 / zoom), 20));
            // The curve peaks at (47, 13); a single magenta pixel in that column means its stroke
            // is one screen pixel thick too.
            Assert.Equal(1, Count(Color.Magenta, 47, 11, (float)(1 / zoom), 8));
            // Each screen row y is probed as an image band at y / zoom that is 1 / zoom high, so
            // textRows counts the screen rows holding yellow background.
            int textRows = 0;
            for (int y = 0; y < shot.Height; y++)
                if (Count(Color.Yellow, 0, (float)(y / zoom), 100, (float)(1 / zoom)) > 0)
                    textRows++;
            // Between 10 and 20 rows at every zoom, so the text and its background do not grow
            // with the image.
            Assert.InRange(textRows, 10, 20);
            // The screen position of the top-left corner (20, 40) of the marks rectangle.
            int sx = (int)((20 - box.HorizontalScrollBar.Value) * zoom), sy = (int)((40 - box.VerticalScrollBar.Value) * zoom);
            // ring(from, to) looks for light grey on the corner's screen row, between to and from
            // pixels to the left of it.
            Func<int, int, bool> ring = (from, to) =>
            {
                for (int x = sx - to; x <= sx - from; x++)
                    if (shot.GetPixel(x, sy).ToArgb() == Color.LightGray.ToArgb())
                        return true;
                return false;
            };
            // Light grey 3 to 5 pixels to the left and none 6 to 9 away fits a handle radius of
            // four screen pixels.
            Assert.True(ring(3, 5));
            Assert.False(ring(6, 9));
        }
    }
}
