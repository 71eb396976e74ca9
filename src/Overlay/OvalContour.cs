/*
 * Models an axis-aligned ellipse by its center and full width and height, and supplies the static
 * mouse-handling steps an ImageBox uses to draw and edit ovals in its Roi collection. StartDrawing
 * adds a zero-size oval anchored at the pointer, UpdateDrawnOval stretches it between that anchor
 * and the current pointer, and FinishDrawing discards it if either side stayed zero. For editing,
 * SetHandleCursor records which handle the pointer hits, SyncRoiHandle copies that handle's
 * position into pointBuffer, and ResizeOvalByHandle moves or resizes from the pointer. The Roi's
 * isDirty flag and pointBuffer carry state between these calls.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    [Serializable()]
    public sealed class OvalContour : Shape
    {
        /// <summary>
        /// Names handle positions on the oval; Index values are cast straight to this enum, so
        /// declaration order (None is 0) fixes which integer means which handle. The corner values
        /// are only read by Point; the editing methods act on Center and the four edge points.
        /// </summary>
        public enum PosType
        {
            None,
            Center,      //The center point of the contour
            LeftUp,      //The point of rectangle
            RightUp,     //The point of rectangle
            RightDown,   //The point of rectangle
            LeftDown,    //The point of rectangle
            Left,        //left point of oval
            Right,       //right point of oval
            Top,         //top point of oval
            Bottom       //bottom point of oval
        }

        /// <summary>
        /// Full extent along x, not a semi-axis; Left, Point and the perimeter code all halve it.
        /// </summary>
        public float Width;
        public float Height;
        /// <summary>
        /// Created by every constructor, so it is non-null after construction; Move, MoveTo and the
        /// editing methods mutate it in place.
        /// </summary>
        public PointContour Center;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OvalContour() : base()
        {
            this.Center = new Emgu.CV.UI.Overlay.PointContour();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OvalContour(float x, float y, float Width, float Height) : base()
        {
            this.Center = new Emgu.CV.UI.Overlay.PointContour();
            this.Center.X = x;
            this.Center.Y = y;
            this.Width = Width;
            this.Height = Height;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OvalContour(RectangleF Rect) : base()
        {
            this.Center = new Emgu.CV.UI.Overlay.PointContour();
            // Converts the rectangle's top-left corner to a center: Rect (10, 20, 40, 30) gives
            // center (30, 35), width 40, height 30.
            this.Center.X = Rect.X + Rect.Width / 2;
            this.Center.Y = Rect.Y + Rect.Height / 2;
            this.Width = Rect.Width;
            this.Height = Rect.Height;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OvalContour(PointContour Point, float Width, float Height) : base()
        {
            this.Center = new Emgu.CV.UI.Overlay.PointContour();
            this.Center.X = Point.X;
            this.Center.Y = Point.Y;
            this.Width = Width;
            this.Height = Height;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OvalContour(OvalContour Oval) : base()
        {
            // Copies coordinates into a new PointContour instead of sharing Oval.Center, so moving
            // the copy leaves the source in place; Clone relies on this.
            this.Center = new Emgu.CV.UI.Overlay.PointContour();
            this.Center.X = Oval.Center.X;
            this.Center.Y = Oval.Center.Y;
            this.Width = Oval.Width;
            this.Height = Oval.Height;
        }

        /// <summary>
        /// Left edge of the bounding box: center x 30 with width 40 gives 10.
        /// </summary>
        public float Left
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.Center.X - this.Width / 2;
            }
        }

        public float Top
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.Center.Y - this.Height / 2;
            }
        }

        /// <summary>
        /// Perimeter of the ellipse. Equal axes take the exact circle formula, which also returns 0
        /// for a zero-size oval before any division is reached; width and height 10 give 10π ≈
        /// 31.42.
        /// </summary>
        public float Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // For a circle
                if (this.Width == this.Height ) return (float)(( this.Width + this.Height ) / 2  * Math.PI);
                // Unequal axes use Ramanujan's approximation below.
                return (float)PerimeterApproximation(this.Width, this.Height);              
            }
        }

        /// <summary>
        /// Builds a fresh point for the requested handle by offsetting the center by half the width
        /// and/or height; None leaves the new PointContour as constructed. Example: center (30,
        /// 35), width 40, height 30 and RightDown give (50, 50).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PointContour Point(PosType Type)
        {
            PointContour TempPos = new PointContour();
            switch (Type)
            {
                case PosType.Center:
                    TempPos.X = this.Center.X;
                    TempPos.Y = this.Center.Y;
                    break;
                case PosType.LeftUp:
                    TempPos.X = this.Center.X - this.Width / 2;
                    TempPos.Y = this.Center.Y - this.Height / 2;
                    break;
                case PosType.RightUp:
                    TempPos.X = this.Center.X + this.Width / 2;
                    TempPos.Y = this.Center.Y - this.Height / 2;
                    break;
                case PosType.RightDown:
                    TempPos.X = this.Center.X + this.Width / 2;
                    TempPos.Y = this.Center.Y + this.Height / 2;
                    break;
                case PosType.LeftDown:
                    TempPos.X = this.Center.X - this.Width / 2;
                    TempPos.Y = this.Center.Y + this.Height / 2;
                    break;
                case PosType.Left:
                    TempPos.X = this.Center.X - this.Width / 2;
                    TempPos.Y = this.Center.Y;
                    break;
                case PosType.Right:
                    TempPos.X = this.Center.X + this.Width / 2;
                    TempPos.Y = this.Center.Y;
                    break;
                case PosType.Top:
                    TempPos.X = this.Center.X;
                    TempPos.Y = this.Center.Y - this.Height / 2;
                    break;
                case PosType.Bottom:
                    TempPos.X = this.Center.X;
                    TempPos.Y = this.Center.Y + this.Height / 2;
                    break;
            }
            return TempPos;
        }

        /// <summary>
        /// Passes the current center and size to a new RectangleContour on every read.
        /// </summary>
        public RectangleContour Rectangle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new Emgu.CV.UI.Overlay.RectangleContour(this.Center, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Overwrites the existing Center's coordinates instead of replacing the object, so anyone
        /// holding Center sees the new values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(float x, float y, float Width, float Height)
        {
            this.Center.X = x;
            this.Center.Y = y;
            this.Width = Width;
            this.Height = Height;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Move(float dx, float dy)
        {
            this.Center.X += dx;
            this.Center.Y += dy;
        }
        /// <summary>
        /// Treats dx and dy as absolute coordinates for the new center, keeping the size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void MoveTo(float dx, float dy)
        {
            this.Center.X = dx;
            this.Center.Y = dy;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            return new Emgu.CV.UI.Overlay.OvalContour(this);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return ResourceText.StringTable.GetString(6092);
        }

        /// <summary>
        /// Runs only when an image is loaded and no drawing is in progress (Roi.isDirty false). The
        /// pointer position becomes the anchor in pointBuffer, which UpdateDrawnOval measures from.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartDrawing(ImageBox imgBox)
        {
            if (imgBox.Image != null && !imgBox.Roi.isDirty)
            {
                PointF pos = imgBox.ImagePosition;
                imgBox.Roi.pointBuffer.X = pos.X;
                imgBox.Roi.pointBuffer.Y = pos.Y;
                OvalContour temp = new Emgu.CV.UI.Overlay.OvalContour(imgBox.Roi.pointBuffer.X, imgBox.Roi.pointBuffer.Y, 0, 0);
                // The oval must be added before the next lines, which address it as the last item
                // (Count - 1).
                imgBox.Roi.Add(temp);
                imgBox.Roi.Items[imgBox.Roi.Count - 1].EditObj.color = imgBox.Roi.DefaultColor;
                imgBox.Roi.Items[imgBox.Roi.Count - 1].isDirty = true;
                // Setting both flags is what lets UpdateDrawnOval find this item and FinishDrawing
                // close it; without them neither acts.
                imgBox.Roi.isDirty = true;
            }
        }
        /// <summary>
        /// Copies the position of the handle chosen by EditObj.Index into pointBuffer; corner
        /// handles and None leave pointBuffer unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SyncRoiHandle(ImageBox imgBox, int i)
        {
            Emgu.CV.UI.Overlay.OvalContour obj = (Emgu.CV.UI.Overlay.OvalContour)imgBox.Roi.Items[i].EditObj.obj;
            switch ((Emgu.CV.UI.Overlay.OvalContour.PosType)imgBox.Roi.Items[i].EditObj.Index)
            {
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Center:
                    {
                        imgBox.Roi.pointBuffer.X = obj.Center.X;
                        imgBox.Roi.pointBuffer.Y = obj.Center.Y;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Left:
                    {
                        imgBox.Roi.pointBuffer.X = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Left).X;
                        imgBox.Roi.pointBuffer.Y = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Left).Y;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Right:
                    {
                        imgBox.Roi.pointBuffer.X = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Right).X;
                        imgBox.Roi.pointBuffer.Y = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Right).Y;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Top:
                    {
                        imgBox.Roi.pointBuffer.X = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Top).X;
                        imgBox.Roi.pointBuffer.Y = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Top).Y;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Bottom:
                    {
                        imgBox.Roi.pointBuffer.X = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Bottom).X;
                        imgBox.Roi.pointBuffer.Y = obj.Point(Emgu.CV.UI.Overlay.OvalContour.PosType.Bottom).Y;
                        break;
                    }
            }
        }
        /// <summary>
        /// Ends a drawing started by StartDrawing, acting only while Roi.isDirty is set. It clears
        /// the item's flag first, then removes the oval if width or height is zero, such as after a
        /// click without a drag, and finally clears the collection flag so a new drawing can start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FinishDrawing(ImageBox imgBox)
        {
            if (imgBox.Image != null && imgBox.Roi.isDirty)
            {
                imgBox.Roi.Items[imgBox.Roi.Count - 1].isDirty = false;
                Emgu.CV.UI.Overlay.OvalContour obj = (Emgu.CV.UI.Overlay.OvalContour)imgBox.Roi.Items[imgBox.Roi.Count - 1].Shape;
                if (obj.Width == 0 | obj.Height == 0)
                {
                    imgBox.Roi.Items.RemoveAt(imgBox.Roi.Count - 1);
                }
                imgBox.Roi.isDirty = false;
            }
        }
        /// <summary>
        /// Only the first dirty item is handled: the loop stops there either way, and a dirty item
        /// that isn't an oval stops it without changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UpdateDrawnOval(ImageBox imgBox)
        {
            for (int i = 0; i < imgBox.Roi.Count; i++)
            {
                if (imgBox.Roi.Items[i].isDirty)
                {
                    if (imgBox.Roi.Items[i].Type != Emgu.CV.UI.ROI.Contour.ContourType.Oval)
                    {
                        break;
                    }
                    {
                        OvalContour Obj = (OvalContour)imgBox.Roi.Items[i].EditObj.obj;
                        PointF pos = imgBox.ImagePosition;
                        // The oval spans the anchor and the pointer in any drag direction: anchor
                        // (10, 20) and pointer (4, 30) give dx -6, dy 10, center (7, 25), width 6,
                        // height 10.
                        float dx = pos.X - imgBox.Roi.pointBuffer.X;
                        float dy = pos.Y - imgBox.Roi.pointBuffer.Y;
                        Obj.Center.X = imgBox.Roi.pointBuffer.X + dx / 2;
                        Obj.Center.Y = imgBox.Roi.pointBuffer.Y + dy / 2;
                        Obj.Width = Math.Abs(dx);
                        Obj.Height = Math.Abs(dy);
                        imgBox.RaiseRoiChanged(imgBox.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Center drags the oval; edge handles resize symmetrically about the fixed center, so the
        /// opposite edge moves too. With center x 50, dragging Left or Right to x 65 or 35 gives
        /// width 30. Corners and None change nothing and raise no event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResizeOvalByHandle(ImageBox imgBox, int i)
        {
            Emgu.CV.UI.Overlay.OvalContour Obj = (Emgu.CV.UI.Overlay.OvalContour)imgBox.Roi.Items[i].EditObj.obj;
            PointF pos = imgBox.ImagePosition;
            switch ((Emgu.CV.UI.Overlay.OvalContour.PosType)imgBox.Roi.Items[i].EditObj.Index)
            {
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Center:
                    {
                        Obj.Center.X = pos.X;
                        Obj.Center.Y = pos.Y;
                        imgBox.RaiseRoiChanged(imgBox.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Left:
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Right:
                    {
                        Obj.Width = Math.Abs(pos.X - Obj.Center.X) * 2;
                        imgBox.RaiseRoiChanged(imgBox.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Top:
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Bottom:
                    {
                        Obj.Height = Math.Abs(pos.Y - Obj.Center.Y) * 2;
                        imgBox.RaiseRoiChanged(imgBox.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
            }
        }
        /// <summary>
        /// Stores the hit-test result in EditObj.Index, which SyncRoiHandle and ResizeOvalByHandle
        /// later read. The cursor is set and isChanged set to true only for Center and the edge
        /// handles; otherwise isChanged keeps the caller's value. The return value is the item's
        /// IsEditable result whatever was hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SetHandleCursor(ImageBox imgBox, int i, PointF pos, ref bool isChanged)
        {
            imgBox.Roi.Items[i].EditObj.Index = imgBox.Roi.HitTestContour(i, pos);
            switch ((Emgu.CV.UI.Overlay.OvalContour.PosType)imgBox.Roi.Items[i].EditObj.Index)
            {
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Center:
                    {
                        imgBox.Cursor = Cursors.SizeAll;
                        isChanged = true;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Left:
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Right:
                    {
                        imgBox.Cursor = Cursors.Cross;
                        isChanged = true;
                        break;
                    }

                case Emgu.CV.UI.Overlay.OvalContour.PosType.Top:
                case Emgu.CV.UI.Overlay.OvalContour.PosType.Bottom:
                    {
                        imgBox.Cursor = Cursors.Cross;
                        isChanged = true;
                        break;
                    }
            }
            return imgBox.Roi.Items[i].IsEditable();
        }
        /// <summary>
        /// Evaluates the approximation with h = (a − b)² / (a + b)²; width 4 and height 2 give a 2,
        /// b 1, h 1/9 and a perimeter of about 9.69.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double PerimeterApproximation(double dblWidth, double dblHeight)
        {
            // Find the semimajor and semiminor axis of the ellipse
            double a = dblWidth / 2;
            double b = dblHeight / 2;

            // For non-negative axes h lies between 0 (circle) and 1 (one axis zero), so 4 − 3h
            // stays at least 1 under the square root.
            var h = Math.Pow((a - b), 2) / Math.Pow((a + b), 2);
            
            return (Math.PI * (a + b) * (1 + 3 * h / (10 + Math.Sqrt(4 - 3 * h))));

        }
    }
}
