// Replacement for the parts of Emgu CV that the library calls (Emgu CV is served by no registry
// here): pixel get and set, drawing, resizing and file reading and writing, done in managed code.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        private static Mat MatOf(IntPtr ptr) => ((IInputArray)GCHandle.FromIntPtr(ptr).Target).GetInputArray().GetMat();

        public static MCvScalar cvGet2D(IntPtr arr, int row, int col) => MatOf(arr).Get(row, col);

        public static void cvSet2D(IntPtr arr, int row, int col, MCvScalar value) => MatOf(arr).Set(row, col, value);

        /// <summary>Draws the outline of rect, thickness pixels wide, centred on its edges.</summary>
        public static void Rectangle(IInputArray img, Rectangle rect, MCvScalar color, int thickness, LineType lineType, int shift)
        {
            Mat mat = img.GetInputArray().GetMat();
            int before = thickness / 2, after = thickness - before - 1;
            for (int r = rect.Top - before; r <= rect.Bottom + after; r++)
                for (int c = rect.Left - before; c <= rect.Right + after; c++)
                {
                    bool inner = r > rect.Top + after && r < rect.Bottom - before && c > rect.Left + after && c < rect.Right - before;
                    if (!inner && r >= 0 && r < mat.Rows && c >= 0 && c < mat.Cols)
                        mat.Set(r, c, color);
                }
        }

        /// <summary>Resizes src into dst with bilinear interpolation; src and dst may be the same.</summary>
        public static void Resize(IInputArray src, IInputArray dst, Size dsize, double fx, double fy, Inter interpolation)
        {
            Mat s = src.GetInputArray().GetMat();
            int channels = s.NumberOfChannels;
            Mat d = new Mat(dsize.Height, dsize.Width, channels);
            double sx = (double)s.Cols / d.Cols, sy = (double)s.Rows / d.Rows;
            for (int r = 0; r < d.Rows; r++)
            {
                double y = Math.Max(0, Math.Min(s.Rows - 1, (r + 0.5) * sy - 0.5));
                int y0 = (int)y, y1 = Math.Min(y0 + 1, s.Rows - 1);
                for (int c = 0; c < d.Cols; c++)
                {
                    double x = Math.Max(0, Math.Min(s.Cols - 1, (c + 0.5) * sx - 0.5));
                    int x0 = (int)x, x1 = Math.Min(x0 + 1, s.Cols - 1);
                    for (int k = 0; k < channels; k++)
                    {
                        double top = s.Data[s.Offset(y0, x0) + k] * (1 - (x - x0)) + s.Data[s.Offset(y0, x1) + k] * (x - x0);
                        double bottom = s.Data[s.Offset(y1, x0) + k] * (1 - (x - x0)) + s.Data[s.Offset(y1, x1) + k] * (x - x0);
                        d.Data[d.Offset(r, c) + k] = Mat.Saturate(top * (1 - (y - y0)) + bottom * (y - y0));
                    }
                }
            }
            dst.GetInputArray().GetMat().Assign(d);
        }

        public static Mat Imread(string fileName, ImreadModes mode)
        {
            Mat mat;
            using (Bitmap bitmap = new Bitmap(fileName))
                mat = Mat.FromBitmap(bitmap);
            return mode == ImreadModes.Grayscale ? mat.WithChannels(1) : mat;
        }

        public static bool Imwrite(string fileName, IInputArray image)
        {
            image.GetInputArray().GetMat().Save(fileName);
            return true;
        }
    }
}
