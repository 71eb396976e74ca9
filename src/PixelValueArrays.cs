using System;
using System.Collections.Generic;
using System.Linq;

namespace Emgu.CV.UI
{
    /// <summary>
    /// Pixel Value 1D.
    /// </summary>
    public sealed class PixelValue1D
    {
        /// <summary>
        /// Color List.
        /// </summary>
        readonly Rgb32Value[] colors;

        /// <summary>
        /// Initializes a new instance of the <see cref = "PixelValue1D" /> class.
        /// </summary>
        /// <param name = "value">Color List.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PixelValue1D(Rgb32Value[] value)
        {
            colors = new Rgb32Value[0];
            // The stored array is the caller's own array, not a copy. A null value is kept as
            // null, and Average then throws NullReferenceException.
            this.colors = value;
        }

        /// <summary>
        /// Color List.
        /// </summary>
        /// <value>The color.</value>
        public Rgb32Value[] Color {
            // Returns the stored array itself, so changes made through it also change the later
            // result of Average.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.colors; }
        }

        /// <summary>
        /// Gets the average color.
        /// </summary>
        /// <value>The average.</value>
        public Rgb32Value Average {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                Byte red = 0;
                Byte green = 0;
                Byte blue = 0;

                // An empty list yields black (0, 0, 0). The check also keeps Enumerable.Average
                // from throwing on an empty sequence.
                if (this.Color.Length != 0) {
                    List<Byte> redValues = new List<Byte>();
                    List<Byte> greenValues = new List<Byte>();
                    List<Byte> blueValues = new List<Byte>();

                    for (Int32 i = 0; i < this.Color.Length; i++) {
                        redValues.Add(this.Color[i].Red);
                        greenValues.Add(this.Color[i].Green);
                        blueValues.Add(this.Color[i].Blue);
                    }

                    // Convert.ToByte rounds the double mean to the nearest whole number, and exact
                    // halves go to the even one: 10 and 11 give 10.5, which becomes 10, while 11
                    // and 12 give 11.5, which becomes 12. A mean of byte values always lies within
                    // 0 to 255, so the conversion cannot overflow.
                    red = Convert.ToByte(redValues.Average(c => Convert.ToInt32(c)));
                    green = Convert.ToByte(greenValues.Average(c => Convert.ToInt32(c)));
                    blue = Convert.ToByte(blueValues.Average(c => Convert.ToInt32(c)));
                }
                return new Rgb32Value(red, green, blue);
            }
        }

        /// <summary>
        /// Returns a <see cref = "System.String" /> that represents this instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Returns fixed text from the string table, not the pixel values.
            return ResourceText.StringTable.mmbgKnhHtd(5892);
        }
    }

    /// <summary>
    /// Pixel Value 2D.
    /// </summary>
    public sealed class PixelValue2D
    {
        /// <summary>
        /// Color List.
        /// </summary>
        readonly Rgb32Value[,] colors;

        /// <summary>
        /// Initializes a new instance of the <see cref = "PixelValue2D" /> class.
        /// </summary>
        /// <param name = "value">Color List.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PixelValue2D(Rgb32Value[,] value)
        {
            colors = new Rgb32Value[0, 0];
            // The stored array is the caller's own array, and null is not rejected.
            this.colors = value;
        }

        /// <summary>
        /// Color List.
        /// </summary>
        /// <value>The color.</value>
        public Rgb32Value[,] Color {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.colors; }
        }

        /// <summary>
        /// Gets the average color.
        /// </summary>
        /// <value>The average.</value>
        public Rgb32Value Average {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                Byte red = 0;
                Byte green = 0;
                Byte blue = 0;

                // Length counts every cell, so it is zero whenever either dimension is zero. In
                // that case the result is black.
                if (this.Color.Length > 0) {
                    List<Byte> 
                    redValues = new List <Byte>();
                    List<Byte> greenValues = new List<Byte>();
                    List<Byte> blueValues = new List<Byte>();

                    // Visits cells row by row, although the order does not change the average.
                    // Every cell carries equal weight: a 2x3 grid averages 6 values.
                    for (var row = 0; row < this.Color.GetLength(0); row++) {
                        for (var column = 0; column < this.Color.GetLength(1); column++) {
                            redValues.Add(this.Color[row, column].Red);
                            greenValues.Add(this.Color[row, column].Green);
                            blueValues.Add(this.Color[row, column].Blue);
                        }
                    }

                    // Uses the same rounding as PixelValue1D: for example, a mean of 127.5 becomes
                    // 128.
                    red = Convert.ToByte(redValues.Average(c => Convert.ToInt32(c)));
                    green = Convert.ToByte(greenValues.Average(c => Convert.ToInt32(c)));
                    blue = Convert.ToByte(blueValues.Average(c => Convert.ToInt32(c)));
                }
                return new Rgb32Value(red, green, blue);
            }
        }

        /// <summary>
        /// Returns a <see cref = "System.String" /> that represents this instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Returns fixed text, independent of the grid contents.
            return ResourceText.StringTable.mmbgKnhHtd(5920);
        }
    }
}
