using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Xunit;

namespace Tests
{
    public class GeometryTests
    {
        static PointContour P(float x, float y) => new PointContour(x, y);

        static void Near(float x, float y, PointContour p)
        {
            Assert.Equal(x, p.X, 3);
            Assert.Equal(y, p.Y, 3);
        }

        [Theory]
        [InlineData(0, 0, 1, 1, 2, 0, 1, 0, Arc_Dir.逆时针, 180)]   // no level chord
        [InlineData(0, 0, 2, 0, 2, 2, 1, 1, Arc_Dir.顺时针, 180)]   // p1p2 level
        [InlineData(0, 0, 2, 2, 0, 2, 1, 1, Arc_Dir.顺时针, 270)]   // p2p3 level, vertical chord
        [InlineData(2, 2, 0, 0, 0, 2, 1, 1, Arc_Dir.逆时针, 270)]   // p1p2 sloped, p2p3 vertical
        public void GetCenterFindsTheArcThroughThreePoints(float x1, float y1, float x2, float y2, float x3, float y3, float cx, float cy, Arc_Dir dir, float sweep)
        {
            ArcPass arc = new ArcPass();
            Assert.True(Main.GetCenter(P(x1, y1), P(x2, y2), P(x3, y3), ref arc));
            Near(cx, cy, arc.Center);
            Assert.Equal(Main.GetDistance(arc.Center, P(x1, y1)), arc.R, 4);
            Assert.Equal(dir, arc.Arc_Dir);
            Assert.Equal(dir, Main.Get_Arc_Dir(P(x1, y1), P(x2, y2), P(x3, y3), arc.Center));
            Assert.Equal(sweep, arc.CenterAngle, 3);
            Assert.Equal(arc.R * sweep * Math.PI / 180, arc.ArcLength, 3);
            // Walking the sweep from the start angle, the direction's way, passes the middle point.
            double half = (Main.Angle(arc.Center, P(x1, y1)) * 180 / Math.PI + (dir == Arc_Dir.顺时针 ? 1 : -1) * sweep / 2) * Math.PI / 180;
            double toMiddle = Math.Abs(Math.IEEERemainder(Main.Angle(arc.Center, P(x2, y2)) - half, 2 * Math.PI));
            Assert.True(toMiddle < Math.PI / 2);
        }

        [Theory]
        [InlineData(0, 0, 1, 1, 2, 2)]
        [InlineData(0, 0, 1, 0, 2, 0)]
        [InlineData(0, 0, 0, 1, 0, 2)]
        public void GetCenterRefusesCollinearPoints(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            ArcPass arc = new ArcPass();
            Assert.False(Main.GetCenter(P(x1, y1), P(x2, y2), P(x3, y3), ref arc));
            Assert.False(Arc1Contour.GetCenterOfCircle(P(x1, y1), P(x2, y2), P(x3, y3), out _, out _));
        }

        [Theory]
        [InlineData(1, 0, 0)]
        [InlineData(0, 1, 0.5)]
        [InlineData(-1, 0, 1)]
        [InlineData(0, -1, 1.5)]
        [InlineData(0, 0, 0)]
        public void AngleIsInRadiansFromZeroToTwoPi(float x, float y, double piTimes)
        {
            Assert.Equal(piTimes * Math.PI, Main.Angle(P(5, 5), P(5 + x, 5 + y)), 6);
        }

        [Theory]
        [InlineData(0, 0, 4, 4, 4, 0, 2, 2)]   // sloped
        [InlineData(1, 0, 1, 5, 4, 2, 1, 2)]   // vertical
        [InlineData(0, 1, 5, 1, 2, 4, 2, 1)]   // horizontal
        [InlineData(0, 0, 1, 1, 5, 3, 4, 4)]   // foot beyond the segment
        public void GetVerticalPointAndDistanceDropAPerpendicular(float sx, float sy, float ex, float ey, float px, float py, float fx, float fy)
        {
            LineContour line = new LineContour(sx, sy, ex, ey);
            Near(fx, fy, Main.GetVerticalPoint(P(px, py), line));
            Assert.Equal(Math.Sqrt((px - fx) * (px - fx) + (py - fy) * (py - fy)), Main.GetVerticalDistance(P(px, py), line), 3);
        }

