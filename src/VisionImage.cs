/*
 * Holds one Bgr byte image from Emgu CV together with an Overlays collection, a mask offset and an
 * ImageChanged event, and reads or writes its pixels by point, line, rectangle or other ROI shape.
 * Writes go through CvInvoke.cvSet2D or SetValue and then raise ImageChanged. Replacing the image
 * through the Image setter, SetSize, ReadFile or UpdateImage raises the event before the previous
 * image is disposed. Shape reads walk each outline in steps of about one pixel or one degree and
 * call GetPixel, which returns black for points off the image. Line reads and writes share one
 * sampling rule, so an array read from a line can be written back to the same pixels.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Emgu.Util;
using System;
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Emgu.CV.UI
{
	/// <summary>
	/// Owns the image in pImage: it is disposed when replaced through the setter or UpdateImage,
	/// and by Dispose. Serializable marks the type for serialization; the Emgu image field must
	/// also support it for that to succeed.
	/// </summary>
	[Serializable]
	public class VisionImage : IDisposable
	{
		public delegate void ImageChangedEventHandler(VisionImage sender);

		/// <summary>
		/// Backing delegate for ImageChanged. It is null while nothing is subscribed, which
		/// OnImageChanged checks before invoking it.
		/// </summary>
		private ImageChangedEventHandler ImageChangedEvent;

		/// <summary>
		/// Read and written directly by ChageImage, UpdateImage(Bitmap), SetSize, StartPtr and
		/// Dispose. Other members go through the Image property.
		/// </summary>
		private Image<Bgr, byte> pImage;
		/// <summary>
		/// Stored as given, may be null, and deep-copied by Clone. Nothing else in this class reads
		/// it.
		/// </summary>
		private PointContour maskOffset;
		/// <summary>
		/// Reported by LineWidthInBytes and carried over by Clone.
		/// </summary>
		private ulong imgBytes;

		/// <summary>
		/// Created by each constructor with its Image pointing back at this instance. Being
		/// readonly, the same collection lasts for the life of the instance, and Clone copies it
		/// onto the new instance.
		/// </summary>
		private readonly Overlays overlays;

		/// <summary>
		/// Lock-free subscription: each accessor reads the delegate, builds the combined list, and
		/// swaps it in with Interlocked.CompareExchange only if the field still holds what was
		/// read. If another thread changed it in between, the loop retries with the newer value, so
		/// concurrent subscriptions are not lost.
		/// </summary>
		public event ImageChangedEventHandler ImageChanged
		{
			add
			{
				ImageChangedEventHandler imageChangedEventHandler = ImageChangedEvent;
				ImageChangedEventHandler imageChangedEventHandler2;
				do
				{
					imageChangedEventHandler2 = imageChangedEventHandler;
					ImageChangedEventHandler value2 = (ImageChangedEventHandler)Delegate.Combine(imageChangedEventHandler2, value);
					imageChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref ImageChangedEvent, value2, imageChangedEventHandler2);
				}
				while (imageChangedEventHandler != imageChangedEventHandler2);
			}
			// Same compare-and-swap loop as add, using Delegate.Remove. Removing a handler that
			// was never added leaves the list unchanged, and the loop exits after one pass.
			remove
			{
				ImageChangedEventHandler imageChangedEventHandler = ImageChangedEvent;
				ImageChangedEventHandler imageChangedEventHandler2;
				do
				{
					imageChangedEventHandler2 = imageChangedEventHandler;
					ImageChangedEventHandler value2 = (ImageChangedEventHandler)Delegate.Remove(imageChangedEventHandler2, value);
					imageChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref ImageChangedEvent, value2, imageChangedEventHandler2);
				}
				while (imageChangedEventHandler != imageChangedEventHandler2);
			}
		}

		/// <summary>
		/// Releases only the current image. The null-conditional call makes Dispose on an instance
		/// without an image do nothing. Overlays and event subscribers are left as they are.
		/// </summary>
		public void Dispose()
		{
			pImage?.Dispose();
		}

		public Image<Bgr, byte> Image
		{
			get
			{
				return pImage;
			}
			// The order matters: the new image is stored first, so handlers of ImageChanged
			// already see it. The previous image is disposed only after they return, so a handler
			// can still read the old one during the event.
			set
			{
				Image<Bgr, byte> previous = pImage;
				pImage = value;
				OnImageChanged();
				if (previous != null)
				{
					previous.Dispose();
				}
			}
		}

		/// <summary>
		/// Unlike the Image setter, this assigns pImage directly: it neither raises ImageChanged
		/// nor disposes the image it replaces.
		/// </summary>
		public void ChageImage(Mat Im)
		{
			pImage = Im.ToImage<Bgr, byte>();
		}

		/// <summary>
		/// The overlay collection is created and then pointed back at this instance through the
		/// Overlays property.
		/// </summary>
		public VisionImage()
		{
			overlays = new Overlays();
			Overlays.Image = this;
		}

		/// <summary>
		/// Also registers this instance with the given ImageBox by setting its VisionImage, so view
		/// must not be null.
		/// </summary>
		public VisionImage(ImageBox view)
		{
			overlays = new Overlays
			{
				Image = this
			};
			view.VisionImage = this;
		}

		public PointContour MaskOffset
		{
			get
			{
				return maskOffset;
			}
			set
			{
				maskOffset = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ulong LineWidthInBytes
		{
			get
			{
				return imgBytes;
			}
		}

		/// <summary>
		/// 0 while no image is held, as is Height. The shape samplers rely on these bounds through
		/// GetPixel.
		/// </summary>
		public int Width
		{
			get
			{
				if (Image != null)
				{
					return Image.Width;
				}
				return 0;
			}
		}

		public int Height
		{
			get
			{
				if (Image != null)
				{
					return Image.Height;
				}
				return 0;
			}
		}

		/// <summary>
		/// Checks only the middle row and then the middle column, returning true at the first pixel
		/// whose three channels are not all equal. For a 100 by 50 image, that is row 25 and column
		/// 50. A colored pixel elsewhere goes unnoticed. An image loaded by ReadFile with its
		/// default Grayscale mode has equal channels everywhere and reports false.
		/// </summary>
		public bool IsImageColor
		{
			get
			{
				if (Image == null)
				{
					return false;
				}
				for (int x = 0; x < Width; x++)
				{
					Bgr pixel = Image[Height / 2, x];
					if (pixel.Blue != pixel.Green || pixel.Green != pixel.Red)
					{
						return true;
					}
				}
				for (int y = 0; y < Height; y++)
				{
					Bgr pixel = Image[y, Width / 2];
					if (pixel.Blue != pixel.Green || pixel.Green != pixel.Red)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Hands out the current image as an Emgu InputArray for CvInvoke calls, so an image must
		/// be held when this is read.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public InputArray StartPtr
		{
			get
			{
				return pImage.GetInputArray();
			}
		}

		public Overlays Overlays
		{
			get
			{
				return overlays;
			}
		}

		/// <summary>
		/// Calls the subscribers synchronously on the calling thread. Internal, so other types in
		/// the assembly can signal after changing the image directly.
		/// </summary>
		internal void OnImageChanged()
		{
			if (ImageChangedEvent != null)
			{
				ImageChangedEvent(this);
			}
		}

		/// <summary>
		/// Sets every pixel to the value's color. With no image, nothing changes and no event is
		/// raised.
		/// </summary>
		public void FillImage(PixelValue value)
		{
			if (Image != null)
			{
				Image.SetValue(value.Color.Scalar);
				OnImageChanged();
			}
		}

		/// <summary>
		/// Changes only the pixels selected by the mask's image. Both images must exist, and mask
		/// itself must not be null. Otherwise nothing changes and no event fires.
		/// </summary>
		public void FillImage(PixelValue value, VisionImage mask)
		{
			if (Image != null && mask.Image != null)
			{
				Image.SetValue(value.Color.Scalar, mask.Image);
				OnImageChanged();
			}
		}

		/// <summary>
		/// Dispatches on the shape held in roi.obj. Shapes other than point, line and rectangle are
		/// ignored, with no write and no event.
		/// </summary>
		public void SetPixel(Roi roi, PixelValue value)
		{
			if (roi.obj is PointContour)
			{
				SetPixel((PointContour)roi.obj, value);
				return;
			}
			if (roi.obj is LineContour)
			{
				SetLinePixels((LineContour)roi.obj, value);
				return;
			}
			if (roi.obj is RectangleContour)
			{
				SetRectanglePixels((RectangleContour)roi.obj, value);
			}
		}

		/// <summary>
		/// The bounds test rounds with Convert.ToInt32, but the write truncates with the cast, and
		/// cvSet2D takes the row (Y) before the column (X). For example, X = 2.6 is tested as 3 but
		/// written to column 2, and X = -0.4 is tested as 0 and written to column 0.
		/// </summary>
		public void SetPixel(PointContour point, PixelValue value)
		{
			if (Image != null && Convert.ToInt32(point.X) >= 0 && Convert.ToInt32(point.X) < Image.Width && Convert.ToInt32(point.Y) >= 0 && Convert.ToInt32(point.Y) < Image.Height)
			{
				CvInvoke.cvSet2D(Image.Ptr, (int)point.Y, (int)point.X, value.Color.Scalar);
				OnImageChanged();
			}
		}

		/// <summary>
		/// Draws the rectangle outline, 2 pixels thick, into a blank single-channel mask, then sets
		/// only the masked pixels. The interior of the rectangle keeps its pixels. The mask is
		/// created and disposed on each call.
		/// </summary>
		public void SetRectanglePixels(RectangleContour Rectangle, PixelValue value)
		{
			if (Image != null)
			{
				Image<Gray, byte> mask = new Image<Gray, byte>(Image.Width, Image.Height);
				CvInvoke.Rectangle(mask, Rectangle.ToRectangle, new MCvScalar(255.0), 2, LineType.EightConnected, 0);
				Image.SetValue(value.Color.Scalar, mask);
				mask.Dispose();
				OnImageChanged();
			}
		}

		/// <summary>
		/// When the line is shorter than one unit, the array is empty. The other overload then
		/// writes nothing, but it still raises ImageChanged.
		/// </summary>
		public void SetLinePixels(LineContour line, PixelValue value)
		{
			if (Image != null)
			{
				// Every sample that GetLinePixels reads takes the value.
				Rgb32Value[] array = new Rgb32Value[(int)Main.GetDistance(line.Start, line.End)];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = value.Color;
				}
				SetLinePixels(line, new PixelValue1D(array));
			}
		}

		public void SetLinePixels(LineContour line, PixelValue1D pixels)
		{
			if (Image != null)
			{
				// The write side of GetLinePixels: the same samples, sample i taking pixels[i].
				// Samples off the image, and samples past the end of pixels, are not written.
				int sampleCount = (int)Main.GetDistance(line.Start, line.End);
				// Dividing by sampleCount places sample i at i/sampleCount of the way along the
				// line, so End itself is never sampled. If GetDistance gives 5 from (0,0) to
				// (3,4), the steps are 0.6 and 0.8, and the samples are (0,0), (0.6,0.8) and so on
				// up to (2.4,3.2).
				float stepX = (line.End.X - line.Start.X) / (float)sampleCount;
				float stepY = (line.End.Y - line.Start.Y) / (float)sampleCount;
				for (int i = 0; i < sampleCount && i < pixels.Color.Length; i++)
				{
					float x = line.Start.X + stepX * (float)i;
					float y = line.Start.Y + stepY * (float)i;
					// Same round-to-test and truncate-to-write mismatch as in
					// SetPixel(PointContour).
					if (Convert.ToInt32(x) >= 0 && Convert.ToInt32(x) < Image.Width && Convert.ToInt32(y) >= 0 && Convert.ToInt32(y) < Image.Height)
					{
						CvInvoke.cvSet2D(Image.Ptr, (int)y, (int)x, pixels.Color[i].Scalar);
					}
				}
				OnImageChanged();
			}
		}

		public void SetLinePixels(Roi line, PixelValue1D pixels)
		{
			if (line.obj is LineContour)
			{
				SetLinePixels((LineContour)line.obj, pixels);
			}
		}

		public void ArrayToImage(PixelValue2D array)
		{
			if (Image != null)
			{
				// The write side of ImageToArray(): cell [row, column] goes to the pixel at
				// (column, row). Cells beyond the image are not written.
				for (int i = 0; i < array.Color.GetLength(0) && i < Image.Height; i++)
				{
					for (int j = 0; j < array.Color.GetLength(1) && j < Image.Width; j++)
					{
						CvInvoke.cvSet2D(Image.Ptr, i, j, array.Color[i, j].Scalar);
					}
				}
				OnImageChanged();
			}
		}

		public void SetSize(int width, int height)
		{
			if (Image != null)
			{
				// This resizes with bilinear interpolation into a new image of the requested size,
				// as an image cannot change size in place; the setter then tells the viewers and
				// releases the old one. Earlier pixel coordinates no longer line up.
				Image<Bgr, byte> resized = new Image<Bgr, byte>(width, height);
				CvInvoke.Resize(pImage, resized, new Size(width, height), 0.0, 0.0, Inter.Linear);
				Image = resized;
			}
		}

		/// <summary>
		/// Covers the whole image with a rectangle at the origin. Returns null when no image is
		/// held.
		/// </summary>
		public PixelValue2D ImageToArray()
		{
			if (Image != null)
			{
				return ImageToArray(new RectangleContour(0f, 0f, Image.Width, Image.Height));
			}
			return null;
		}

		/// <summary>
		/// Returns null unless the ROI holds a RectangleContour.
		/// </summary>
		public PixelValue2D ImageToArray(Roi rectangle)
		{
			if (rectangle.obj is RectangleContour)
			{
				return ImageToArray((RectangleContour)rectangle.obj);
			}
			return null;
		}

		/// <summary>
		/// The array size comes from the truncated Height and Width, and cell [i, j] reads pixel
		/// (Left + j, Top + i) through GetPixel, so cells off the image come back black. For
		/// example, Left 10.7, Top 5, Width 3.9 and Height 2 give a 2 by 3 array read from x =
		/// 10..12 and y = 5..6.
		/// </summary>
		public PixelValue2D ImageToArray(RectangleContour rectangle)
		{
			if (Image != null)
			{
				Rgb32Value[,] array = new Rgb32Value[(int)rectangle.Height, (int)rectangle.Width];
				for (int i = 0; i < (int)rectangle.Height; i++)
				{
					for (int j = 0; j < (int)rectangle.Width; j++)
					{
						PixelValue pixel = GetPixel((int)rectangle.Left + j, (int)rectangle.Top + i);
						array[i, j] = pixel.Color;
					}
				}
				return new PixelValue2D(array);
			}
			return null;
		}

		/// <summary>
		/// Uses the same samples as SetLinePixels(LineContour, PixelValue1D): sampleCount points
		/// from Start, without End. Samples off the image become white here, whereas GetPixel would
		/// give black. Returns null when no image is held.
		/// </summary>
		public PixelValue1D GetLinePixels(LineContour line)
		{
			if (Image != null)
			{
				int sampleCount = (int)Main.GetDistance(line.Start, line.End);
				float stepX = (line.End.X - line.Start.X) / (float)sampleCount;
				float stepY = (line.End.Y - line.Start.Y) / (float)sampleCount;
				Rgb32Value[] array = new Rgb32Value[sampleCount];
				for (int i = 0; i < array.Length; i++)
				{
					PixelValue pixel;
					if (Convert.ToInt32(line.Start.X + stepX * (float)i) >= 0 && Convert.ToInt32(line.Start.X + stepX * (float)i) < Image.Width && Convert.ToInt32(line.Start.Y + stepY * (float)i) >= 0 && Convert.ToInt32(line.Start.Y + stepY * (float)i) < Image.Height)
					{
						pixel = GetPixel(new PointContour(line.Start.X + stepX * (float)i, line.Start.Y + stepY * (float)i, PointContour.PointSymbolType.Cross));
					}
					else
					{
						pixel = new PixelValue(Rgb32Value.WhiteColor);
					}
					array[i] = pixel.Color;
				}
				return new PixelValue1D(array);
			}
			return null;
		}

		/// <summary>
		/// Dispatches on the shape in roi.obj and reads its outline, not its interior. Straight
		/// segments get the integer part of their length as the sample count, starting at the
		/// segment's first point and stopping before its end. With no image or an unknown shape,
		/// the result is an empty PixelValue1D, never null.
		/// </summary>
		public PixelValue1D GetPixels(Roi roi)
		{
			List<Rgb32Value> list = new List<Rgb32Value>();
			if (Image != null)
			{
				if (roi.obj is PointContour)
				{
					list.Add(new Rgb32Value(GetPixel((PointContour)roi.obj)));
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is LineContour)
				{
					LineContour line = (LineContour)roi.obj;
					int sampleCount = (int)Conversion.Int(Main.GetDistance(line.Start, line.End));
					float stepX = (line.End.X - line.Start.X) / (float)sampleCount;
					float stepY = (line.End.Y - line.Start.Y) / (float)sampleCount;
					for (int i = 0; i < sampleCount; i++)
					{
						PixelValue pixel = GetPixel(new PointContour(line.Start.X + stepX * (float)i, line.Start.Y + stepY * (float)i, PointContour.PointSymbolType.Cross));
						list.Add(pixel.Color);
					}
					return new PixelValue1D(list.ToArray());
				}
				// With no points, the result is empty. With one point, that single pixel is read.
				// Otherwise each pair of consecutive points is walked, and the final point is not
				// read. Segments of length 4 and 2.5 give 4 + 2 = 6 values.
				if (roi.obj is PolylineContour)
				{
					PolylineContour polylineContour = (PolylineContour)roi.obj;
					int count = polylineContour.Points.Count;
					if (count != 0)
					{
						if (count == 1)
						{
							list.Add(GetPixel(polylineContour.Points[0]).Color);
						}
						else
						{
							for (int j = 1; j < polylineContour.Points.Count; j++)
							{
								float segmentLength = (float)Conversion.Int(Main.GetDistance(polylineContour.Points[j - 1], polylineContour.Points[j]));
								// segmentLength already holds a whole number, so Convert.ToInt32
								// does not change the divisor here.
								float stepX = (polylineContour.Points[j].X - polylineContour.Points[j - 1].X) / (float)Convert.ToInt32(segmentLength);
								float stepY = (polylineContour.Points[j].Y - polylineContour.Points[j - 1].Y) / (float)Convert.ToInt32(segmentLength);
								for (int k = 0; (float)k < segmentLength; k++)
								{
									PixelValue pixel = GetPixel(new PointContour(polylineContour.Points[j - 1].X + stepX * (float)k, polylineContour.Points[j - 1].Y + stepY * (float)k, PointContour.PointSymbolType.Cross));
									list.Add(pixel.Color);
								}
							}
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				// l runs up to Count, and l % Count wraps the last index to 0, so the closing side
				// is walked too. With three vertices, the sides are 0→1, 1→2 and 2→0.
				if (roi.obj is PolygonContour)
				{
					PolygonContour polygonContour = (PolygonContour)roi.obj;
					int count = polygonContour.Points.Count;
					if (count != 0)
					{
						if (count == 1)
						{
							list.Add(GetPixel(polygonContour.Points[0]).Color);
						}
						else
						{
							for (int l = 1; l <= polygonContour.Points.Count; l++)
							{
								PointContour next = polygonContour.Points[l % polygonContour.Points.Count];
								float segmentLength = (float)Conversion.Int(Main.GetDistance(polygonContour.Points[l - 1], next));
								float stepX = (next.X - polygonContour.Points[l - 1].X) / (float)Convert.ToInt32(segmentLength);
								float stepY = (next.Y - polygonContour.Points[l - 1].Y) / (float)Convert.ToInt32(segmentLength);
								for (int m = 0; (float)m < segmentLength; m++)
								{
									PixelValue pixel = GetPixel(new PointContour(polygonContour.Points[l - 1].X + stepX * (float)m, polygonContour.Points[l - 1].Y + stepY * (float)m, PointContour.PointSymbolType.Cross));
									list.Add(pixel.Color);
								}
							}
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is RectangleContour)
				{
					RectangleContour rectangleContour = (RectangleContour)roi.obj;
					// The fifth corner repeats the first, so the loop below walks all four sides:
					// (Left,Top), (Left+Width,Top), (Left+Width,Top+Height), (Left,Top+Height),
					// then back.
					List<PointContour> corners = new List<PointContour>
					{
						new PointContour(rectangleContour.Left, rectangleContour.Top, PointContour.PointSymbolType.Cross),
						new PointContour(rectangleContour.Left + rectangleContour.Width, rectangleContour.Top, PointContour.PointSymbolType.Cross),
						new PointContour(rectangleContour.Left + rectangleContour.Width, rectangleContour.Top + rectangleContour.Height, PointContour.PointSymbolType.Cross),
						new PointContour(rectangleContour.Left, rectangleContour.Top + rectangleContour.Height, PointContour.PointSymbolType.Cross),
						new PointContour(rectangleContour.Left, rectangleContour.Top, PointContour.PointSymbolType.Cross)
					};
					for (int side = 1; side < corners.Count; side++)
					{
						float segmentLength = (float)Conversion.Int(Main.GetDistance(corners[side - 1], corners[side]));
						float stepX = (corners[side].X - corners[side - 1].X) / (float)Convert.ToInt32(segmentLength);
						float stepY = (corners[side].Y - corners[side - 1].Y) / (float)Convert.ToInt32(segmentLength);
						for (int k = 0; (float)k < segmentLength; k++)
						{
							PixelValue pixel = GetPixel(new PointContour(corners[side - 1].X + stepX * (float)k, corners[side - 1].Y + stepY * (float)k, PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is RotatedRectangleContour)
				{
					RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)roi.obj;
					// The corners come from the rotated rectangle itself and are closed the same
					// way as the axis-aligned case, by repeating LeftUp at the end.
					List<PointContour> corners = new List<PointContour>
					{
						rotatedRectangleContour.Point(RotatedRectangleContour.PosType.LeftUp, 1f),
						rotatedRectangleContour.Point(RotatedRectangleContour.PosType.RightUp, 1f),
						rotatedRectangleContour.Point(RotatedRectangleContour.PosType.RightDown, 1f),
						rotatedRectangleContour.Point(RotatedRectangleContour.PosType.LeftDown, 1f),
						rotatedRectangleContour.Point(RotatedRectangleContour.PosType.LeftUp, 1f)
					};
					for (int side = 1; side < corners.Count; side++)
					{
						float segmentLength = (float)Conversion.Int(Main.GetDistance(corners[side - 1], corners[side]));
						float stepX = (corners[side].X - corners[side - 1].X) / (float)Convert.ToInt32(segmentLength);
						float stepY = (corners[side].Y - corners[side - 1].Y) / (float)Convert.ToInt32(segmentLength);
						for (int k = 0; (float)k < segmentLength; k++)
						{
							PixelValue pixel = GetPixel(new PointContour(corners[side - 1].X + stepX * (float)k, corners[side - 1].Y + stepY * (float)k, PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is ArcContour)
				{
					ArcContour arcContour = (ArcContour)roi.obj;
					// Sweeps above one degree either way are sampled in one-degree steps from the
					// lower angle. Otherwise a single point at the SweepAngle angle is read.
					if (Math.Abs(arcContour.SweepAngle) > 1f)
					{
						if (arcContour.SweepAngle >= 0f)
						{
							// Angles are in degrees and converted to radians for Cos and Sin. With
							// StartAngle 10 and SweepAngle 3.5, this reads 10, 11, 12 and 13,
							// since 13 < 13.5. A negative sweep, such as Start 10 and Sweep -3,
							// reads 7, 8 and 9 in the loop below.
							for (float angle = arcContour.StartAngle; angle < arcContour.StartAngle + arcContour.SweepAngle; angle += 1f)
							{
								PixelValue pixel = GetPixel(new PointContour(arcContour.Center.X + arcContour.Radius * (float)Math.Cos((double)angle / 180.0 * Math.PI), arcContour.Center.Y + arcContour.Radius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
								list.Add(pixel.Color);
							}
						}
						else
						{
							for (float angle = arcContour.StartAngle + arcContour.SweepAngle; angle < arcContour.StartAngle; angle += 1f)
							{
								PixelValue pixel = GetPixel(new PointContour(arcContour.Center.X + arcContour.Radius * (float)Math.Cos((double)angle / 180.0 * Math.PI), arcContour.Center.Y + arcContour.Radius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
								list.Add(pixel.Color);
							}
						}
					}
					else
					{
						PixelValue pixel = GetPixel(new PointContour(arcContour.Center.X + arcContour.Radius * (float)Math.Cos((double)arcContour.SweepAngle / 180.0 * Math.PI), arcContour.Center.Y + arcContour.Radius * (float)Math.Sin((double)arcContour.SweepAngle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
						list.Add(pixel.Color);
					}
					return new PixelValue1D(list.ToArray());
				}
				// In Center mode, MidPoint is the center, and the radius changes linearly from the
				// start distance to the end distance, so unequal distances trace a spiral. In the
				// other mode, a circle is fitted through the three points by Main.GetCenter. In
				// both modes, Circle adds that many extra full turns of 360 degrees.
				if (roi.obj is Arc1Contour)
				{
					Arc1Contour arc1Contour = (Arc1Contour)roi.obj;
					if (arc1Contour.Type == Arc1Contour.ArcType.Center)
					{
						float sweep = 0f;
						float angleStep = 0f;
						float startRadius = (float)Main.GetDistance(arc1Contour.StartPoint, arc1Contour.MidPoint);
						float endRadius = (float)Main.GetDistance(arc1Contour.EndPoint, arc1Contour.MidPoint);
						float startAngle = (float)(Main.Angle(arc1Contour.MidPoint, arc1Contour.StartPoint) * 180.0 / Math.PI);
						float endAngle = (float)(Main.Angle(arc1Contour.MidPoint, arc1Contour.EndPoint) * 180.0 / Math.PI);
						// 顺时针 sweeps with increasing angle and the else branch with decreasing
						// angle, so the sweep is measured the other way round. A result below zero
						// is wrapped by adding 360.
						if (arc1Contour.ArcDir == Arc_Dir.顺时针)
						{
							if (endAngle >= startAngle)
							{
								sweep = endAngle - startAngle;
							}
							else
							{
								sweep = endAngle - startAngle + 360f;
							}
							// The sweep is split into Conversion.Int(sweep) steps, so angleStep is
							// one degree or slightly more. For example, a sweep of 90.5 takes 90
							// steps of about 1.0056 degrees. radiusStep is the change in radius
							// per step.
							float radiusStep = (endRadius - startRadius) / Conversion.Int(sweep);
							angleStep = sweep / Conversion.Int(sweep);
							// With startAngle 0, sweep 90, Circle 0, startRadius 10 and endRadius
							// 19, this reads 91 points with radiusStep 0.1, so the radius is 13 at
							// 30 degrees. Extra turns past the sweep keep endRadius.
							for (float angle = startAngle; angle <= startAngle + sweep + (float)arc1Contour.Circle * 360f; angle += angleStep)
							{
								PointContour point = new PointContour();
								if (angle >= startAngle + sweep)
								{
									point.X = arc1Contour.MidPoint.X + endRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI);
									point.Y = arc1Contour.MidPoint.Y + endRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI);
								}
								else
								{
									point.X = arc1Contour.MidPoint.X + (startRadius + radiusStep * ((angle - startAngle) / angleStep)) * (float)Math.Cos((double)angle / 180.0 * Math.PI);
									point.Y = arc1Contour.MidPoint.Y + (startRadius + radiusStep * ((angle - startAngle) / angleStep)) * (float)Math.Sin((double)angle / 180.0 * Math.PI);
								}
								// Points with a NaN coordinate are skipped rather than read.
								if (!float.IsNaN(point.X) && !float.IsNaN(point.Y))
								{
									PixelValue pixel = GetPixel(point);
									list.Add(pixel.Color);
								}
							}
						}
						else
						{
							// The sweep is measured downward. Start 20 and End 80 give 20 - 80 +
							// 360 = 300, and the loop walks from 20 down to -280 with a negative
							// angleStep.
							if (endAngle >= startAngle)
							{
								sweep = startAngle - endAngle + 360f;
							}
							else
							{
								sweep = startAngle - endAngle;
							}
							float radiusStep = (endRadius - startRadius) / Conversion.Int(sweep);
							angleStep = (0f - sweep) / Conversion.Int(sweep);
							for (float angle = startAngle; angle >= startAngle - sweep - (float)arc1Contour.Circle * 360f; angle += angleStep)
							{
								PointContour point2 = new PointContour();
								if (angle <= startAngle - sweep)
								{
									point2.X = arc1Contour.MidPoint.X + endRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI);
									point2.Y = arc1Contour.MidPoint.Y + endRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI);
								}
								else
								{
									point2.X = arc1Contour.MidPoint.X + (startRadius + radiusStep * Math.Abs((angle - startAngle) / angleStep)) * (float)Math.Cos((double)angle / 180.0 * Math.PI);
									point2.Y = arc1Contour.MidPoint.Y + (startRadius + radiusStep * Math.Abs((angle - startAngle) / angleStep)) * (float)Math.Sin((double)angle / 180.0 * Math.PI);
								}
								if (!float.IsNaN(point2.X) && !float.IsNaN(point2.Y))
								{
									PixelValue pixel = GetPixel(point2);
									list.Add(pixel.Color);
								}
							}
						}
					}
					else
					{
						// The fit gives Center, R, CenterAngle and Arc_Dir. If Main.GetCenter
						// returns false, nothing is read for this shape, and the result is empty.
						ArcPass result = default(ArcPass);
						if (Main.GetCenter(arc1Contour.StartPoint, arc1Contour.MidPoint, arc1Contour.EndPoint, ref result))
						{
							float startAngle = (float)(Main.Angle(result.Center, arc1Contour.StartPoint) * 180.0 / Math.PI);
							float centerAngle = result.CenterAngle;
							if (result.Arc_Dir == Arc_Dir.顺时针)
							{
								float angleStep = centerAngle / Conversion.Int(centerAngle);
								for (float angle = startAngle; angle <= startAngle + centerAngle + (float)arc1Contour.Circle * 360f; angle += angleStep)
								{
									PointContour point3 = new PointContour
									{
										X = result.Center.X + result.R * (float)Math.Cos((double)angle / 180.0 * Math.PI),
										Y = result.Center.Y + result.R * (float)Math.Sin((double)angle / 180.0 * Math.PI)
									};
									if (!float.IsNaN(point3.X) && !float.IsNaN(point3.Y))
									{
										PixelValue pixel = GetPixel(point3);
										list.Add(pixel.Color);
									}
								}
							}
							else
							{
								float angleStep = (0f - centerAngle) / Conversion.Int(centerAngle);
								// Same stepping as the 顺时针 branch, with a negative step, so the
								// angle falls from startAngle by CenterAngle plus any extra turns.
								for (float angle = startAngle; angle >= startAngle - centerAngle - (float)arc1Contour.Circle * 360f; angle += angleStep)
								{
									PointContour point4 = new PointContour
									{
										X = result.Center.X + result.R * (float)Math.Cos((double)angle / 180.0 * Math.PI),
										Y = result.Center.Y + result.R * (float)Math.Sin((double)angle / 180.0 * Math.PI)
									};
									if (!float.IsNaN(point4.X) && !float.IsNaN(point4.Y))
									{
										PixelValue pixel = GetPixel(point4);
										list.Add(pixel.Color);
									}
								}
							}
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is OvalContour)
				{
					// Reads 360 points at whole degrees 0 to 359, each placed by Main.GetArcPoint
					// on the oval's bounding rectangle.
					for (int degree = 0; degree < 360; degree++)
					{
						PointContour arcPoint = Main.GetArcPoint(((OvalContour)roi.obj).Rectangle, degree);
						PixelValue pixel = GetPixel(arcPoint);
						list.Add(pixel.Color);
					}
					return new PixelValue1D(list.ToArray());
				}
				// At each angle, the inner circle is read before the outer one, so the values
				// alternate inner, outer. End above Start reads Start..End inclusive, End below
				// Start wraps through 360, and equal angles read a full turn.
				if (roi.obj is AnnulusContour)
				{
					AnnulusContour annulusContour = (AnnulusContour)roi.obj;
					if (annulusContour.EndAngle > annulusContour.StartAngle)
					{
						for (float angle = annulusContour.StartAngle; angle <= annulusContour.EndAngle; angle += 1f)
						{
							PixelValue pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
							pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					else if (annulusContour.EndAngle < annulusContour.StartAngle)
					{
						// The bound reduces to EndAngle + 360. Start 350 and End 10 read 350 to
						// 369, which is 20 angles and 40 values.
						for (float angle = annulusContour.StartAngle; angle < annulusContour.StartAngle + annulusContour.EndAngle - annulusContour.StartAngle + 360f; angle += 1f)
						{
							PixelValue pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
							pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					else
					{
						for (float angle = annulusContour.StartAngle; angle < annulusContour.StartAngle + 360f; angle += 1f)
						{
							PixelValue pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
							pixel = GetPixel(new PointContour(annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)angle / 180.0 * Math.PI), annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)angle / 180.0 * Math.PI), PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is FreehandRegionContour)
				{
					FreehandRegionContour freehandRegionContour = (FreehandRegionContour)roi.obj;
					// The walk ends with the side from the last point back to the first, as the
					// region is closed.
					for (int i = 1; i <= freehandRegionContour.Points.Count; i++)
					{
						PointContour next = freehandRegionContour.Points[i % freehandRegionContour.Points.Count];
						int sampleCount = (int)Conversion.Int(Main.GetDistance(freehandRegionContour.Points[i - 1], next));
						float stepX = (next.X - freehandRegionContour.Points[i - 1].X) / (float)sampleCount;
						float stepY = (next.Y - freehandRegionContour.Points[i - 1].Y) / (float)sampleCount;
						for (int k = 0; k < sampleCount; k++)
						{
							PixelValue pixel = GetPixel(new PointContour(freehandRegionContour.Points[i - 1].X + stepX * (float)k, freehandRegionContour.Points[i - 1].Y + stepY * (float)k, PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					return new PixelValue1D(list.ToArray());
				}
				if (roi.obj is FreehandLineContour)
				{
					// Open path: unlike the freehand region, there is no side from the last point
					// back to the first.
					FreehandLineContour freehandLineContour = (FreehandLineContour)roi.obj;
					for (int i = 1; i < freehandLineContour.Points.Count; i++)
					{
						int sampleCount = (int)Conversion.Int(Main.GetDistance(freehandLineContour.Points[i - 1], freehandLineContour.Points[i]));
						float stepX = (freehandLineContour.Points[i].X - freehandLineContour.Points[i - 1].X) / (float)sampleCount;
						float stepY = (freehandLineContour.Points[i].Y - freehandLineContour.Points[i - 1].Y) / (float)sampleCount;
						for (int k = 0; k < sampleCount; k++)
						{
							PixelValue pixel = GetPixel(new PointContour(freehandLineContour.Points[i - 1].X + stepX * (float)k, freehandLineContour.Points[i - 1].Y + stepY * (float)k, PointContour.PointSymbolType.Cross));
							list.Add(pixel.Color);
						}
					}
					return new PixelValue1D(list.ToArray());
				}
			}
			// Reached with no image or an unhandled shape, and then the list is still empty.
			return new PixelValue1D(list.ToArray());
		}

		/// <summary>
		/// Off-image points read as black, and with no image the result is the default of
		/// PixelValue. The bounds test rounds with Convert.ToInt32, but the read truncates, so X =
		/// -0.4 passes and reads column 0. cvGet2D takes the row before the column.
		/// </summary>
		public PixelValue GetPixel(PointContour point)
		{
			if (Image != null)
			{
				if (Convert.ToInt32(point.X) >= 0 && Convert.ToInt32(point.X) < Image.Width && Convert.ToInt32(point.Y) >= 0 && Convert.ToInt32(point.Y) < Image.Height)
				{
					return new PixelValue(new Rgb32Value(CvInvoke.cvGet2D(Image.Ptr, (int)point.Y, (int)point.X)));
				}
				return new PixelValue(Rgb32Value.BlackColor);
			}
			return default(PixelValue);
		}

		/// <summary>
		/// Same rules as GetPixel(PointContour), taking the coordinates directly. ImageToArray uses
		/// this overload.
		/// </summary>
		public PixelValue GetPixel(float x, float y)
		{
			if (Image != null)
			{
				if (Convert.ToInt32(x) >= 0 && Convert.ToInt32(x) < Image.Width && Convert.ToInt32(y) >= 0 && Convert.ToInt32(y) < Image.Height)
				{
					return new PixelValue(new Rgb32Value(CvInvoke.cvGet2D(Image.Ptr, (int)y, (int)x)));
				}
				return new PixelValue(Rgb32Value.BlackColor);
			}
			return default(PixelValue);
		}

		/// <summary>
		/// Calls Image.Clone, so an instance with no image throws NullReferenceException.
		/// ImageChanged subscribers are not carried over to the copy.
		/// </summary>
		public VisionImage Clone()
		{
			VisionImage visionImage = new VisionImage();
			visionImage.Image = Image.Clone();
			if (MaskOffset != null)
			{
				// Deep-copies the offset, so moving the copy's offset later does not move this
				// one.
				visionImage.MaskOffset = (PointContour)MaskOffset.Clone();
			}
			else
			{
				visionImage.MaskOffset = null;
			}
			visionImage.imgBytes = imgBytes;
			// Overlays are copied after the image is set, so they attach to an instance that
			// already holds its copied image.
			Overlays.CopyTo(visionImage);
			return visionImage;
		}

		public override string ToString()
		{
			return "Emgu.CV.UI.VisionImage";
		}

		public void UpdateImage<TColor>(Image<TColor, byte> CamImage) where TColor : struct, IColor
		{
			// Convert always builds a new Bgr image, so CamImage stays owned by the caller. The
			// setter raises ImageChanged and disposes the previous image.
			Image = CamImage.Convert<Bgr, byte>();
		}

		public void UpdateImage(Bitmap CamImage)
		{
			// Same order as the Image setter: store the new image, raise ImageChanged, then
			// dispose the old one.
			Image<Bgr, byte> previous = pImage;
			pImage = CamImage.ToImage<Bgr, byte>();
			OnImageChanged();
			if (previous != null)
			{
				previous.Dispose();
			}
		}

		/// <summary>
		/// The default Grayscale mode loads a color file as one channel, which the conversion
		/// copies into three equal channels. Pass a color ImreadModes value to keep color.
		/// </summary>
		public void ReadFile(string fileName, ImreadModes loadType = ImreadModes.Grayscale)
		{
			// Through the setter, so viewers are notified and the previous image is disposed. The
			// read matrix is released once converted.
			using (Mat mat = CvInvoke.Imread(fileName, loadType))
				Image = mat.ToImage<Bgr, byte>();
		}

		public void WriteFile(string fileName)
		{
			if (Image != null)
			{
				// With no image, nothing is written and nothing is thrown. Imwrite picks the file
				// format from the extension of fileName.
				CvInvoke.Imwrite(fileName, Image);
			}
		}
	}
}
