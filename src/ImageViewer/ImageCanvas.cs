using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.UI;

namespace ViewerControls
{
	/// <summary>
	/// The loupe window's canvas: the image of an ImageBox magnified around a point, with the
	/// image's size and channels, the operations applied and the frame rate below it.
	/// </summary>
	public class ImageCanvas : Control
	{
		/// <summary>
		/// The loupe magnifies this many times more than the box's own zoom.
		/// </summary>
		public const int Magnification = 4;

		private ImageBox imageBox;
		private Point center;
		private string imageInfo = string.Empty;
		private string operationInfo = string.Empty;
		private int frameRate;

		public ImageCanvas()
		{
			Dock = DockStyle.Fill;
			DoubleBuffered = true;
			BackColor = Color.Black;
		}

		/// <summary>
		/// Taken from the box's zoom when read, so the loupe stays Magnification times the box
		/// whatever changed the box's zoom.
		/// </summary>
		public double Zoom => (imageBox == null ? 1 : imageBox.ZoomScale) * Magnification;

		public void SetImageBox(ImageBox box)
		{
			imageBox = box;
			OnBoxImageZoom();
		}

		/// <summary>
		/// Repaints the loupe at the box's new zoom.
		/// </summary>
		public void OnBoxImageZoom()
		{
			Invalidate();
		}

		/// <summary>
		/// Centres the magnified view on a point of the image.
		/// </summary>
		public void Loupe(Point imagePoint)
		{
			center = imagePoint;
			Invalidate();
		}

		public void UpdateImageInfo(List<Operation> operations)
		{
			operationInfo = string.Join(Environment.NewLine, operations.ConvertAll(o => o.ToString()));
			Invalidate();
		}

		public void UpdateImageInfo(IInputArray image)
		{
			using (InputArray ia = image.GetInputArray())
			using (Mat mat = ia.GetMat())
				imageInfo = string.Format("{0}x{1}x{2}", mat.Width, mat.Height, mat.NumberOfChannels);
			Invalidate();
		}

		public void UpdateFrameInfo(int frames)
		{
			frameRate = frames;
			Invalidate();
		}

		public string InfoText => string.Format("{0} ({1},{2}) {3} fps{4}{5}", imageInfo, center.X, center.Y, frameRate, Environment.NewLine, operationInfo);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Image bitmap = (imageBox as PictureBox)?.Image;
			if (bitmap != null)
			{
				// The source rectangle around the point fills the canvas at the loupe's zoom.
				float width = (float)(ClientSize.Width / Zoom), height = (float)(ClientSize.Height / Zoom);
				RectangleF source = new RectangleF(center.X - width / 2, center.Y - height / 2, width, height);
				e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
				e.Graphics.DrawImage(bitmap, ClientRectangle, source, GraphicsUnit.Pixel);
			}
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(160, Color.White)))
			{
				SizeF size = e.Graphics.MeasureString(InfoText, Font);
				e.Graphics.FillRectangle(brush, 0, ClientSize.Height - size.Height, size.Width, size.Height);
				e.Graphics.DrawString(InfoText, Font, Brushes.Black, 0, ClientSize.Height - size.Height);
			}
		}
	}
}
