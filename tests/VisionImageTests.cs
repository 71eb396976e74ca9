/*
 * Tests VisionImage pixel access: file round trips, point reads and writes with their rounding
 * rules, drawing and sampling along ROIs, conversion to and from row-major arrays, masked fills,
 * and resize, clone and update with the ImageChanged count each raises. Blank and Grey are the
 * shared helpers: Blank makes a zeroed image, and Grey reads a grey level through the same
 * float-coordinate GetPixel that the rounding theory checks. Shape turns a kind string into the
 * ROI for the sampling theory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Xunit;

namespace Tests
{
    public class VisionImageTests
    {
        /// <summary>A black Bgr image of the given size.</summary>
        internal static VisionImage Blank(int width, int height)
        {
            return new VisionImage { Image = new Image<Bgr, byte>(width, height) };
        }

        static byte Grey(VisionImage image, float x, float y) => image.GetPixel(x, y).Grayscale;

        [Fact]
        public void ReadFileIsGreyAndWriteFileFollowsTheExtension()
        {
            VisionImage image = new VisionImage();
            // The file from ImageBoxTests.WritePng is read with the default mode, and that image
            // is expected not to count as colour.
            image.ReadFile(ImageBoxTests.WritePng(6, 4));
            Assert.False(image.IsImageColor);
            // Only the middle row and column are looked at: (5, 3) is off them, (3, 3) on the middle column.
            image.SetPixel(new PointContour(5, 3), new PixelValue(Color.Red));
            Assert.False(image.IsImageColor);
            image.SetPixel(new PointContour(3, 3), new PixelValue(Color.Red));
            Assert.True(image.IsImageColor);

            // A random temp name with a .bmp extension lets the test check that WriteFile picks
            // the format from the extension, since BMP files start with the byte 'B'.
            string bmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bmp");
            image.WriteFile(bmp);
            using (FileStream f = File.OpenRead(bmp))
                Assert.Equal('B', (char)f.ReadByte());
            VisionImage back = new VisionImage();
            // Reading back with ImreadModes.Color must keep the 6 by 4 size, the grey 200 at (2,
            // 1) and the red written at (3, 3), so IsImageColor is true again.
            back.ReadFile(bmp, ImreadModes.Color);
            Assert.Equal(new Size(6, 4), new Size(back.Width, back.Height));
            Assert.Equal(200, Grey(back, 2, 1));
            Assert.Equal(Rgb32Value.RedColor.Red, back.GetPixel(3, 3).Color.Red);
            Assert.True(back.IsImageColor);
        }

        [Theory]
        [InlineData(3.4f, 2.4f, true)]   // rounds to (3, 2): read and written at (3, 2)
        [InlineData(-0.4f, 0f, true)]    // rounds to 0: truncated to column 0
        [InlineData(3.6f, 0f, false)]    // rounds to 4, off a 4-wide image
        [InlineData(-0.6f, 0f, false)]   // rounds to -1
        [InlineData(0f, 2.5f, true)]     // 2.5 rounds to even 2
        public void GetPixelAndSetPixelRoundForBoundsAndTruncateForTheCell(float x, float y, bool inside)
        {
            // A 4 by 3 image, so x runs 0..3 and y 0..2.
            VisionImage image = Blank(4, 3);
            int events = 0;
            // Only writes that land inside the image should raise ImageChanged, so the count is 1
            // or 0.
            image.ImageChanged += s => events++;
            image.SetPixel(new PointContour(x, y), new PixelValue(90));
            Assert.Equal(inside ? 1 : 0, events);
            // Reading back at the same float point passes the same rounding bounds check, so
            // out-of-bounds points read black.
            Assert.Equal(inside ? 90 : 0, Grey(image, x, y));
            // Truncating gives the cell that was written: 3.4 and 2.4 give (3, 2), -0.4 gives 0,
            // and 2.5 gives 2. For 3.6 the truncated cell (3, 0) was never written and reads 0.
            Assert.Equal(inside ? 90 : 0, image.GetPixel(new PointContour((int)x, (int)y)).Grayscale);
            // An image with no data returns a default PixelValue instead of throwing.
            Assert.Equal(default(PixelValue).Color, new VisionImage().GetPixel(0, 0).Color);
        }

        [Fact]
        public void SetPixelWritesAPointALineAndARectangleOutline()
        {
            VisionImage image = Blank(10, 10);
            image.SetPixel(new PointContour(1, 1).ConvertToRoi(), new PixelValue(10));
            // The line runs from x 0 to 5 on row 8, but x 5 stays black: the end point is not
            // written, matching the sampling in GetLinePixels.
            image.SetPixel(new LineContour(0, 8, 5, 8).ConvertToRoi(), new PixelValue(20));
            // The outline runs from (4, 1) to (9, 6), that is left plus width and top plus height,
            // so (6, 3) inside it stays black.
            image.SetPixel(new RectangleContour(4, 1, 5, 5).ConvertToRoi(), new PixelValue(30));
            image.SetPixel(new OvalContour(5, 5, 4, 4).ConvertToRoi(), new PixelValue(40));

            Assert.Equal(10, Grey(image, 1, 1));
            Assert.Equal(new byte[] { 20, 20, 20, 20, 20, 0 }, Enumerable.Range(0, 6).Select(x => Grey(image, x, 8)));
            Assert.Equal(30, Grey(image, 4, 1));
            Assert.Equal(30, Grey(image, 9, 6));
            Assert.Equal(0, Grey(image, 6, 3));
            // The oval ROI is expected to leave no pixel at 40 anywhere in the image.
            Assert.DoesNotContain((byte)40, image.ImageToArray().Color.Cast<Rgb32Value>().Select(c => c.Gray));
        }

        [Fact]
        public void GetLinePixelsReadsTheTruncatedLengthAndWhiteOffTheImage()
        {
            // A 2 wide by 5 tall image, so x 2 is already off it.
            VisionImage image = Blank(2, 5);
            image.SetPixel(new PointContour(0, 0), new PixelValue(7));
            image.SetPixel(new PointContour(1, 1), new PixelValue(8));
            // (0,0) to (3,4): length 5, steps (0.6, 0.8), samples 0..4, the end point not read.
            // (0.6, 0.8) rounds inside and reads (0, 0); (1.8, 2.4) rounds to x 2, off the image.
            PixelValue1D line = image.GetLinePixels(new LineContour(0, 0, 3, 4));
            // Sample 2 at (1.2, 1.6) rounds to (1, 2), which is inside, and truncates to (1, 1),
            // so it reads 8. Samples 3 and 4 fall off the image and read as white.
            Assert.Equal(new byte[] { 7, 7, 8, 255, 255 }, line.Color.Select(c => c.Gray));
            // With no image data GetLinePixels returns null, unlike GetPixels, which returns an
            // empty array.
            Assert.Null(new VisionImage().GetLinePixels(new LineContour(0, 0, 3, 4)));
        }

        [Fact]
        public void SetLinePixelsWritesTheSamplesThatGetLinePixelsReads()
        {
            VisionImage image = Blank(2, 5);
            LineContour line = new LineContour(0, 0, 3, 4);
            // A single value fills every in-bounds sample, but samples 0 and 1 share (0, 0), so
            // only two cells change, which gives the sum of 120 below.
            image.SetLinePixels(line, new PixelValue(60));
            Assert.Equal(new byte[] { 60, 60, 60, 255, 255 }, image.GetLinePixels(line).Color.Select(c => c.Gray));
            Assert.Equal(60 * 2, image.ImageToArray().Color.Cast<Rgb32Value>().Sum(c => c.Gray));

            // Sample i takes value i + 1: samples 0 and 1 share the cell (0, 0), and the last two
            // fall off the image.
            Rgb32Value[] values = Enumerable.Range(1, 5).Select(i => new Rgb32Value((byte)i, (byte)i, (byte)i)).ToArray();
            int events = 0;
            image.ImageChanged += s => events++;
            // Writing the whole line through the ROI overload raises one ImageChanged, not one per
            // sample.
            image.SetLinePixels(line.ConvertToRoi(), new PixelValue1D(values));
            Assert.Equal(1, events);
            // (0, 0) holds 2 because sample 1 overwrites sample 0, and (1, 1) holds 3 from sample
            // 2.
            Assert.Equal(new byte[] { 2, 2, 3, 255, 255 }, image.GetLinePixels(line).Color.Select(c => c.Gray));
            // A shorter array writes only the samples it has.
            image.SetLinePixels(line, new PixelValue1D(new[] { Rgb32Value.WhiteColor }));
            // Samples 0 and 1 both read (0, 0), which now holds white, while sample 2 keeps its 3.
            Assert.Equal(new byte[] { 255, 255, 3, 255, 255 }, image.GetLinePixels(line).Color.Select(c => c.Gray));
        }

        [Fact]
        public void ImageToArrayAndArrayToImageIndexRowThenColumn()
        {
            VisionImage image = Blank(4, 3);
            image.SetPixel(new PointContour(3, 1), new PixelValue(Color.Blue));
            PixelValue2D whole = image.ImageToArray();
            // The array is indexed [row, column], so a 4 wide by 3 tall image gives dimensions 3
            // by 4.
            Assert.Equal(new[] { 3, 4 }, new[] { whole.Color.GetLength(0), whole.Color.GetLength(1) });
            // The blue pixel at x 3, y 1 sits at [1, 3].
            Assert.Equal(255, whole.Color[1, 3].Blue);

            // 10.5 x 2.5 truncates to 2 rows of 10; cells off the image are black.
            PixelValue2D part = image.ImageToArray(new RectangleContour(2, 1, 10.5f, 2.5f).ConvertToRoi());
            Assert.Equal(new[] { 2, 10 }, new[] { part.Color.GetLength(0), part.Color.GetLength(1) });
            // The part starts at (2, 1), so its [0, 1] is image pixel (3, 1), the blue one.
            Assert.Equal(255, part.Color[0, 1].Blue);
            // A ROI that is not a rectangle gives null.
            Assert.Null(image.ImageToArray(new LineContour(0, 0, 1, 1).ConvertToRoi()));

            // [2, 1] is row 2, column 1, so it lands at x 1, y 2 in the copy.
            whole.Color[0, 0] = Rgb32Value.RedColor;
            whole.Color[2, 1] = Rgb32Value.GreenColor;
            VisionImage copy = Blank(4, 3);
            copy.ArrayToImage(whole);
            Assert.Equal(255, copy.GetPixel(0, 0).Color.Red);
            Assert.Equal(255, copy.GetPixel(1, 2).Color.Green);
            Assert.Equal(255, copy.GetPixel(3, 1).Color.Blue);
            // A larger array writes what fits, a smaller one only its own cells.
            Blank(2, 2).ArrayToImage(whole);
            // A 1 by 1 default array resets only (0, 0) and leaves the green at (1, 2).
            copy.ArrayToImage(new PixelValue2D(new Rgb32Value[1, 1]));
            Assert.Equal(0, copy.GetPixel(0, 0).Color.Red);
            Assert.Equal(255, copy.GetPixel(1, 2).Color.Green);
        }

        static Roi Shape(string kind)
        {
            // From (0, 0) to (3, 4) is 5 long and from (3, 4) to (3, 10) is 6, so the open path is
            // 11 long. Closing it adds about 10.44, which gives 21.
            PointContour[] path = { new PointContour(0, 0), new PointContour(3, 4), new PointContour(3, 10) };
            switch (kind)
            {
                case "point": return new PointContour(1, 1).ConvertToRoi();
                case "line": return new LineContour(0, 0, 3, 4).ConvertToRoi();
                case "polyline": return new PolylineContour(path).ConvertToRoi();
                case "polygon": return new PolygonContour(path).ConvertToRoi();
                case "freehandline": return new FreehandLineContour(path).ConvertToRoi();
                case "freehandregion": return new FreehandRegionContour(path).ConvertToRoi();
                case "rectangle": return new RectangleContour(1, 1, 4, 3).ConvertToRoi();
                case "rotated": return new RotatedRectangleContour(new PointContour(10, 10), 8, 4, 90).ConvertToRoi();
                case "arc": return new ArcContour(new PointContour(10, 10), 5, 0, 90).ConvertToRoi();
                case "arcnegative": return new ArcContour(new PointContour(10, 10), 5, 0, -90).ConvertToRoi();
                case "oval": return new OvalContour(10, 10, 8, 4).ConvertToRoi();
                case "annulus": return new AnnulusContour(new PointContour(10, 10), 2, 8, 0, 90).ConvertToRoi();
                case "annuluswrapped": return new AnnulusContour(new PointContour(10, 10), 2, 8, 300, 30).ConvertToRoi();
                case "annulusfull": return new AnnulusContour(new PointContour(10, 10), 2, 8).ConvertToRoi();
                case "annulusring": return new AnnulusContour(new PointContour(10, 10), 2, 8, 45, 45).ConvertToRoi();
                case "spiral": return new Arc1Contour(new PointContour(15, 10), new PointContour(10, 10), new PointContour(10, 18), Arc1Contour.ArcType.Center).ConvertToRoi();
                case "spiralback": return new Arc1Contour(new PointContour(15, 10), new PointContour(10, 10), new PointContour(10, 18), Arc1Contour.ArcType.Center, Arc_Dir.逆时针).ConvertToRoi();
                // Any other kind, including "threecollinear", gives a three-point arc whose first
                // and last points are the same, (12, 5).
                default: return new Arc1Contour(new PointContour(12, 5), new PointContour(8, 9), new PointContour(12, 5), Arc1Contour.ArcType.Three).ConvertToRoi();
            }
        }

        [Theory]
        [InlineData("point", 1)]
        [InlineData("line", 5)]
        [InlineData("polyline", 11)]
        [InlineData("polygon", 21)]
        [InlineData("freehandline", 11)]
        [InlineData("freehandregion", 21)]
        [InlineData("rectangle", 14)]
        [InlineData("rotated", 24)]
        [InlineData("arc", 90)]
        [InlineData("arcnegative", 90)]
        [InlineData("oval", 360)]
        [InlineData("annulus", 182)]
        [InlineData("annuluswrapped", 180)]
        [InlineData("annulusfull", 722)]
        [InlineData("annulusring", 720)]
        [InlineData("spiral", 91)]
        [InlineData("spiralback", 271)]
        [InlineData("threecollinear", 0)]
        public void GetPixelsSamplesEachShapeAlongItsPath(string kind, int count)
        {
            VisionImage image = Blank(30, 30);
            // Filling with 40 makes every in-bounds sample read 40, whatever the shape.
            image.FillImage(new PixelValue(40));
            PixelValue1D pixels = image.GetPixels(Shape(kind));
            Assert.Equal(count, pixels.Color.Length);
            Assert.All(pixels.Color, c => Assert.Equal(40, c.Gray));
            // An image with no data gives an empty sample array for every shape.
            Assert.Empty(new VisionImage().GetPixels(Shape(kind)).Color);
        }

        [Theory]
        [InlineData(20f, 0f, false)]
        [InlineData(20f, 40f, true)]
        [InlineData(0f, 20f, false)]
        [InlineData(40f, 20f, true)]
        public void AnArcThroughThreePointsIsSampledThroughItsMiddlePoint(float midX, float midY, bool reverse)
        {
            // Start and end lie on a circle of radius 20 about (20,20), a quarter turn either side
            // of the middle point, the arc turning either way; only a patch at the middle point
            // is white.
            float side = reverse ? -1 : 1;
            // The start point is the middle point turned a quarter turn about (20, 20). For middle
            // (20, 0) with side 1: startX = 20 + (0 − 20) = 0 and startY = 20, so the arc runs
            // from (0, 20) through (20, 0) to (40, 20).
            float startX = 20 + side * (midY - 20), startY = 20 - side * (midX - 20);
            VisionImage image = Blank(41, 41);
            image.FillImage(new PixelValue(40));
            // The 3 by 3 outline plus the centre point makes a white patch, so nearby samples hit
            // white even with rounding.
            image.SetPixel(new RectangleContour(midX - 1.5f, midY - 1.5f, 3, 3).ConvertToRoi(), new PixelValue(255));
            image.SetPixel(new PointContour(midX, midY), new PixelValue(255));
            Arc1Contour arc = new Arc1Contour(new PointContour(startX, startY), new PointContour(midX, midY), new PointContour(40 - startX, 40 - startY), Arc1Contour.ArcType.Three);

            Rgb32Value[] samples = image.GetPixels(arc.ConvertToRoi()).Color;
            // A half circle of radius 20 is sampled at about one sample per degree, 180 or 181, so
            // sample 90 falls on the middle point.
            Assert.InRange(samples.Length, 180, 181);
            Assert.Contains(samples, c => c.Gray == 255);
            Assert.Equal(255, samples[90].Gray);
            // Sample 0 is at the start point, away from the patch, so it reads the fill value.
            Assert.Equal(40, samples[0].Gray);
        }

        [Fact]
        public void FillImageWithAndWithoutAMask()
        {
            VisionImage image = Blank(3, 2);
            image.FillImage(new PixelValue(Color.Lime));
            Assert.Equal(Rgb32Value.GreenColor.Green, image.GetPixel(2, 1).Color.Green);

            VisionImage mask = Blank(3, 2);
            mask.SetPixel(new PointContour(1, 0), new PixelValue(1));
            // Only (1, 0) is nonzero in the mask, so only that pixel takes 9 and the rest stay
            // lime.
            image.FillImage(new PixelValue(9), mask);
            Assert.Equal(9, Grey(image, 1, 0));
            Assert.True(image.GetPixel(0, 0).Color.Green == 255 && image.GetPixel(2, 1).Color.Green == 255);
            // Filling an empty image, or filling with an empty mask, must neither throw nor change
            // any pixel.
            new VisionImage().FillImage(new PixelValue(1));
            image.FillImage(new PixelValue(1), new VisionImage());
            Assert.Equal(9, Grey(image, 1, 0));
        }

        [Fact]
        public void SetSizeCloneUpdateAndChangeEvents()
        {
            VisionImage image = Blank(4, 2);
            image.FillImage(new PixelValue(100));
            // A mask offset and an overlay are set so that the clone below can be checked for its
            // own copies.
            image.MaskOffset = new PointContour(1, 2);
            image.Overlays.Default.AddPoint(new PointContour(1, 1));
            int events = 0;
            // The sender passed to ImageChanged must be the image itself.
            image.ImageChanged += s => { Assert.Same(image, s); events++; };

            image.SetSize(8, 6);
            Assert.Equal(new Size(8, 6), new Size(image.Width, image.Height));
            // After SetSize, the new corner (7, 5) still reads the fill value of 100.
            Assert.Equal(100, Grey(image, 7, 5));

            VisionImage clone = image.Clone();
            clone.SetPixel(new PointContour(0, 0), new PixelValue(1));
            clone.MaskOffset.X = 5;
            Assert.Equal(100, Grey(image, 0, 0));
            Assert.Equal(1, image.MaskOffset.X);
            // The clone has its own pixels and MaskOffset but carries the same single overlay
            // point.
            Assert.Single(clone.Overlays.Default.Items);

            using (Bitmap bitmap = new Bitmap(2, 3))
            {
                bitmap.SetPixel(1, 2, Color.FromArgb(10, 20, 30));
                image.UpdateImage(bitmap);
            }
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { image.GetPixel(1, 2).Color.Red, image.GetPixel(1, 2).Color.Green, image.GetPixel(1, 2).Color.Blue });
            Image<Gray, byte> grey = new Image<Gray, byte>(5, 5);
            // The Emgu indexer takes [row, column], so this is x 3, y 4.
            grey[4, 3] = new Gray(77);
            image.UpdateImage(grey);
            Assert.Equal(77, Grey(image, 3, 4));
            // SetSize and the two UpdateImage calls make three events; changes made to the clone
            // raise none on this image.
            Assert.Equal(3, events);

            // ChageImage replaces the pixels with the clone's (1 at (0, 0)) without raising
            // ImageChanged.
            image.ChageImage(clone.Image.GetInputArray().GetMat());
            Assert.Equal(3, events);
            Assert.Equal(1, Grey(image, 0, 0));
            Assert.Equal(0, new VisionImage().Width + new VisionImage().Height);
            Assert.False(new VisionImage().IsImageColor);
        }
    }
}
