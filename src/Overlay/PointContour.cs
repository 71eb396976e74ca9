/*
 * Represents a single marker point with a weight and a draw symbol, and gives the ImageBox its
 * editing hooks for points. OnSetCrossHair adds a point at the cursor. HitTestPoint records where
 * the cursor hits an item and decides whether it can be edited, and DragPoint then moves that item
 * by the cursor's travel since the last drag step. The arithmetic operators and Add/Subtract build
 * new points from coordinates only. The equality operators compare coordinates, while Equals
 * compares coordinates, weight and exact type.
 */
using System;
using System.Drawing;
using System.Windows.Media.Media3D;
using System.Numerics;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Emgu.CV.Structure;

namespace Emgu.CV.UI.Overlay
{
    [Serializable]
    public class PointContour : Shape
    {
        public enum PointSymbolType
        {
            Pixel = 0,
            Cross = 1
        };

        public float X;
        public float Y;
        public float Weight;
        public PointSymbolType symbol;

        public PointContour()
        {
            symbol = PointSymbolType.Cross;
            X = 0;
            Y = 0;
            Weight = 0;
        }

        public PointContour(float x, float y, PointSymbolType symbol = PointSymbolType.Cross)
        {
            this.symbol = PointSymbolType.Cross;
            X = x;
            Y = y;
            Weight = 0;
            this.symbol = symbol;
        }

        public PointContour(float x, float y, float weight, PointSymbolType symbol = PointSymbolType.Cross)
        {
            this.symbol = PointSymbolType.Cross;
            X = x;
            Y = y;
            Weight = weight;
            this.symbol = symbol;
        }

        /// <summary>
        /// The copy keeps position, weight and symbol.
        /// </summary>
        public PointContour(PointContour Point)
        {
            symbol = Point.symbol;
            X = Point.X;
            Y = Point.Y;
            Weight = Point.Weight;
        }

        public PointContour(PointF Point)
        {
            symbol = PointSymbolType.Cross;
            X = Point.X;
            Y = Point.Y;
            Weight = 0;
        }

        public PointContour(Point Point)
        {
            symbol = PointSymbolType.Cross;
            X = Point.X;
            Y = Point.Y;
            Weight = 0;
        }

        public void Initialize(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override void Move(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }

        public override void MoveTo(float dx, float dy)
        {
            X = dx;
            Y = dy;
        }

        public override object Clone()
        {
            return new PointContour(this);
        }

        public override string ToString()
        {
            return "Point";
        }

        public Point ToPoint
        {
            get
            {
                // Casting truncates toward zero, so (2.7, -1.5) becomes (2, -1).
                return new Point((int)X, (int)Y);
            }
        }

        public PointF ToPointF
        {
            get
            {
                return new PointF(X, Y);
            }
        }

        public Vector3D ToVector3D
        {
            get
            {
                return new Vector3D(X, Y, 0);
            }
        }

        public Vector3 ToVector3
        {
            get
            {
                return new Vector3(X, Y, 0);
            }
        }

        internal static void OnSetCrossHair(ImageBox c)
        {
            if (c.Image != null)
            {
                PointF point = c.ImagePosition;
                PointContour _pc = new PointContour(point.X, point.Y, PointSymbolType.Cross);
                c.Roi.Add(_pc);
                // The newest item is read back as the last entry and given the ROI's default
                // colour.
                c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;
            }
        }

        internal static void DragPoint(ImageBox c, int i)
        {
            PointF point = c.ImagePosition;
            PointF ptMove = c.panStartPosition;
            // The shift is the cursor travel since the previous step. With panStartPosition at
            // (10, 10) and the cursor at (13, 12), the item moves by (3, 2).
            c.Roi.Items[i].Shape.Move(point.X - ptMove.X, point.Y - ptMove.Y);
            ptMove.X = point.X;
            ptMove.Y = point.Y;
            // PointF is a struct, so the updated copy must be written back. Otherwise each step
            // would apply the full travel again from the original start.
            c.panStartPosition = ptMove;
            c.Invalidate();
            c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
        }

        /// <summary>
        /// Sets the hit position for item i; isChanged is set only when the item is editable and is never
        /// cleared here.
        /// </summary>
        internal static bool HitTestPoint(ImageBox c, int i, PointF point, ref bool isChanged)
        {
            c
              .Roi.Items[i].EditObj.Index = c
                                 .Roi.HitTestContour(i, 
                                                       point);
            if (c.Roi.Items[i].IsEditable())
            {
                c.Cursor = Cursors.SizeAll;
                isChanged = true;
            }
            else
            {
                // An item that is not editable is returned to the ROI's default colour.
                c
                  .Roi.Items[i].EditObj.color = c.Roi.DefaultColor;
            }

            return c.Roi.Items[i].IsEditable();
        }

        public static PointContour operator +(PointContour left, PointContour right)
        {
            return Add(left, right);
        }

        public static PointContour operator -(PointContour left, PointContour right)
        {
            return Subtract(left, right);
        }

        public static PointContour operator +(PointContour pt, SizeF sz)
        {
            return Add(pt, sz);
        }

        public static PointContour operator -(PointContour pt, SizeF sz)
        {
            return Subtract(pt, sz);
        }

        public static bool operator ==(PointContour left, PointContour right)
        {
            // When both sides are null, every comparison is null == null, so the result is true;
            // when only one side is null, the result is false. Weight is not compared here, unlike
            // in Equals, so two points can be == yet not Equals.
            return left?.X == right?.X && left?.Y == right?.Y;
        }

        public static bool operator !=(PointContour left, PointContour right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            PointContour _pt = obj as PointContour;
            if ((object)_pt == null)
            {
                return false;
            }
            // The exact-type check keeps an instance of a derived class from matching a plain
            // PointContour with the same values.
            return (_pt.X == X) && (_pt.Y == Y) && (_pt.Weight == Weight) && _pt.GetType().Equals(GetType());
        }

        public override int GetHashCode()
        {
            // Points that are Equals share X, Y and Weight, so they get the same hash. For
            // example, (2, 3) with weight 0.5 gives (int)3.0 = 3, and any point with weight 0
            // gives 0.
            return (int)(X * Y * Weight);
        }

        public static PointContour Add(PointContour left, PointContour right)
        {
            // The result is a new Cross point with weight 0, so the operands' weight and symbol
            // are not carried over.
            return new PointContour(left.X + right.X, left.Y + right.Y);
        }

        public static PointContour Subtract(PointContour left, PointContour right)
        {
            return new PointContour(left.X - right.X, left.Y - right.Y);
        }

        public static PointContour Add(PointContour pt, SizeF sz)
        {
            return new PointContour(pt.X + sz.Width, pt.Y + sz.Height);
        }

        public static PointContour Subtract(PointContour pt, SizeF sz)
        {
            return new PointContour(pt.X - sz.Width, pt.Y - sz.Height);
        }
    }
}
