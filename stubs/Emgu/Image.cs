// Replacement for the parts of Emgu CV that the library calls (Emgu CV is served by no registry
// here): a typed image over a managed 8-bit matrix.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.Reflection;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> : IInputArray
        where TColor : struct, IColor
        where TDepth : new()
    {
        internal readonly Mat Mat;
        private GCHandle handle;

        internal Image(Mat mat)
        {
            Mat = mat;
        }

        public Image(int width, int height)
            : this(new Mat(height, width, new TColor().Dimension))
        {
        }

        public Image(string fileName)
            : this(CvInvoke.Imread(fileName, CvEnum.ImreadModes.Color).WithChannels(new TColor().Dimension))
        {
        }

        public int Width => Mat.Cols;

        public int Height => Mat.Rows;

        /// <summary>A handle by which CvInvoke's get and set calls find this image.</summary>
        public IntPtr Ptr
        {
            get
            {
                if (!handle.IsAllocated)
                    handle = GCHandle.Alloc(this, GCHandleType.Weak);
                return GCHandle.ToIntPtr(handle);
            }
        }

        public TColor this[int row, int col]
        {
            get
            {
                IColor color = new TColor();
                color.MCvScalar = Mat.Get(row, col);
                return (TColor)color;
            }
            set
            {
                Mat.Set(row, col, value.MCvScalar);
            }
        }

        public InputArray GetInputArray() => new InputArray(Mat);

        [ExposableMethod(Category = "Set")]
        public void SetValue(MCvScalar value)
        {
            for (int r = 0; r < Height; r++)
                for (int c = 0; c < Width; c++)
                    Mat.Set(r, c, value);
        }

        /// <summary>Sets the pixels where the first channel of the mask is not zero.</summary>
        public void SetValue(MCvScalar value, IInputArray mask)
        {
            Mat m = mask.GetInputArray().GetMat();
            for (int r = 0; r < Height; r++)
                for (int c = 0; c < Width; c++)
                    if (m.Data[m.Offset(r, c)] != 0)
                        Mat.Set(r, c, value);
        }

        public Image<TColor, TDepth> Clone() => new Image<TColor, TDepth>(Mat.Clone());

        [ExposableMethod(Category = "Conversion")]
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            return Mat.ToImage<TOtherColor, TOtherDepth>();
        }

        /// <summary>Releases the pixels: a disposed image is left 0 x 0.</summary>
        public void Dispose()
        {
            if (handle.IsAllocated)
                handle.Free();
            Mat.Assign(new Mat(0, 0, Mat.NumberOfChannels));
        }
    }
}
