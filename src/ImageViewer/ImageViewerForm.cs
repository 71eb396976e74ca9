/*
 * Form that holds an ImageCanvas laid out from the form's resources. The constructor runs
 * InitializeComponent first, which creates the canvas with no image box, and only then passes the
 * caller's Emgu ImageBox to it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
namespace ImageViewer
{
	internal class ImageViewerForm : Form
	{
		private IContainer components;

		private ViewerControls.ImageCanvas canvas;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImageViewerForm(Emgu.CV.UI.ImageBox imageBox)
		{
			InitializeComponent();
			canvas.SetImageBox(imageBox);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ViewerControls.ImageCanvas Canvas()
		{
			return canvas;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(ImageViewerForm));
			canvas = new ViewerControls.ImageCanvas();
			SuspendLayout();
			resources.ApplyResources(canvas, ResourceText.StringTable.Get(4670));
			canvas.SetImageBox(null);
			canvas.Name = ResourceText.StringTable.Get(4670);
			resources.ApplyResources(this, ResourceText.StringTable.Get(2342));
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(canvas);
			Name = ResourceText.StringTable.Get(4702);
			ResumeLayout(false);
		}
	}
}
