using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    #region Structure RectangleContour
    /// <summary>
    ///    
    /// Extremely minimum value: Left, Right, Top, Bottom (read-only).
    /// minimum value: Center.X,Center.Y. 
    /// Width >= 0, Height >= 0(Width and Height cannot be negative).
    /// 
    /// </summary>
    [Serializable]
    public sealed class RectangleContour : Shape
    {
        #region Internal Variable Definitions
        /// <summary>
        ///  Rectangle Center Point
        ///     Center.X :x Coordinate Value
        ///     Center.Y :y Coordinates Value
        /// </summary>
        public PointContour Center;
        /// <summary>
        ///  Rectangular width
        /// </summary>
        public float Width;
        /// <summary>
        /// Matrix height
        /// </summary>
        public float Height;

        #endregion

        #region Public method
        /// <summary>
        /// Constructor to create a new rectangle.
        /// </summary>
        public RectangleContour()
        {
            // Center is the stored reference point, and Left, Right, Top and Bottom are derived
            // from it. Every constructor therefore converts corner input into a centre.
            Center = new PointContour();
            Width = 0;
            Height = 0;
            Center.X = 0f;
            Center.Y = 0f;
        }
        /// <summary>
        /// new rectangle
        /// </summary>
        /// <param name="Rectangle"></param>
        public RectangleContour(RectangleContour Rectangle)
        {

            // A new PointContour is made so the copy does not share its Center with the source;
            // moving one leaves the other alone. Clone relies on this.
            Center = new PointContour();
            Width = Rectangle.Width;
            Height = Rectangle.Height;
            Center.X = Rectangle.Center.X;
            Center.Y = Rectangle.Center.Y;
        }
        /// <summary>
        /// Constructor that specifies the rectangular outer coordinates (upper left corner) and rectangular size.
        /// </summary>
        /// <param name="Location">Vertex coordinates of the rectangle</param>
        /// <param name="Size">Size of rectangle</param>
        public RectangleContour(Point Location, Size Size)
        {

            Center = new PointContour();
            Width = Size.Width;
            Height = Size.Height;
            // Dividing by 2f keeps the half pixel of an odd int size. For example, width 5 at X 10
            // gives a centre of 12.5, not 12.
            Center.X = Location.X + Size.Width / 2f;
            Center.Y = Location.Y + Size.Height / 2f;
        }

        /// <summary>
        /// Specifies the rectangle center point and the rectangular size.
        /// </summary>
        /// <param name="center">Rectangle Center Point</param>
        /// <param name="width">Rectangular width</param>
        /// <param name="height">Matrix height</param>
        public RectangleContour(PointContour center, float width, float height)
        {

            Center = new PointContour();
            Width = width;
            Height = height;
            Center.X = center.X;
            Center.Y = center.Y;
        }

        /// <summary>
        /// Specifies the rectangular wraparound (top left corner, x, y coordinates) and the rectangular size.
        /// </summary>
        /// <param name="x">Rectangle left x</param>
        /// <param name="y">Rectangle top y</param>
        /// <param name="width">Rectangular width</param>
        /// <param name="height">Matrix height</param>
        public RectangleContour(float x, float y, float width, float height)
        {

            Center = new PointContour();
            Width = width;
            Height = height;
            // Corner to centre: x 10 with width 30 gives Center.X 25.
            Center.X = x + width / 2;
            Center.Y = y + height / 2;
        }
        

        /// <summary>
        /// Rectangular left boundary (read-only)
        /// </summary>
        public float Left
        {
            get
            {
                // Width 20 at Center.X 50 gives Left 40 and Right 60. A negative Width would make
                // Left greater than Right.
                return Center.X - Width / 2;
            }
        }
        /// <summary>
        /// The right border of the rectangle (read-only)
        /// </summary>
        public float Right
        {
            get
            {
                return Center.X + Width / 2;
            }
        }
        /// <summary>
        /// Rectangular upper edge (read-only)
        /// </summary>
        public float Top
        {
            get
            {
                return Center.Y - Height / 2;
            }
        }
        /// <summary>
        /// The lower edge of the rectangle (read-only)
        /// </summary>
        public float Bottom
        {
            get
            {
                return Center.Y + Height / 2;
            }
        }


        public enum PosType
        {
            None,
            LeftUp,
            RightUp,
            RightDown,
            LeftDown,
            Center,
            TopEdge,
            RightEdge,
            BottomEdge,
            LeftEdge

        }
        /// <summary>
        /// Rectangular vertex coordinates
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        public PointContour Point(PosType Type)
        {
            PointContour p = new PointContour();
            switch (Type)
            {
                case PosType.LeftUp:
                    p.X = Left;
                    p.Y = Top;
                    break;
                case PosType.RightUp:
                    p.X = Right;
                    p.Y = Top;
                    break;
                case PosType.RightDown:
                    p.X = Right;
                    p.Y = Bottom;
                    break;
                case PosType.LeftDown:
                    p.X = Left;
                    p.Y = Bottom;
                    break;
                default:
                    break;
            }
            return p;
        }
        /// <summary>
        /// Rectangular point
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        public LineContour Line(PosType Type)
        {
            LineContour lc = new LineContour();
            switch (Type)
            {
                case PosType.TopEdge:
                    lc.Start = Point(PosType.LeftUp);
                    lc.End = Point(PosType.RightUp);
                    break;
                case PosType.RightEdge:
                    lc.Start = Point(PosType.RightUp);
                    lc.End = Point(PosType.RightDown);
                    break;
                case PosType.BottomEdge:
                    lc.Start = Point(PosType.LeftDown);
                    lc.End = Point(PosType.RightDown);
                    break;
                case PosType.LeftEdge:
                    lc.Start = Point(PosType.LeftUp);
                    lc.End = Point(PosType.LeftDown);
                    break;
                default:
                    break;
            }
            return lc;
        }


        /// <summary>
        /// Extremely minimum value: Left, Right, Top, Bottom (read-only)
        /// </summary>
        public Rectangle ToRectangle
        {
            // Each int cast truncates toward zero separately. Left 10.7 and Width 5.9 give X 10
            // and width 5, so the result can lose nearly a pixel at each end.
            get { return new Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height); }
        }
        /// <summary>
        /// Extremely minimum value: Left, Right, Top, Bottom (read-only).
        /// </summary>
        public RectangleF ToRectangleF
        {
            get { return new RectangleF(this.Left, this.Top, this.Width, this.Height); }
        }

        /// <summary>
        /// The rectangle moves dx, dy in the x and y directions, respectively.
        /// </summary>
        /// <param name="dx">Move in x direction</param>
        /// <param name="dy">Move in y direction</param>
        public override void Move(float dx, float dy)
        {
            // Only Center moves. The size stays the same, and the edges follow because they are
            // derived.
            Center.X += dx;
            Center.Y += dy;
        }
        /// <summary>
        /// Move the rectangle to the specified location
        /// </summary>
        /// <param name="dx">Move target x</param>
        /// <param name="dy">Move target y</param>
        public override void MoveTo(float dx, float dy)
        {
            // MoveTo places the centre at the given point, not the top-left corner.
            Center.X = dx;
            Center.Y = dy;
        }

        /// <summary>
        /// copy rectangle
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new RectangleContour(this);
        }

        /// <summary>
        /// Gets the outer rectangle of the rectangle.
        /// </summary>
        /// <returns>Rectangle outer rectangle</returns>
        public RectangleF GetBoundingRectangle()
        {
            RectangleF rF = new RectangleF();
            // This gives the same result as ToRectangleF.
            rF.X = Center.X - Width / 2;
            rF.Y = Center.Y - Height / 2;
            rF.Width = Width;
            rF.Height = Height;

            return rF;
        }
        /// <summary>
        /// Returns the x, y, Width, and Height converted to strings.
        /// </summary>
        /// <returns>Rectangle converted to string</returns>
        public override string ToString()
        {
            return "x=" + Center.X + ",y=" + Center.Y + ",w=" + Width + ",h=" + Height;
        }

        #endregion

        /// <summary>
        /// Left mouse button start event
        /// </summary>
        /// <param name="c">ImageBox</param>
        internal static void BeginRectangleCreation(ImageBox c)
        {
            // Creation starts only when an image is loaded and no other creation is in progress.
            // Roi.isDirty marks a creation in progress until EndRectangleCreation clears it.
            if (c.Image != null && !c.Roi.isDirty)
            {
                var p = c.ImagePosition;
                // pointBuffer holds the anchor, which is the click point that stays fixed while
                // ResizeDrawingRectangle follows the mouse.
                c.Roi.pointBuffer.X = p.X;
                c.Roi.pointBuffer.Y = p.Y;

                // The rectangle starts at zero size on the anchor. EndRectangleCreation drops it
                // if the mouse never enlarged it.
                RectangleContour node = new RectangleContour(c.Roi.pointBuffer.X, c.Roi.pointBuffer.Y, 0, 0);
                c.Roi.Add(node);
                c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;

                // The item flag lets ResizeDrawingRectangle find the rectangle being drawn. The
                // new item is last in the list, which EndRectangleCreation relies on.
                c.Roi.Items[c.Roi.Count - 1].isDirty = true;
                c.Roi.isDirty = true;
            }


        }
        /// <summary>
        /// Set the fixed anchor point opposite the operated area of the rectangle
        /// </summary>

        internal static void SyncRoiPointToEdit(ImageBox c, int n)
        {
            RectangleContour a = (RectangleContour)c.Roi.Items[n].EditObj.obj;
            // The anchor is the corner or edge opposite the grabbed handle. It stays fixed while
            // ResizeRectangleByHandle moves the other side.
            switch ((RectangleContour.PosType)c.Roi.Items[n].EditObj.Index)
            {
                case RectangleContour.PosType.LeftUp: //Operational area LeftUp
                    c.Roi.pointBuffer.X = a.Right;
                    c.Roi.pointBuffer.Y = a.Bottom;
                    break;
                case RectangleContour.PosType.RightUp: //Operational area RightUp
                    c.Roi.pointBuffer.X = a.Left;
                    c.Roi.pointBuffer.Y = a.Bottom;
                    break;
                case RectangleContour.PosType.RightDown: //Operational area RightDown
                    c.Roi.pointBuffer.X = a.Left;
                    c.Roi.pointBuffer.Y = a.Top;
                    break;
                case RectangleContour.PosType.LeftDown: //Operational area LeftDown
                    c.Roi.pointBuffer.X = a.Right;
                    c.Roi.pointBuffer.Y = a.Top;
                    break;
                case RectangleContour.PosType.Center:   //Operational area Center
                    c.Roi.pointBuffer.X = a.Center.X;
                    c.Roi.pointBuffer.Y = a.Center.Y;
                    break;
                // Edges set only the coordinate across the edge; the other coordinate keeps an
                // earlier value. The edge cases in ResizeRectangleByHandle read only the
                // coordinate that was set.
                case RectangleContour.PosType.TopEdge: //Operational area Top
                    c.Roi.pointBuffer.Y = a.Bottom;
                    break;
                case RectangleContour.PosType.RightEdge: //Operational area Right
                    c.Roi.pointBuffer.X = a.Left;

                    break;
                case RectangleContour.PosType.BottomEdge: //Operational area Bottom
                    c.Roi.pointBuffer.Y = a.Top;
                    break;
                case RectangleContour.PosType.LeftEdge: //Operational area Left
                    c.Roi.pointBuffer.X = a.Right;

                    break;
                default:
                    break;
            }

        }

        internal static void EndRectangleCreation(ImageBox c)
        {
            // This only ends a creation started by BeginRectangleCreation, and it takes the last
            // item to be the one created.
            if (c.Image != null && c.Roi.isDirty)
            {
                c.Roi.Items[c.Roi.Count - 1].isDirty = false;

                RectangleContour RectTmp = (RectangleContour)c.Roi.Items[c.Roi.Count - 1].Shape;
                // A zero width or height, such as from a click without a drag, removes the
                // rectangle instead of keeping an empty one.
                if (RectTmp.Width == 0 || RectTmp.Height == 0)
                {
                    c.Roi.Items.RemoveAt(c.Roi.Count - 1);
                }

                // The flag is cleared even when the item was removed, so the next press can start
                // a new rectangle.
                c.Roi.isDirty = false;
            }

        }

        /// <summary>
        /// Resize the rectangle being drawn to follow the mouse.
        /// </summary>
        internal static void ResizeDrawingRectangle(ImageBox c)
        {
            var p = c.ImagePosition;
            // Only the first dirty item is handled. The break stops the search on that item, and
            // also stops it when a dirty item is not a rectangle.
            for (int n = 0; n < c.Roi.Count; n++)
            {
                if (c.Roi.Items[n].isDirty)
                {
                    if (c.Roi.Items[n].Type != Emgu.CV.UI.ROI.Contour.ContourType.Rectangle)
                    {
                        break;
                    }
                    RectangleContour a = (RectangleContour)c.Roi.Items[n].EditObj.obj;
                    //The width is the horizontal distance between the mouse and the left mouse click point.
                    a.Width = Math.Abs(p.X - c.Roi.pointBuffer.X);

                    // The centre lies halfway between the anchor and the mouse, on whichever side
                    // the mouse is. For example, anchor 10 and mouse 4 give width 6 and Center.X
                    // 7.
                    if (p.X >= c.Roi.pointBuffer.X)
                    {//If the mouse is to the right of the left mouse click, the horizontal coordinates of the center of the center of the rectangle are left mouse + wide / 2;
                        a.Center.X = c.Roi.pointBuffer.X + a.Width / 2;

                    }
                    else
                    {
                        a.Center.X = p.X + a.Width / 2;
                    }



                    //The height is the vertical distance between the mouse and the left mouse click point.
                    a.Height = Math.Abs(p.Y - c.Roi.pointBuffer.Y);

                    if (p.Y >= c.Roi.pointBuffer.Y)
                    {//If the mouse is within a range from the left mouse to the bottom, the y-coordinate of the rectangle center is left mouse y + height / 2;
                        a.Center.Y = c.Roi.pointBuffer.Y + a.Height / 2;

                    }
                    else
                    {
                        a.Center.Y = p.Y + a.Height / 2;
                    }

                    // Change is raised once per mouse event, for the single rectangle being drawn.
                    c.RaiseRoiChanged(c.Roi.Items[n],
                        Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    break;
                }
            }


        }

        /// <summary>
        /// Mouse Defined rectangle adjust the coordinates
        /// </summary>
        /// <param name="c">ImageBox</param>
        /// <param name="n">Element Index</param>
        internal static void ResizeRectangleByHandle(ImageBox c, int n)
        {
            RectangleContour a = (RectangleContour)c.Roi.Items[n].EditObj.obj;
            var p = c.ImagePosition;

            // Only p1's coordinates are used here.
            PointContour p1 = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
            float w = 0, h = 0;
            bool isleft = false, istop = false;

            switch ((RectangleContour.PosType)c.Roi.Items[n].EditObj.Index)
            {
                case RectangleContour.PosType.LeftUp: //Operational area LeftUp
                    // When the mouse crosses the anchor, the handle becomes the mirrored corner
                    // and nothing is resized in this event. The next event resizes with the new
                    // handle, so Width and Height never go negative. A mouse exactly on the anchor
                    // does not flip and gives a zero size.
                    if (p1.X > c.Roi.pointBuffer.X) { isleft = true; }//Avoid negative definitions
                    if (p1.Y > c.Roi.pointBuffer.Y) { istop = true; }//Avoid negative definitions
                    if (isleft && istop)//opposite
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightDown;
                    }
                    else if (isleft)//Right left and right
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightUp;
                    }
                    else if (istop)//Left up and right down
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftDown;
                    }
                    else//normal
                    {
                        // The centre is the midpoint of the mouse and the anchor. Anchor (100, 80)
                        // and mouse (40, 20) give w = -60 and h = -60, a 60 by 60 size, and centre
                        // (70, 50).
                        w = p1.X - c.Roi.pointBuffer.X;
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Width = Math.Abs(w);
                        a.Height = Math.Abs(h);
                        a.Center.X = p1.X - w / 2;
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.RightUp: //Operational area RightUp
                    if (p1.X < c.Roi.pointBuffer.X) { isleft = true; }//Avoid negative definitions
                    if (p1.Y > c.Roi.pointBuffer.Y) { istop = true; }//Avoid negative definitions
                    if (isleft && istop)//opposite
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftDown;
                    }
                    else if (isleft)//Right left and right
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftUp;
                    }
                    else if (istop)//Right down and left up
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightDown;
                    }
                    else//normal
                    {
                        w = p1.X - c.Roi.pointBuffer.X;
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Width = Math.Abs(w);
                        a.Height = Math.Abs(h);
                        a.Center.X = p1.X - w / 2;
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.RightDown: //Operational area RightDown
                    if (p1.X < c.Roi.pointBuffer.X) { isleft = true; }//Avoid negative definitions
                    if (p1.Y < c.Roi.pointBuffer.Y) { istop = true; }//Avoid negative definitions
                    if (isleft && istop)//opposite
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftUp;
                    }
                    else if (isleft)//Right left and right
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftDown;
                    }
                    else if (istop)//Right up and left down
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightUp;
                    }
                    else//normal
                    {
                        w = p1.X - c.Roi.pointBuffer.X;
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Width = Math.Abs(w);
                        a.Height = Math.Abs(h);
                        a.Center.X = p1.X - w / 2;
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.LeftDown: //Operational area LeftDown
                    if (p1.X > c.Roi.pointBuffer.X) { isleft = true; }//Avoid negative definitions
                    if (p1.Y < c.Roi.pointBuffer.Y) { istop = true; }//Avoid negative definitions
                    if (isleft && istop)//opposite
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightUp;
                    }
                    else if (isleft)//Right left and right
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightDown;
                    }
                    else if (istop)//Right down and left up
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftUp;
                    }
                    else//normal
                    {
                        w = p1.X - c.Roi.pointBuffer.X;
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Width = Math.Abs(w);
                        a.Height = Math.Abs(h);
                        a.Center.X = p1.X - w / 2;
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.Center:   //Operational area Center
                    // The centre is set to the mouse itself, not moved by an offset, so the
                    // rectangle jumps to centre under the cursor on the first move.
                    c.Roi.Items[n].Shape.MoveTo(p1.X, p1.Y);
                    c.RaiseRoiChanged(c.Roi.Items[n],
                        Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    break;
                case RectangleContour.PosType.TopEdge: //Operational area Top
                    // Edge drags change only one axis. Crossing the anchor flips to the opposite
                    // edge in the same way as the corners.
                    if (p1.Y > c.Roi.pointBuffer.Y) { istop = true; }
                    if (istop)
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.BottomEdge;
                    }
                    else
                    {
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Height = Math.Abs(h);
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }

                    break;
                case RectangleContour.PosType.RightEdge: //Operational area Right
                    if (p1.X < c.Roi.pointBuffer.X) { isleft = true; }
                    if (isleft)
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.LeftEdge;
                    }
                    else
                    {
                        w = p1.X - c.Roi.pointBuffer.X;
                        a.Width = Math.Abs(w);
                        a.Center.X = p1.X - w / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.BottomEdge: //Operational area Bottom
                    if (p1.Y < c.Roi.pointBuffer.Y) { istop = true; }//Avoid negative definitions
                    if (istop)
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.TopEdge;
                    }
                    else
                    {
                        h = p1.Y - c.Roi.pointBuffer.Y;
                        a.Height = Math.Abs(h);
                        a.Center.Y = p1.Y - h / 2;
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                case RectangleContour.PosType.LeftEdge: //Operational area Left
                    if (p1.X > c.Roi.pointBuffer.X) { isleft = true; }
                    // Unlike the other edges, the width is updated before the flip check, so the
                    // crossing event already resizes. Change is raised only when no flip happens.
                    w = p1.X - c.Roi.pointBuffer.X;
                    a.Width = Math.Abs(w);
                    a.Center.X = p1.X - w / 2;
                    if (isleft)
                    {
                        c.Roi.Items[n].EditObj.Index = (Int32)RectangleContour.PosType.RightEdge;
                    }
                    else
                    {
                        c.RaiseRoiChanged(c.Roi.Items[n],
                            Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    }
                    break;
                default:
                    break;
            }


        }


        /// <summary>
        /// Define the mouse to determine the position of the mouse in the rectangle to determine
        /// </summary>
        /// <param name="n">Element Index</param>
        /// <param name="p">Mouse Point </param>
        internal static bool UpdateRectangleCursor(ImageBox c, int n, PointF p, ref Boolean isChanged)
        {

            // The hit index is stored in EditObj.Index, which ResizeRectangleByHandle and
            // SyncRoiPointToEdit later read as a PosType.
            c.Roi.Items[n].EditObj.Index = c.Roi.HitTestContour(n, p);
            switch ((RectangleContour.PosType)c.Roi.Items[n].EditObj.Index)
            {
                // All four corners share the Cross cursor. Top and bottom edges use HSplit, and
                // left and right edges use VSplit.
                case RectangleContour.PosType.LeftUp: //Operational area LeftUp
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.RightUp: //Operational area RightUp
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.RightDown: //Operational area RightDown
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.LeftDown: //Operational area LeftDown
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.Center:   //Operational area Center
                    c.Cursor = Cursors.SizeAll;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.TopEdge: //Operational area Top
                    c.Cursor = Cursors.HSplit;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.RightEdge: //Operational area Right
                    c.Cursor = Cursors.VSplit;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.BottomEdge: //Operational area Bottom
                    c.Cursor = Cursors.HSplit;
                    isChanged = true;
                    break;
                case RectangleContour.PosType.LeftEdge: //Operational area Left
                    c.Cursor = Cursors.VSplit;
                    isChanged = true;
                    break;
                default:

                    break;
            }
            // Editability is returned whatever was hit. isChanged is set only when a handle gave a
            // cursor.
            return c.Roi.Items[n].IsEditable();

        }

    }

    #endregion
}
