/*
 * Exercises how ImageBox shows, zooms, pans, saves and paints images, driving it the way a window
 * would and checking zoom, scroll values, menu items or rendered pixels. The tests build a box
 * with Box or NewBox, then work it through a few private helpers: Mouse raises the control's own
 * mouse handlers, OpenFile answers the open dialog with a timer, and Draw renders the box to a
 * bitmap. Count and the colour predicates measure that bitmap, and Scroll reads both scroll
 * positions as one tuple. Box gives every zooming test the same client size, so the fit zooms and
 * scroll ranges in the assertions are worked from 417x317.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.UI;
using Xunit;
using static Tests.ImageBoxTests;

namespace Tests
{
    public class PanZoomTests
    {
        /// <summary>A box of 417x317 (a 400x300 view beside the bars) showing a width x height image.</summary>
        static ImageBox Box(int width, int height)
        {
            ImageBox box = NewBox();
            box.Size = new Size(417, 317);
            VisionImage image = new VisionImage();
            image.ReadFile(WritePng(width, height));
            box.Attach(image);
            return box;
        }

        /// <summary>Raises a mouse event on the box as the window would (OnMouseDown, OnMouseMove...).</summary>
        static void Mouse(ImageBox box, string name, MouseButtons button, int x, int y, int clicks = 1, int delta = 0)
        {
            // The handler is looked up on Control because OnMouseDown, OnMouseMove, OnMouseUp and
            // OnMouseWheel are declared there as protected virtual methods. Invoking it still runs
            // ImageBox's overrides through virtual dispatch. A name with no matching On method
            // makes GetMethod return null, and the Invoke call then throws.
            typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { new MouseEventArgs(button, clicks, x, y, delta) });
        }

        /// <summary>
        /// Renders the control through its paint path into a new bitmap of the control's own size;
        /// the caller owns the bitmap and disposes it.
        /// </summary>
        static Bitmap Draw(ImageBox box)
        {
            Bitmap bitmap = new Bitmap(box.Width, box.Height);
            box.DrawToBitmap(bitmap, new Rectangle(0, 0, box.Width, box.Height));
            return bitmap;
        }

        /// <summary>
        /// Calls GetPixel once per pixel of area; area must lie inside the bitmap or GetPixel
        /// throws, and an empty area counts 0.
        /// </summary>
        static int Count(Bitmap bitmap, Rectangle area, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(bitmap.GetPixel(x, y))) n++;
            return n;
        }

        /// <summary>
        /// Pairs both scroll bar values so a test can compare the view position with a tuple
        /// literal; with a centred small image both values are negative.
        /// </summary>
        static (int, int) Scroll(ImageBox box) => (box.HorizontalScrollBar.Value, box.VerticalScrollBar.Value);

        [Fact]
        public void ImageShownByAttachVisionImageChangeAndImageAndClearedByNull()
        {
            ImageBox box = NewBox();
            VisionImage image = new VisionImage();
            image.ReadFile(WritePng(6, 4));
            box.Attach(image);
            // Once an image is shown, the save item is enabled.
            Assert.Equal(new Size(6, 4), ((PictureBox)box).Image.Size);
            Assert.True(Item(box, "saveImageToolStripMenuItem").Enabled);

            // A new picture assigned to the attached VisionImage reaches the box without calling
            // Attach again.
            image.Image = new Image<Bgr, byte>(WritePng(8, 5));
            Assert.Same(image.Image, box.Image);
            Assert.Equal(new Size(8, 5), ((PictureBox)box).Image.Size);

            // Null clears both the shown picture and DisplayedImage, and disables the save and ROI
            // menu items.
            box.Image = null;
            Assert.Null(((PictureBox)box).Image);
            Assert.Null(box.DisplayedImage);
            Assert.False(Item(box, "saveImageToolStripMenuItem").Enabled);
            Assert.False(Item(box, "setRoiFunctionsToolStripMenuItem").Enabled);
        }

        /// <summary>Clicks File > open file, and accepts the file dialog with the given name.</summary>
        static void OpenFile(ImageBox box, string path)
        {
            // The dialog is a private field read by reflection; if no field has this name,
            // GetField returns null and GetValue throws.
            OpenFileDialog dialog = (OpenFileDialog)typeof(ImageBox).GetField("openFileDialog2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Alone in its folder, and accepted a second after the dialog opens: Mono's dialog
            // deadlocks when closed while it is still making the folder's thumbnails.
            dialog.FileName = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, Path.GetFileName(path));
            // Moving the file rather than copying it leaves the written PNG only in the new
            // folder.
            File.Move(path, dialog.FileName);
            // A Windows Forms timer ticks on the UI thread, and the modal dialog's message loop
            // keeps pumping while the PerformClick below waits, so the tick can reach the open
            // dialog.
            Timer timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) =>
            {
                // Until a modal form exists, the tick returns and tries again a second later; the
                // most recently opened modal form is taken to be the dialog.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Stop();
                // Pressing the accept button closes the dialog as if the preset FileName had been
                // confirmed.
                form.AcceptButton.PerformClick();
            };
            timer.Start();
            // The click runs the open command and blocks while the dialog is up, so the timer is
            // disposed only after the dialog has closed.
            Item(box, "setupImageOperationsTSMItem").PerformClick();
            timer.Dispose();
        }

        [Fact]
        public void OpenFileShowsTheFileThroughTheVisionImage()
        {
            ImageBox box = NewBox();
            box.Size = new Size(417, 317);
            // The instance is taken before opening to show that the file is loaded into the same
            // VisionImage rather than into a new one.
            VisionImage image = box.VisionImage;
            OpenFile(box, WritePng(10, 7));
            Assert.Same(image, box.VisionImage);
            Assert.Equal(new Size(10, 7), ((PictureBox)box).Image.Size);
            Assert.Same(image.Image, box.Image);
            // The written PNG has its bright pixel at (2, 1), so this checks the pixel data and
            // not only the size.
            Assert.Equal(200, image.GetPixel(2, 1).Grayscale);
        }

        [Fact]
        public void VisionImageChangeRefitsAndRaisesImageChangeOnce()
        {
            ImageBox box = Box(800, 600);
            box.ZoomToFit = true;
            int changes = 0;
            box.ImageChange += (s, e) => changes++;
            // The new image has a new size, so the fit zoom is worked out again: 417 / 100 = 4.17
            // is less than 317 / 50 = 6.34, so the width decides.
            box.VisionImage.Image = new Image<Bgr, byte>(WritePng(100, 50));
            // Even though the picture, its size and the zoom all change, one assignment raises
            // ImageChange only once.
            Assert.Equal(1, changes);
            Assert.Equal(new Size(100, 50), ((PictureBox)box).Image.Size);
            Assert.Equal(Math.Min(417 / 100.0, 317 / 50.0), box.ZoomScale, 6);
            Assert.True(box.ZoomToFit);
        }

        [Fact]
        public void NewImageIsCentredOrScrolledFromItsOwnSize()
        {
            ImageBox box = Box(800, 600);
            Assert.Equal((0, 0), Scroll(box));
            // A left drag moves the view against the pointer: moving from (300, 200) to (100, 100)
            // scrolls by (200, 100).
            Mouse(box, "MouseDown", MouseButtons.Left, 300, 200);
            Mouse(box, "MouseMove", MouseButtons.Left, 100, 100);
            Assert.Equal((200, 100), Scroll(box));

            // A small image sits in the middle: the bars hold half the (negative) slack.
            box.Image = new Image<Bgr, byte>(WritePng(40, 30));
            // C# division truncates toward zero: (40 - 417) / 2 = -377 / 2 = -188 and (30 - 317) /
            // 2 = -143. The earlier pan is not carried over to the new image.
            Assert.Equal(((40 - 417) / 2, (30 - 317) / 2), Scroll(box));
        }

        [Fact]
        public void WheelZoomsAboutTheCursorAndNotBelowFitWhileLimitMinZoom()
        {
            ImageBox box = Box(800, 600);
            box.LimitMinZoom = true;
            List<double> zooms = new List<double>();
            box.ImageZoomed += (s, z) => zooms.Add(z);

            // A wheel delta of +120 is one notch and multiplies the zoom by 1.2; clicks is 0, as
            // in a real wheel event.
            Mouse(box, "MouseWheel", MouseButtons.None, 130, 70, 0, 120);
            Assert.Equal(1.2, box.ZoomScale, 6);
            // The pixel under the cursor stays: 130 / 1.2 + 21 = 129.3 and 70 / 1.2 + 11 = 69.3.
            Assert.Equal((21, 11), Scroll(box));

            // Fit here is min(417 / 800 = 0.52125, 317 / 600 ≈ 0.5283) = 0.52125. Stepping out
            // from 1.2 by 1 / 1.2 gives 1.0, 0.8333, 0.6944, 0.5787 and then 0.4823, which is
            // below fit. So the fifth notch stops at fit and the sixth changes nothing.
            for (int i = 0; i < 6; i++)
                Mouse(box, "MouseWheel", MouseButtons.None, 130, 70, 0, -120);
            Assert.Equal(box.ZoomToFitZoom, box.ZoomScale, 6);
            Assert.Equal(Math.Min(417 / 800.0, 317 / 600.0), box.ZoomToFitZoom, 6);
            // Seven wheel events give six entries: the last notch out leaves the zoom at fit and
            // raises no ImageZoomed.
            Assert.Equal(new[] { 1.2, 1.0, 0.8333, 0.6944, 0.5787, Math.Round(box.ZoomToFitZoom, 4) }, zooms.Select(z => Math.Round(z, 4)));

            box.LimitMinZoom = false;
            // With the limit off, one more notch goes below fit by the usual 1 / 1.2 step.
            Mouse(box, "MouseWheel", MouseButtons.None, 130, 70, 0, -120);
            Assert.Equal(box.ZoomToFitZoom * 0.83333, box.ZoomScale, 6);
        }

        [Fact]
        public void RightBoxWithPanToolZoomsToTheBox()
        {
            ImageBox box = Box(800, 600);
            // A right drag marks the box to zoom into, from the press point to the release point.
            Mouse(box, "MouseDown", MouseButtons.Right, 100, 50);
            Mouse(box, "MouseMove", MouseButtons.Right, 150, 80);
            Mouse(box, "MouseUp", MouseButtons.Right, 200, 125);
            // A 100x75 box fills the 400-pixel view: zoom 4, its corner at the top left.
            Assert.Equal(4, box.ZoomScale, 6);
            Assert.Equal((100, 50), Scroll(box));

            // A box reaching past a small centred image scrolls no further than the new ranges.
            box = Box(40, 30);
            Mouse(box, "MouseDown", MouseButtons.Right, 190, 150);
            Mouse(box, "MouseMove", MouseButtons.Right, 200, 160);
            Mouse(box, "MouseUp", MouseButtons.Right, 225, 170);
            // The 35x20 box takes the image's 4:3 shape, 26 wide, and fills the 40-pixel image.
            Assert.Equal(40 / 26.0, box.ZoomScale, 6);
            Assert.Equal((box.HorizontalScrollBar.Maximum, box.VerticalScrollBar.Maximum), Scroll(box));
        }

        [Fact]
        public void MiddleDoubleClickReturnsToFit()
        {
            ImageBox box = Box(800, 600);
            box.ZoomScale = 2;
            Assert.False(box.ZoomToFit);
            int changes = 0;
            box.ZoomToFitChange += (s, z) => changes++;
            // A single middle click does nothing; only a press that reports two clicks returns to
            // fit, and it raises ZoomToFitChange once.
            Mouse(box, "MouseDown", MouseButtons.Middle, 10, 10, 1);
            Assert.False(box.ZoomToFit);
            Mouse(box, "MouseDown", MouseButtons.Middle, 10, 10, 2);
            Assert.True(box.ZoomToFit);
            Assert.Equal(1, changes);
            // The zoom is compared only after the box has been rendered once.
            Draw(box).Dispose();
            Assert.Equal(box.ZoomToFitZoom, box.ZoomScale, 6);

            // With the scroll bars shown, the image fits in the 400x300 view beside them.
            box.ScrollBar = true;
            Assert.Equal(0.5, box.ZoomToFitZoom, 6);
        }

        [Theory]
        [InlineData(PanAndZoomPictureBox.ViewerTools.ZoomIn, 1.2)]
        [InlineData(PanAndZoomPictureBox.ViewerTools.ZoomOut, 0.83333)]
        public void ZoomToolsZoomOnAClick(PanAndZoomPictureBox.ViewerTools tool, double zoom)
        {
            ImageBox box = Box(800, 600);
            box.ZoomToFit = true;
            int zoomed = 0;
            box.ImageZoomed += (s, z) => zoomed++;
            // With a zoom tool active, a single left press sets the zoom to 1.2 or 0.83333, raises
            // one ImageZoomed and turns fit mode off.
            box.ActiveTool = tool;
            Mouse(box, "MouseDown", MouseButtons.Left, 30, 30);
            Assert.Equal(zoom, box.ZoomScale, 6);
            Assert.Equal(1, zoomed);
            Assert.False(box.ZoomToFit);
            // The horizontal range is the image width less the visible image width, truncated. At
            // 1.2, 417 / 1.2 = 347.5 gives 800 - 347 = 453; at 0.83333, 417 / 0.83333 ≈ 500.4
            // gives 300.
            Assert.Equal(800 - (int)(417 / zoom), box.HorizontalScrollBar.Maximum);
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(0.004, true)]   // 600 x 0.004 = 2.4 screen pixels
        [InlineData(0.0033, false)] // 600 x 0.0033 < 2
        [InlineData(150, true)]     // the 300-pixel view still shows 2 image pixels
        [InlineData(151, false)]
        public void SetZoomScaleKeepsTheAnchorAndRefusesPastItsLimits(double zoom, bool applied)
        {
            ImageBox box = Box(800, 600);
            box.SetZoomScale(zoom, new Point(200, 150));
            Assert.Equal(applied ? zoom : 1, box.ZoomScale, 6);
            // At zoom 2, the image pixel under (200, 150) must stay put on both axes; vertically,
            // 150 / 2 + 75 = 150. A refused zoom in the other rows leaves the starting zoom of 1.
            if (zoom == 2)
                Assert.Equal((100, 75), Scroll(box)); // 200 / 2 + 100 = 200
        }

        [Theory]
        [InlineData(".bmp", "Bmp")]
        [InlineData(".png", "Png")]
        [InlineData(".jpg", "Jpeg")]
        [InlineData(".tif", "Tiff")]
        public void SaveImageWritesTheFormatOfItsExtension(string extension, string format)
        {
            ImageBox box = Box(6, 4);
            // Only the extension differs from row to row, and it alone selects the encoder that
            // Mat.Save uses.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            // What File > save image does with the chosen name.
            using (InputArray ia = box.DisplayedImage.GetInputArray())
            using (Mat mat = ia.GetMat())
                mat.Save(path);
            using (System.Drawing.Image saved = System.Drawing.Image.FromFile(path))
            {
                // The row's format name is read as a static ImageFormat property by reflection,
                // and the two formats are compared through their Guid.
                Assert.Equal(((System.Drawing.Imaging.ImageFormat)typeof(System.Drawing.Imaging.ImageFormat).GetProperty(format).GetValue(null)).Guid, saved.RawFormat.Guid);
                Assert.Equal(new Size(6, 4), saved.Size);
                // A range rather than an exact value lets lossy JPEG pass, while still requiring
                // the bright pixel at (2, 1) to stay bright.
                Assert.InRange(((Bitmap)saved).GetPixel(2, 1).R, 150, 255);
            }
        }

        [Fact]
        public void ZoomMenuItemsZoom()
        {
            ImageBox box = Box(800, 600);
            Item(box, "zoomInToolStripMenuItem").PerformClick();
            Assert.Equal(1.2, box.ZoomScale, 6);
            // Two presses step out twice from 1.2: 1.2 / 1.2 / 1.2 = 1 / 1.2.
            Item(box, "delToolStripMenuItem").PerformClick();
            Item(box, "delToolStripMenuItem").PerformClick();
            Assert.Equal(1 / 1.2, box.ZoomScale, 6);
            Item(box, "zoom100ToolStripMenuItem").PerformClick();
            Assert.Equal(1, box.ZoomScale, 6);
        }

        [Theory]
        [InlineData(ImageBox.FunctionalModeOption.Minimum, false, false, false)]
        [InlineData(ImageBox.FunctionalModeOption.RightClickMenu, true, false, false)]
        [InlineData(ImageBox.FunctionalModeOption.PanAndZoom, false, false, true)]
        [InlineData(ImageBox.FunctionalModeOption.Everything, true, true, true)]
        public void FunctionalModeShowsMenuItemsAndSwitchesPanAndZoom(ImageBox.FunctionalModeOption mode, bool menu, bool roiMenu, bool zooms)
        {
            ImageBox box = Box(800, 600);
            // Passing through Minimum first gives every row the same starting mode before the mode
            // under test is set.
            box.FunctionalMode = ImageBox.FunctionalModeOption.Minimum;
            box.FunctionalMode = mode;
            Assert.Equal(menu, Item(box, "fileToolStripMenuItem").Available);
            Assert.Equal(roiMenu, Item(box, "setRoiFunctionsToolStripMenuItem").Available);
            // First a wheel notch at (0, 0), then a left drag of (-50, -50). With pan and zoom on,
            // the zoom becomes 1.2 and the view scrolls; with it off, both stay where they were.
            Mouse(box, "MouseWheel", MouseButtons.None, 0, 0, 0, 120);
            Mouse(box, "MouseDown", MouseButtons.Left, 100, 100);
            Mouse(box, "MouseMove", MouseButtons.Left, 50, 50);
            Assert.Equal(zooms ? 1.2 : 1, box.ZoomScale, 6);
            Assert.Equal(zooms, Scroll(box) != (0, 0));
        }

        /// <summary>
        /// These are loose channel ranges rather than exact colours, so any shade near each colour
        /// counts.
        /// </summary>
        static bool Red(Color c) => c.R > 180 && c.G < 90 && c.B < 90;
        static bool Blue(Color c) => c.R < 60 && c.G > 150 && c.B > 200;

        [Fact]
        public void InfoPanelsAndCrossLineAreDrawnAtPaint()
        {
            ImageBox box = Box(40, 30);
            box.CrossLinePos = new PointF(10, 5);
            box.CrossLineColor = Color.FromArgb(0, 255, 0);
            box.myCamera = new Branovex.CVWrap.CameraBaseInfo { Name = "Cam", ModelName = "M", SerialNumber = "S", FrameRate = 25, nFrameNum = 7 };
            // Blue is sought in a 200x40 band at the top, and red in the bottom 30 rows of the
            // 317-high box.
            Rectangle top = new Rectangle(0, 0, 200, 40), bottom = new Rectangle(0, 317 - 30, 300, 30);
            using (Bitmap before = Draw(box))
            {
                Assert.Equal(0, Count(before, top, Blue));
                Assert.Equal(0, Count(before, bottom, Red));
                // Before the flags are set, none of the three overlays appears anywhere; the cross
                // line colour is matched exactly.
                Assert.Equal(0, Count(before, new Rectangle(0, 0, 417, 317), c => c == box.CrossLineColor));
            }
            box.ShowImageInfo = box.ShowCameraInfo = box.ShowCrossLine = true;
            using (Bitmap after = Draw(box))
            {
                Assert.True(Count(after, top, Blue) > 20);
                Assert.True(Count(after, bottom, Red) > 20);
                // The image starts at (417 - 40) / 2 = 188, (317 - 30) / 2 = 143 on screen; lines end to end.
                Assert.Equal(31, Count(after, new Rectangle(188 + 10, 0, 1, 317), c => c == box.CrossLineColor));
                Assert.Equal(41, Count(after, new Rectangle(0, 143 + 5, 417, 1), c => c == box.CrossLineColor));
            }
        }
    }
}