        [Fact]
        public void SideGetArcPointAndRenderIntensity()
        {
            LineContour line = new LineContour(0, 0, 10, 0);
            Assert.Equal(-50, Main.SideForPointToLine(P(5, 5), line));
            Assert.Equal(50, Main.SideForPointToLine(P(5, -5), line));
            Assert.Equal(0, Main.SideForPointToLine(P(3, 0), line));
            Assert.Equal(5.0, Main.GetDistance(new PointF(0, 0), new PointF(3, 4)));

            RectangleContour rect = new RectangleContour(0, 0, 100, 50);
            Near(100, 25, Main.GetArcPoint(rect, 0));
            Near(50, 50, Main.GetArcPoint(rect, 90));
            Near(4, 2, Main.GetArcPoint(new RectangleContour(0.5f, 0, 4, 4), 0));   // 4.5 rounds to even
            Near(3, 7, Main.GetArcPoint(new RectangleContour(3, 7, 0, 4), 45));

            Image<Bgr, byte> image = new Image<Bgr, byte>(3, 2);
            image[1, 2] = new Bgr(1, 2, 3);
            Rgb32Value value = Main.RenderIntensityForMat(image.GetInputArray().GetMat(), P(2.9f, 1.9f)).Color;
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { value.Blue, value.Green, value.Red });
        }

        [Fact]
        public void NamedColoursAndTheirDerivedColours()
        {
            Assert.Equal(Color.Red.ToArgb(), Rgb32Value.RedColor.Color.ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), Rgb32Value.GreenColor.Color.ToArgb());
            Assert.Equal(Color.FromArgb(0, 128, 255).ToArgb(), Rgb32Value.CyanBlueColor.Color.ToArgb());
            Assert.Equal(Color.FromArgb(128, 255, 0).ToArgb(), Rgb32Value.YellowGreenColor.Color.ToArgb());
            Assert.Equal(0, Rgb32Value.TransparentColor.Alpha);
            Assert.True(Rgb32Value.GrayColor.IsGray);
            Assert.False(Rgb32Value.OrangeColor.IsGray);
            Assert.True(new Rgb32Value(9, 5, 5, 5).IsGray);

            Rgb32Value contrast = new Rgb32Value(0, 200, 10, 0).ContrastingColor;
            Assert.Equal(Color.FromArgb(255, 55, 245, 255).ToArgb(), contrast.Color.ToArgb());

            Assert.True(new Rgb32Value(new MCvScalar(1.2, 2, 3, 4)) == new Rgb32Value(new MCvScalar(1.7, 2, 3, 4)));
            Assert.True(new Rgb32Value(1, 2, 3) != new Rgb32Value(0, 1, 2, 3));
            Assert.True(Rgb32Value.WhiteColor.Equals(new Rgb32Value(Color.White)));
            Assert.False(Rgb32Value.WhiteColor.Equals(Color.White));

