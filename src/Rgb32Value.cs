/*
 * Holds a color as four doubles in an OpenCV MCvScalar, converts to and from System.Drawing.Color
 * and PixelValue, and offers byte accessors, gray tests, contrast helpers and channel-wise
 * equality. Constructors write blue, green, red and alpha into V0 to V3, and every accessor reads
 * them back in that order. Named colors exist in two forms: properties that build a new value on
 * each read, and static fields filled by the static constructor, which ReversibleColor returns.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
namespace Emgu.CV.UI
{
	[Serializable]
	public struct Rgb32Value
	{
		/// <summary>
		/// V0 is blue, V1 green, V2 red and V3 alpha.
		/// </summary>
		public MCvScalar Scalar;

		public static Rgb32Value TransparentColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// All channels are zero, so alpha is fully transparent.
				return new Rgb32Value(0, 0, 0, 0);
			}
		}

		public static Rgb32Value RedColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Red);
			}
		}

		public static Rgb32Value GreenColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Lime);
			}
		}

		public static Rgb32Value BlueColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Blue);
			}
		}

		public static Rgb32Value CyanColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Cyan);
			}
		}

		public static Rgb32Value MagentaColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Magenta);
			}
		}

		public static Rgb32Value YellowColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Yellow);
			}
		}

		public static Rgb32Value PinkColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Pink);
			}
		}

		public static Rgb32Value PurpleColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(Color.Purple);
			}
		}

		public static Rgb32Value CyanBlueColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Uses the three-byte constructor: red 0, green 128, blue 255, alpha 255.
				return new Rgb32Value(0, 128, 255);
			}
		}

		public static Rgb32Value CyanGreenColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Rgb32Value(0, 255, 128);
			}
		}

		/// <summary>
		/// Unlike the properties above, these are set once by the static constructor and shared,
		/// not rebuilt on each read.
		/// </summary>
		public static Rgb32Value YellowGreenColor;

		public static Rgb32Value OrangeColor;

		public static Rgb32Value WhiteColor;

		public static Rgb32Value BlackColor;

		public static Rgb32Value DarkGrayColor;

		public static Rgb32Value GrayColor;

		public static Rgb32Value LightGrayColor;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rgb32Value(PixelValue color)
		{
			Scalar = new MCvScalar(color.Color.Scalar.V0, color.Color.Scalar.V1, color.Color.Scalar.V2, color.Color.Scalar.V3);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rgb32Value(Color color)
		{
			// The Color channels are reordered into the B, G, R, A slots.
			Scalar = new MCvScalar(color.B, color.G, color.R, color.A);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rgb32Value(MCvScalar Scalar)
		{
			this.Scalar = Scalar;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rgb32Value(byte red, byte green, byte blue)
		{
			// Alpha is fixed at 255, fully opaque.
			Scalar = new MCvScalar(blue, green, red, 255.0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rgb32Value(byte alpha, byte red, byte green, byte blue)
		{
			Scalar = new MCvScalar(blue, green, red, alpha);
		}

		public readonly byte Alpha
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (byte)Scalar.V3;
			}
		}

		public readonly byte Red
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (byte)Scalar.V2;
			}
		}

		public readonly byte Green
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (byte)Scalar.V1;
			}
		}

		public readonly byte Blue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (byte)Scalar.V0;
			}
		}

		public readonly Color Color
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// FromArgb takes alpha, red, green, blue, so the slots are read from V3 down to
				// V0; it throws ArgumentException if any slot lies outside 0 to 255.
				return Color.FromArgb((int)Scalar.V3, (int)Scalar.V2, (int)Scalar.V1, (int)Scalar.V0);
			}
		}

		public readonly bool IsGray
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Alpha is ignored; red, green and blue must all match.
				if (Scalar.V2 == Scalar.V1)
				{
					return Scalar.V1 == Scalar.V0;
				}
				return false;
			}
		}

		public readonly byte Gray
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Mean of red, green and blue, rounded to nearest by Convert.ToByte; for example,
				// (10, 20, 25) averages 18.33 and gives 18.
				return Convert.ToByte(Enumerable.Average(new byte[] { (byte)Scalar.V2, (byte)Scalar.V1, (byte)Scalar.V0 }, (byte c) => Convert.ToInt32(c)));
			}
		}

		public readonly Rgb32Value ReversibleColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Gray above 150 gives black, 60 to 150 gives white, and below 60 gives light
				// gray; for example, Gray 100 gives WhiteColor.
				if (Gray > 150)
				{
					return BlackColor;
				}
				if (Gray >= 60 && Gray <= 150)
				{
					return WhiteColor;
				}
				return LightGrayColor;
			}
		}

		public readonly Rgb32Value ContrastingColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Inverts red, green and blue and forces alpha to 255; for example, (200, 30, 0)
				// becomes (55, 225, 255).
				return new Rgb32Value((byte)(255.0 - Scalar.V2), (byte)(255.0 - Scalar.V1), (byte)(255.0 - Scalar.V0));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override readonly string ToString()
		{
			// The result does not depend on any channel.
			return ResourceText.StringTable.Get(4758);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Rgb32Value left, Rgb32Value right)
		{
			// Compares the truncated bytes, so scalars that differ only in their fractions, such
			// as 1.2 and 1.7, count as equal.
			if (left.Red == right.Red && left.Green == right.Green && left.Blue == right.Blue)
			{
				return left.Alpha == right.Alpha;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Rgb32Value left, Rgb32Value right)
		{
			return !(left == right);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override readonly bool Equals(object obj)
		{
			if (!(obj is Rgb32Value c))
			{
				return false;
			}
			if (c.Red == Red && c.Green == Green && c.Blue == Blue && c.Alpha == Alpha)
			{
				return ((object)c).GetType().Equals(((object)this).GetType());
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override readonly int GetHashCode()
		{
			// The XOR of the four bytes stays within 0 to 255; values that are equal under == read
			// the same bytes and so hash alike.
			return Red ^ Green ^ Blue ^ Alpha;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Rgb32Value()
		{
			// Uses the three-byte constructor: red 128, green 255, blue 0, opaque.
			YellowGreenColor = new Rgb32Value(128, 255, 0);
			OrangeColor = new Rgb32Value(Color.Orange);
			WhiteColor = new Rgb32Value(Color.White);
			BlackColor = new Rgb32Value(Color.Black);
			DarkGrayColor = new Rgb32Value(Color.DarkGray);
			GrayColor = new Rgb32Value(Color.Gray);
			LightGrayColor = new Rgb32Value(Color.LightGray);
		}
	}
}
