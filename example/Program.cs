using System;
using System.Windows.Forms;
using Emgu.CV.UI;

namespace Example
{
    /// <summary>
    /// Shows the image file named on the command line in an ImageBox docked to fill a form.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe IMAGE_FILE");
                return;
            }
            Application.EnableVisualStyles();
            Form form = new Form { Text = args[0], Width = 800, Height = 600 };
            ImageBox box = new ImageBox { Dock = DockStyle.Fill };
            form.Controls.Add(box);
            // ImageBox stops at the same licence check: without a dongle it has no menus, image or
            // ROI list, and the empty box is shown.
            if (Dog.DogCheck.Init())
            {
                VisionImage image = new VisionImage();
                image.ReadFile(args[0]);
                box.Attach(image);
            }
            else
            {
                Console.WriteLine("No licence dongle found: the image box is left empty.");
            }
            Application.Run(form);
        }
    }
}
