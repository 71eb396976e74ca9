using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ImageBoxTests
    {
        /// <summary>An ImageBox as the constructor leaves it once past the licence check.</summary>
        internal static ImageBox NewBox()
        {
            ImageBox box = new ImageBox();
            box.Initialize();
            return box;
        }

        /// <summary>The context menu item of that name, at the top or one level down.</summary>
        internal static ToolStripMenuItem Item(ImageBox box, string name)
        {
            return box.ContextMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>().Prepend(i)).First(i => i.Name == name);
        }

        /// <summary>Writes a PNG of the given size, grey 50, with one grey 200 pixel at (2, 1).</summary>
        internal static string WritePng(int width, int height)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, Color.FromArgb(50, 50, 50));
                bitmap.SetPixel(2, 1, Color.FromArgb(200, 200, 200));
                bitmap.Save(path);
            }
            return path;
        }

        [Fact]
        public void AttachedImageReadFromFileIsShown()
        {
            ImageBox box = NewBox();
            VisionImage image = new VisionImage();
            image.ReadFile(WritePng(6, 4));
            box.Attach(image);

            Assert.Same(image.Image, box.Image);
            Assert.NotNull(box.DisplayedImage);
            Assert.Equal(new Size(6, 4), ((PictureBox)box).Image.Size);
            Assert.Equal(200, box.VisionImage.GetPixel(2, 1).Grayscale);
            Assert.Equal(50, box.VisionImage.GetPixel(0, 0).Grayscale);
        }
    }
}
