/*
 * Serializable pixel that stores one Rgb32Value, built from a single gray byte, an Rgb32Value or a
 * System.Drawing.Color, and reports its gray level through Rgb32Value.Gray.
 */
using System;
using Emgu.CV.Structure;
using System.Drawing;
using System.Runtime.CompilerServices;
namespace Emgu.CV.UI
{
	[Serializable]
	public struct PixelValue
	{
		private Rgb32Value color;

		public Rgb32Value Color
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			readonly get
			{
				return color;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				color = value;
			}
		}

		public readonly byte Grayscale
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Color.Gray;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PixelValue(byte value)
		{
			// A struct constructor must assign every field before it can call the Color setter.
			color = default(Rgb32Value);
			// Gray byte 200 gives red, green and blue of 200 with alpha 255.
			Color = new Rgb32Value(value, value, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PixelValue(Rgb32Value value)
		{
			color = default(Rgb32Value);
			Color = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PixelValue(Color value)
		{
			color = default(Rgb32Value);
			Color = new Rgb32Value(value.A, value.R, value.G, value.B);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return ResourceText.StringTable.Get(4734);
		}
	}
}