            Assert.Equal(Color.FromArgb(255, 7, 7, 7).ToArgb(), new PixelValue(7).Color.Color.ToArgb());
            Assert.Equal(9, new PixelValue(Color.FromArgb(9, 1, 2, 3)).Color.Alpha);
        }

        [Theory]
        [InlineData(10, 11, 0, 7)]
        [InlineData(0, 1, 1, 1)]     // 0.67 rounds up
        [InlineData(0, 0, 1, 0)]     // 0.33 rounds down
        [InlineData(255, 255, 255, 255)]
        public void GrayIsTheRoundedMeanOfTheThreeChannels(byte r, byte g, byte b, byte gray)
        {
            Assert.Equal(gray, new Rgb32Value(r, g, b).Gray);
            Assert.Equal(gray, new PixelValue(new Rgb32Value(r, g, b)).Grayscale);
        }

        [Theory]
        [InlineData(151, "Black")]
        [InlineData(150, "White")]
        [InlineData(60, "White")]
        [InlineData(59, "LightGray")]
        public void ReversibleColorFollowsBrightness(byte gray, string name)
        {
            Assert.Equal(Color.FromName(name).ToArgb(), new Rgb32Value(gray, gray, gray).ReversibleColor.Color.ToArgb());
        }

        [Theory]
        [InlineData(new byte[] { 10, 11 }, 10)]   // 10.5 goes to the even 10
        [InlineData(new byte[] { 11, 12 }, 12)]   // 11.5 goes to the even 12
        [InlineData(new byte[] { 1, 2, 2 }, 2)]
        [InlineData(new byte[0], 0)]
        public void AveragesRoundHalvesToEven(byte[] values, byte mean)
        {
            Rgb32Value[] row = Array.ConvertAll(values, v => new Rgb32Value(v, 0, v));
            Rgb32Value[,] grid = new Rgb32Value[values.Length == 0 ? 0 : 2, values.Length];
            for (int i = 0; i < values.Length; i++)
                grid[0, i] = grid[1, i] = row[i];
            Assert.Equal(new Rgb32Value(mean, 0, mean), new PixelValue1D(row).Average);
            Assert.Equal(new Rgb32Value(mean, 0, mean), new PixelValue2D(grid).Average);
        }

        static Shape Make(string kind)
        {
            PointContour[] path = { P(1, 2), P(5, 2), P(5, 8) };
            switch (kind)
            {
                case "point": return P(1, 2);
                case "positioning": return new PositioningContour(1, 2, 12, 100);
                case "line": return new LineContour(1, 2, 5, 2);
                case "polyline": return new PolylineContour(path);
                case "polygon": return new PolygonContour(path);
                case "curve": return new CurveContour(path);
                case "freehandline": return new FreehandLineContour(path);
                case "freehandregion": return new FreehandRegionContour(path);
                case "rectangle": return new RectangleContour(P(1, 2), 4, 6);
                case "rotated": return new RotatedRectangleContour(P(1, 2), 4, 6, 30);
                case "oval": return new OvalContour(1, 2, 4, 6);
                case "arc": return new ArcContour(P(1, 2), 5, 10, 90);
                case "annulus": return new AnnulusContour(P(1, 2), 2, 8, 10, 90);
                default: return new Arc1Contour(P(1, 2), P(0, 0), P(5, 2), Arc1Contour.ArcType.Center, Arc_Dir.逆时针) { Circle = 1 };
            }
        }

        /// <summary>The point each shape moves by: its first point, or its centre.</summary>
        static PointContour Anchor(Shape s)
        {
            switch (s)
            {
                case PointContour p: return p;
                case LineContour l: return l.Start;
                case OpenClosedContour o: return o.Points[0];
                case RectangleContour r: return r.Center;
                case RotatedRectangleContour r: return r.Center;
                case OvalContour o: return o.Center;
                case ArcContour a: return a.Center;
                case AnnulusContour a: return a.Center;
                default: return ((Arc1Contour)s).StartPoint;
            }
        }

        [Theory]
        [InlineData("point")]
        [InlineData("positioning")]
        [InlineData("line")]
        [InlineData("polyline")]
        [InlineData("polygon")]
        [InlineData("curve")]
        [InlineData("freehandline")]
        [InlineData("freehandregion")]
        [InlineData("rectangle")]
        [InlineData("rotated")]
        [InlineData("oval")]
        [InlineData("arc")]
        [InlineData("annulus")]
        [InlineData("arc1")]
        public void ShapesCloneMoveAndMoveTo(string kind)
        {
            Shape shape = Make(kind);
            VisionImage image = VisionImageTests.Blank(40, 40);
            image.SetPixel(new RectangleContour(0, 0, 10, 12).ConvertToRoi(), new PixelValue(200));
            Rgb32Value[] samples = image.GetPixels(shape.ConvertToRoi()).Color;

            Shape clone = (Shape)shape.Clone();
            Assert.Equal(shape.GetType(), clone.GetType());
            Assert.Equal(samples, image.GetPixels(clone.ConvertToRoi()).Color);

            clone.Move(3, 4);
            Near(4, 6, Anchor(clone));
            Near(1, 2, Anchor(shape));
            clone.MoveTo(20, 30);
            Near(20, 30, Anchor(clone));
            clone.MoveTo(1, 2);
            Assert.Equal(samples, image.GetPixels(clone.ConvertToRoi()).Color);

            Roi roi = shape.ConvertToRoi();
            Assert.Same(shape, roi.obj);
            Assert.Same(shape, roi[0].Shape);
            Assert.Equal(kind, roi[0].Type.ToString().ToLowerInvariant().Replace("rotatedrectangle", "rotated"));
        }

        [Theory]
        [InlineData(10, 20, true, 0)]
        [InlineData(10, 0, false, 180)]
        [InlineData(20, 10, true, 90)]
        public void Arc1InfoDescribesTheCircleThroughItsPoints(float midX, float midY, bool clockwise, float start)
        {
            PointContour a = P(20, 10), b = P(midX, midY), c = P(0, 10);
            if (start == 90)
            {
                a = P(10, 20);
                c = P(10, 0);
                b = P(0, 10);
            }
            Arc1Contour arc = new Arc1Contour(a, b, c, Arc1Contour.ArcType.Three);
            Arc1Contour.ArcInfo info = arc.Info;
            Near(10, 10, info.center);
            Assert.Equal(10, info.radius, 3);
            Assert.Equal(180, info.sweepAngle, 2);
            Assert.Equal((float)(10 * Math.PI), arc.Length, 3);
            Assert.Equal(start, info.startAng, 3);
            Assert.Equal(clockwise, info.IsClockwise);
            Assert.Equal(clockwise, Arc1Contour.IsPointsArcDirectionClockwise(a, b, c));

            Arc1Contour line = new Arc1Contour(P(0, 0), P(1, 1), P(2, 2), Arc1Contour.ArcType.Three);
            Assert.Null(line.Info.center);
            Assert.Equal(0, line.Length);
            Assert.False(Arc1Contour.IsPointsArcDirectionClockwise(P(0, 0), P(1, 1), P(2, 2)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Arc1InfoSweepsFromTheStartThroughTheMiddlePastHalfATurn(bool reverse)
        {
            PointContour a = P(0, -10), b = P(10, 0), c = P(-7.0710678f, -7.0710678f);
            if (reverse)
                (a, c) = (c, a);
            Arc1Contour.ArcInfo info = new Arc1Contour(a, b, c, Arc1Contour.ArcType.Three).Info;
            ArcPass arc = new ArcPass();
            Assert.True(Main.GetCenter(a, b, c, ref arc));
            Assert.Equal(315, info.sweepAngle, 2);
            Assert.Equal(arc.CenterAngle, info.sweepAngle, 2);
            Assert.Equal(54.978, info.arcLength, 2);
            Assert.Equal(!reverse, info.IsClockwise);
            Assert.Equal(270, info.startAng, 2);
        }

        [Theory]
        [InlineData(20, 10, 48.442)]
        [InlineData(100, 2, 200.2)]
        [InlineData(10, 10, 31.416)]
        public void OvalLengthIsItsPerimeter(float width, float height, float perimeter)
        {
            Assert.Equal(perimeter, new OvalContour(0, 0, width, height).Length, 1);
        }

        [Theory]
        [InlineData(2.1f, 0, false)]
        [InlineData(2.1f, 1, true)]    // the cross product 0.1 is under the tolerance
        [InlineData(2.0f, 0, true)]
        public void ArePointsCollinearTakesAToleranceOnTheCrossProduct(float y, double tolerance, bool collinear)
        {
            Assert.Equal(collinear, Arc1Contour.ArePointsCollinear(P(0, 0), P(1, 1), P(2, y), tolerance));
        }

        [Fact]
        public void RotatedRectangleAnnulusAndPositioningDeriveTheirCornersAndLines()
        {
            RotatedRectangleContour rect = new RotatedRectangleContour(P(100, 100), 40, 30, 0);
            Near(80, 85, rect.Point(RotatedRectangleContour.PosType.LeftUp));
            Near(120, 115, rect.Point(RotatedRectangleContour.PosType.RightDown));
            Near(72.5f, 100, rect.Point(RotatedRectangleContour.PosType.WidthLeft, 2));
            Near(100, 70, rect.Point(RotatedRectangleContour.PosType.HeightUp, 2));
            rect.Angle = 90;
            Near(115, 80, rect.Point(RotatedRectangleContour.PosType.LeftUp));
            Near(85, 120, rect.Point(RotatedRectangleContour.PosType.RightDown));
            LineContour top = rect.Line(RotatedRectangleContour.PosType.TopEdge);
            Near(115, 80, top.Start);
            Near(115, 120, top.End);
            Assert.Equal(2.5 * Math.PI, top.Angle_A, 4);
            LineContour height = rect.Line(RotatedRectangleContour.PosType.HeightEdge);
            Near(70, 100, height.Start);
            Near(145, 100, height.End);

            AnnulusContour annulus = new AnnulusContour(P(0, 0), 50, 100, 90, 180);
            Near(0, 50, annulus.StartLine.Start);
            Near(0, 100, annulus.StartLine.End);
            Near(-50, 0, annulus.EndLine.Start);
            Near(-100, 0, annulus.EndLine.End);
            annulus.IntervalAngle = 30;
            Assert.Equal(30, ((AnnulusContour)annulus.Clone()).IntervalAngle);

            PositioningContour pos = new PositioningContour(10, 10, 90, 5, 50);
            Assert.Equal(12, pos.Radius);
            Assert.Equal(200, pos.LineLength);
            Near(10, 10, pos.Point(PositioningContour.PosType.Center));
            Near(10, 22, pos.Point(PositioningContour.PosType.WidthLeft));
            Near(10, 222, pos.Point(PositioningContour.PosType.WidthRight));
            Near(22, 10, pos.Line(PositioningContour.PosType.HeightEdge).Start);
            Near(222, 10, pos.Line(PositioningContour.PosType.HeightEdge).End);
        }
    }
}
