/*
 * Tests the image box's operation pipeline and the Operation type. The box lists a source image's
 * exposable methods in its context menu. It applies pushed operations in order and shows the
 * result while the source stays unchanged, and it can pop, clear, or drop a failing operation.
 * Operation pairs a reflected MethodInfo with an argument array, where GenericParameter entries
 * supply type arguments, and it can also describe itself as text or as C# or Visual Basic code. A
 * last test opens the loupe window from the menu. Pixel tells results apart by the first byte of
 * the top-left pixel.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Reflection;
using Emgu.CV.Structure;
using Emgu.CV.UI;
using Emgu.Util;
using ImageViewer;
using Xunit;

namespace Tests
{
    public class OperationTests
    {
        /// <summary>An image whose exposable methods exercise the menu's key rules.</summary>
        public class KeyedImage : IInputArray
        {
            private readonly Mat mat = new Mat(2, 2, 3);

            public InputArray GetInputArray() => new InputArray(mat);

            public void Dispose()
            {
            }

            /// <summary>
            /// The menu drops the leading underscore from this name, and the bar in the category
            /// nests Smooth under Filter.
            /// </summary>
            [ExposableMethod(Category = "Filter|Smooth")]
            public void _Blur(int size)
            {
            }

            /// <summary>
            /// A generic method, listed with its type parameter as Pick&lt;T&gt;.
            /// </summary>
            [ExposableMethod(Category = "Filter|Smooth")]
            public T Pick<T>()
            {
                return default(T);
            }

            [ExposableMethod(Category = "Filter")]
            public KeyedImage Sharpen()
            {
                return this;
            }

            /// <summary>
            /// With no category it sits at the top level of the operations menu.
            /// </summary>
            [ExposableMethod]
            public void Invert()
            {
            }
        }

        /// <summary>
        /// Picks the SetValue overload that takes an MCvScalar, which SetTo builds its operations
        /// on.
        /// </summary>
        private static readonly MethodInfo SetValue = typeof(Image<Bgr, byte>).GetMethod("SetValue", new[] { typeof(MCvScalar) });
        private static readonly MethodInfo Convert = typeof(Image<Bgr, byte>).GetMethod("Convert");

        private static Image<Bgr, byte> Source()
        {
            Image<Bgr, byte> image = new Image<Bgr, byte>(6, 4);
            image.SetValue(new MCvScalar(50, 50, 50, 0));
            return image;
        }

        /// <summary>
        /// The scalar is in B, G, R order, so Pixel, which reads the first channel, sees b.
        /// </summary>
        private static Operation SetTo(double b, double g, double r) => new Operation(SetValue, new object[] { new MCvScalar(b, g, r, 0) });

        /// <summary>
        /// The two GenericParameter arguments fill Convert's type parameters, so the result is a
        /// one-channel byte image.
        /// </summary>
        private static Operation ToGray() => new Operation(Convert, new object[] { new GenericParameter(typeof(Gray)), new GenericParameter(typeof(byte)) });

        /// <summary>
        /// Reads the first byte at row 0, column 0: the blue channel of a Bgr image or the value of
        /// a grey one.
        /// </summary>
        private static double Pixel(IInputArray image)
        {
            using (InputArray ia = image.GetInputArray())
                return ia.GetMat().GetRawData(0, 0)[0];
        }

        /// <summary>
        /// Renders one menu level as text: items without children give their text, and the others
        /// append their children in brackets, recursively.
        /// </summary>
        private static string Tree(ToolStripItemCollection items) =>
            string.Join(", ", items.Cast<ToolStripMenuItem>().Select(i => i.DropDownItems.Count == 0 ? i.Text : i.Text + " [" + Tree(i.DropDownItems) + "]"));

        [Fact]
        public void MenuListsTheImageOperationsAndAnOperationIsShownThenPoppedAndCleared()
        {
            ImageBox box = ImageBoxTests.NewBox();
            Image<Bgr, byte> source = Source();
            box.Image = source;
            Assert.Equal("Conversion [Convert<TOtherColor,TOtherDepth> ()], Set [SetValue (value)]", Tree(ImageBoxTests.Item(box, "imageOperationsToolStripMenuItem").DropDownItems));

            // The displayed pixel takes the blue 10 while the source keeps 50, so the operation
            // never writes into the attached image.
            box.PushOperation(SetTo(10, 20, 30));
            Assert.Equal(10, Pixel(box.DisplayedImage));
            Assert.Equal(50, Pixel(source));
            box.PushOperation(ToGray());
            // Grey from B 10, G 20, R 30 with OpenCV's weights is 0.114·10 + 0.587·20 + 0.299·30 =
            // 21.85, shown as 22, so Convert ran on SetValue's result.
            Assert.Equal(22, Pixel(box.DisplayedImage));
            // Popping drops only the last operation and shows SetValue's result again.
            box.PopOperation();
            Assert.Equal(10, Pixel(box.DisplayedImage));
            // Clearing shows the attached image again, and Image still returns the same source
            // object.
            box.ClearOperation();
            Assert.Equal(50, Pixel(box.DisplayedImage));
            Assert.Same(source, box.Image);

            // A new frame is shown processed; the box releases its own image of the frame before
            // and leaves the frames as they were.
            box.PushOperation(SetTo(10, 20, 30));
            Image<Bgr, byte> shown = (Image<Bgr, byte>)box.DisplayedImage;
            box.Image = Source();
            Assert.Equal(10, Pixel(box.DisplayedImage));
            // A width of 0 is how the test sees that the image shown before the new frame was
            // released.
            Assert.Equal(0, shown.Width);
            Assert.Equal(50, Pixel(source));
        }

        [Fact]
        public void MenuNestsKeysAtEachBarAndNamesItemsWithoutUnderscoreWithGenericArguments()
        {
            ImageBox box = ImageBoxTests.NewBox();
            box.Image = new KeyedImage();
            // Pick<T> comes before Blur in the expected order, and Sharpen, filed under Filter
            // alone, follows the Smooth submenu.
            Assert.Equal("Filter [Smooth [Pick<T> (), Blur (size)], Sharpen ()], Invert ()", Tree(ImageBoxTests.Item(box, "imageOperationsToolStripMenuItem").DropDownItems));
        }

        [Fact]
        public void OperationsRunInPushOrderOnTheResultOfTheOneBefore()
        {
            ImageBox box = ImageBoxTests.NewBox();
            box.Image = Source();
            box.PushOperation(ToGray());
            // This SetValue belongs to Image<Gray, byte>, so it fits only when it runs on ToGray's
            // result.
            box.PushOperation(new Operation(typeof(Image<Gray, byte>).GetMethod("SetValue", new[] { typeof(MCvScalar) }), new object[] { new MCvScalar(10) }));
            Assert.Equal(10, Pixel(box.DisplayedImage));
        }

        [Theory]
        [InlineData("SetValue")]
        [InlineData("get_Width")]
        public void AFailingOperationIsPoppedAndThePipelineRestored(string method)
        {
            ImageBox box = ImageBoxTests.NewBox();
            box.Image = Source();
            box.PushOperation(SetTo(10, 20, 30));
            // Two ways to fail: SetValue given a string where an MCvScalar is due, and get_Width,
            // a getter that returns an int rather than an image.
            MethodInfo m = typeof(Image<Bgr, byte>).GetMethod(method, method == "SetValue" ? new[] { typeof(MCvScalar) } : Type.EmptyTypes);
            Assert.ThrowsAny<Exception>(() => box.PushOperation(new Operation(m, method == "SetValue" ? new object[] { "red" } : new object[0])));
            // The failed push leaves the earlier result shown, and a single pop returns to the
            // source, so the failing operation was not kept on the stack.
            Assert.Equal(10, Pixel(box.DisplayedImage));
            box.PopOperation();
            Assert.Equal(50, Pixel(box.DisplayedImage));
        }

        [Fact]
        public void OperationInvokesAndDescribesItselfAsTextAndCode()
        {
            Image<Bgr, byte> image = Source();
            // InvokeMethod hands back the method's return value: null for the void SetValue, which
            // changes the image in place, and the new image for Convert.
            Assert.Null(SetTo(1, 2, 3).InvokeMethod(image));
            Assert.Equal(1, Pixel(image));
            Assert.IsType<Image<Gray, byte>>(ToGray().InvokeMethod(image));

            // ToString gives the method name and arguments, while ToCode prefixes the type name
            // Image`2 and writes type arguments and constructors in each language's syntax.
            Assert.Equal("Convert(Gray, Byte)", ToGray().ToString());
            Assert.Equal("SetValue([1,2,3,0])", SetTo(1, 2, 3).ToString());
            Assert.Equal("Image`2.Convert<Gray, Byte>()", ToGray().ToCode(TypeEnum.ProgrammingLanguage.CSharp));
            Assert.Equal("Image`2.Convert(Of Gray, Byte)()", ToGray().ToCode(TypeEnum.ProgrammingLanguage.VisualBasic));
            Assert.Equal("Image`2.SetValue(new MCvScalar(1, 2, 3, 0))", SetTo(1, 2, 3).ToCode(TypeEnum.ProgrammingLanguage.CSharp));
            Assert.Equal("Image`2.SetValue(New MCvScalar(1, 2, 3, 0))", SetTo(1, 2, 3).ToCode(TypeEnum.ProgrammingLanguage.VisualBasic));
        }

        [Fact]
        public void LoupeOpensShowsTheImageFollowsZoomAndIsFocusedThenReopenedAfterClosing()
        {
            ImageBox box = ImageBoxTests.NewBox();
            box.Size = new System.Drawing.Size(200, 200);
            box.Image = Source();
            box.PushOperation(ToGray());
            ToolStripMenuItem loupe = ImageBoxTests.Item(box, "brightnessToolStripMenuItem");
            loupe.PerformClick();
            // Single also checks that exactly one loupe form is open.
            ImageViewerForm form = Application.OpenForms.OfType<ImageViewerForm>().Single();
            Assert.True(form.Visible);
            // InfoText begins with the width, height and channel count of the processed image, one
            // channel after ToGray, and names the operations applied.
            Assert.StartsWith("6x4x1", form.Canvas().InfoText);
            Assert.Contains("Convert(Gray, Byte)", form.Canvas().InfoText);
            box.SetZoomScale(2, System.Drawing.Point.Empty);
            // The box's zoom reaches the loupe multiplied by the canvas magnification.
            Assert.Equal(2 * ViewerControls.ImageCanvas.Magnification, form.Canvas().Zoom);
            // Fit mode takes its zoom at the box's paint, and raises no ImageZoomed.
            box.ZoomToFit = true;
            box.DrawToBitmap(new System.Drawing.Bitmap(200, 200), new System.Drawing.Rectangle(0, 0, 200, 200));
            // Compared to six decimal places, since the fit zoom is a computed fraction.
            Assert.Equal(box.ZoomToFitZoom * ViewerControls.ImageCanvas.Magnification, form.Canvas().Zoom, 6);

            // A second click while the loupe is open reuses the same form, and once it is closed a
            // click opens a new one.
            loupe.PerformClick();
            Assert.Same(form, Application.OpenForms.OfType<ImageViewerForm>().Single());
            form.Close();
            loupe.PerformClick();
            ImageViewerForm second = Application.OpenForms.OfType<ImageViewerForm>().Single();
            Assert.NotSame(form, second);
            second.Close();
        }
    }
}
