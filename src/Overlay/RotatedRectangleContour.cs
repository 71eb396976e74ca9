/*
 * Models a rectangle that can rotate about its center, and drives the mouse editing of that
 * rectangle on an ImageBox overlay. Each instance holds a center, a width, a height and an angle
 * in degrees, and the angle is stored in the center point's Weight. Point and Line use these
 * values to derive the rotated corners, the sides and the offset handle positions. The static
 * methods run the drawing sequence: BeginDrawing adds a zero-size shape, ResizeWhileDrawing
 * stretches it on each mouse step, and EndDrawing finishes it or drops it when a side is zero. For
 * an existing shape, UpdateHoverCursor records the handle under the cursor, SyncRoiWithShape
 * stores what must stay fixed when a drag starts, and DragHandle resizes, rotates or moves the
 * shape on each step. These calls share state through c.Roi.pointBuffer, lineBufferA/B, the
 * isDirty flags and EditObj.Index, so SyncRoiWithShape has to run before DragHandle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV;

namespace Emgu.CV.UI.Overlay
{
    /// <summary>
    /// A rotated rectangle that can be edited in an overlay, described by Center, Width, Height and
    /// Angle in degrees; rotation is always about Center.
    /// </summary>
    [Serializable]
    public sealed class RotatedRectangleContour : Shape
    {
        /// <summary>
        /// Creates an unrotated rectangle of zero size at the origin.
        /// </summary>
        public RotatedRectangleContour()
        {
            Center = new PointContour();
            Width = 0;
            Height = 0;
            // Angle is set only after Center exists, because it writes into Center.Weight.
            Angle = 0;
            Center.X = 0;
            Center.Y = 0;
        }
        /// <summary>
        /// Takes the width, height and center of an axis-aligned RectangleContour and starts with
        /// no rotation.
        /// </summary>
        public RotatedRectangleContour(RectangleContour Rectangle)
        {
            Center = new PointContour();
            Width = Rectangle.Width;
            Height = Rectangle.Height;
            Angle = 0;
            Center.X = Rectangle.Center.X;
            Center.Y = Rectangle.Center.Y;
        }
        /// <summary>
        /// Copy constructor, used by Clone. It builds a new Center and copies X, Y and Angle into
        /// it instead of sharing RotatedRectangle.Center, so moving the copy does not move the
        /// source.
        /// </summary>
        public RotatedRectangleContour(RotatedRectangleContour RotatedRectangle)
        {
            Center = new PointContour();
            Width = RotatedRectangle.Width;
            Height = RotatedRectangle.Height;
            Angle = RotatedRectangle.Angle;
            Center.X = RotatedRectangle.Center.X;
            Center.Y = RotatedRectangle.Center.Y;
        }
        /// <summary>
        /// Copies the X and Y of center into a new Center, so the caller's point is not shared. The
        /// angle is in degrees, and it replaces any Weight that center carried.
        /// </summary>
        public RotatedRectangleContour(PointContour center, float width, float height,float angle)
        {
            Center = new PointContour();
            Width = width;
            Height = height;
            Angle = angle;
            Center.X = center.X;
            Center.Y = center.Y;
        }
        /// <summary>
        /// Rotation in degrees, kept in Center.Weight rather than in a field of its own. Move and
        /// MoveTo change only X and Y, so they keep the angle. Any code that rebuilds Center must
        /// carry Weight over, or the angle is lost.
        /// </summary>
        public float Angle
        {
            get
            {
                return Center.Weight;
            }
            set
            {
                Center.Weight = value;
            }
        }
        /// <summary>
        /// Center of the rectangle; its Weight also serves as the angle.
        /// </summary>
        public PointContour Center;
        /// <summary>
        /// Full extent along the rotated x axis, in image coordinates; Point works with half of it.
        /// </summary>
        public float Width;
        /// <summary>
        /// Full extent along the rotated y axis; Point works with half of it.
        /// </summary>
        public float Height;
        /// <summary>
        /// Names each part of the shape that can be hit or dragged: four corners, four rotation
        /// handles placed outside the sides, four sides, and WidthEdge/HeightEdge, the lines
        /// through the center that act as move handles. The values are stored as int in
        /// EditObj.Index and cast back, so the order of the members matters.
        /// </summary>
        public enum PosType
        {
            /// <summary>
            /// No part is hit; Point and Line have no case for it and return a default object.
            /// </summary>
            None,
            LeftUp,
            RightUp,
            RightDown,
            LeftDown,
            WidthLeft,
            WidthRight,
            HeightUp,
            HeightDown,
            TopEdge,
            RightEdge,
            BottomEdge,
            LeftEdge,
            WidthEdge,
            HeightEdge,
        }

        /// <summary>
        /// Returns the image position of a corner or rotation handle, rotated by Angle about
        /// Center, with Weight carrying the angle. zoom affects only the rotation handles. The side
        /// and move values match no case and return a new PointContour as constructed.
        /// </summary>
        public PointContour Point(PosType Type, float zoom = 1)
        {
            PointContour Pt = new PointContour();

            switch (Type)
            {
                case PosType.LeftUp:
                    {
                        // The corner's offset from the center before rotation; in this enum,
                        // negative y is the Up side.
                        PointContour Vector = new PointContour
                        {
                            X  = -Width / 2,
                            Y = -Height / 2
                        };                

                        // Angle1 is the direction of the offset and R is its length, half the
                        // diagonal. Adding Angle, converted from degrees to radians, rotates the
                        // corner about Center. Example: Width 40, Height 30 and Angle 0 give R 25,
                        // and with Angle1 as the direction of (-20,-15), the corner lands at
                        // Center + (-20,-15).
                        double Angle1 = Main.Angle(Vector);
                        Vector.X = Vector.X + Center.X;
                        Vector.Y = Vector.Y + Center.Y;
                        // Vector is shifted by Center only so that GetDistance can measure from
                        // Center; the result equals the length of the offset.
                        float R = (float)Main.GetDistance(Center, Vector);
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                // Same rotation as LeftUp, applied to the offset (+Width/2, -Height/2).
                case PosType.RightUp:
                    {
                        PointContour Vector = new PointContour
                        {
                            X = Width / 2,
                            Y = -Height / 2
                        };

                        double Angle1 = Main.Angle(Vector);
                        Vector.X = Vector.X + Center.X;
                        Vector.Y = Vector.Y + Center.Y;
                        float R = (float)Main.GetDistance(Center, Vector);
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                // Same rotation, applied to the offset (+Width/2, +Height/2).
                case PosType.RightDown:
                    {
                        PointContour Vector = new PointContour
                        {
                            X = Width / 2,
                            Y = Height / 2
                        };

                        double Angle1 = Main.Angle(Vector);
                        Vector.X = Vector.X + Center.X;
                        Vector.Y = Vector.Y + Center.Y;
                        float R = (float)Main.GetDistance(Center, Vector);
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                // Same rotation, applied to the offset (-Width/2, +Height/2).
                case PosType.LeftDown:
                    {
                        PointContour Vector = new PointContour
                        {
                            X = -Width / 2,
                            Y = Height / 2
                        };

                        double Angle1 = Main.Angle(Vector);
                        Vector.X = Vector.X + Center.X;
                        Vector.Y = Vector.Y + Center.Y;
                        float R = (float)Main.GetDistance(Center, Vector);
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                case PosType.WidthLeft:
                    {
                        // The handle sits 15/zoom units beyond the left side, along the rotated
                        // width axis, so the gap in image units shrinks as zoom grows. At zoom 2
                        // and Width 40, the handle is 20 + 7.5 = 27.5 units from Center.
                        float R = Width / 2 + 15 / zoom;
                        // Main.Angle of (-R, 0) gives the leftward base direction, which Angle
                        // then rotates.
                        double Angle1 = Main.Angle(new PointContour
                        {
                            X = -R,
                            Y = 0
                        });
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                case PosType.WidthRight:
                    {
                        // Mirror of WidthLeft: the base direction is that of (R, 0), on the axis
                        // itself.
                        float R = Width / 2 + 15 / zoom;
                        double Angle1 = Main.Angle(new PointContour
                        {
                            X = R,
                            Y = 0
                        });
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                case PosType.HeightUp:
                    {
                        // The upper handle uses a 30/zoom gap, twice the gap of the other three
                        // handles, so it stands further out above the top side.
                        float R = Height / 2 + 30 / zoom;
                        double Angle1 = Main.Angle(new PointContour
                        {
                            X = 0,
                            Y = -R
                        });
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
                case PosType.HeightDown:
                    {
                        // The lower handle uses a 15/zoom gap, like the width handles.
                        float R = Height / 2 + 15 / zoom;
                        double Angle1 = Main.Angle(new PointContour
                        {
                            X = 0,
                            Y = R
                        });
                        Pt.X = Center.X + R * (float)Math.Cos(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Y = Center.Y + R * (float)Math.Sin(Angle1 + ((Angle / (180 / Math.PI))));
                        Pt.Weight = Center.Weight;
                    }
                    break;
            }
            return Pt;
        }

        /// <summary>
        /// Returns a side of the rectangle, or a move line, as a LineContour built from Point. The
        /// start-to-end order sets the direction of each line, and DragHandle reads
        /// SideForPointToLine signs against these lines. Only WidthEdge and HeightEdge pass zoom
        /// on. Any other Type returns an empty LineContour.
        /// </summary>
        public LineContour Line(PosType Type, float zoom = 1)
        {
            LineContour Ln = new  LineContour();
            switch (Type)
            {
                // The top and bottom sides run from left to right; the left and right sides run
                // from top to bottom.
                case PosType.TopEdge:
                    {
                        Ln.Start = Point(PosType.LeftUp);
                        Ln.End = Point(PosType.RightUp);
                    }
                    break;
                case PosType.RightEdge:
                    {
                        Ln.Start = Point(PosType.RightUp);
                        Ln.End = Point(PosType.RightDown);
                    }
                    break;
                case PosType.BottomEdge:
                    {
                        Ln.Start = Point(PosType.LeftDown);
                        Ln.End = Point(PosType.RightDown);
                    }
                    break;
                case PosType.LeftEdge:
                    {
                        Ln.Start = Point(PosType.LeftUp);
                        Ln.End = Point(PosType.LeftDown);
                    }
                    break;
                // Runs through Center from the left rotation handle to the right one, reaching
                // past both sides.
                case PosType.WidthEdge:
                    {
                        Ln.Start = Point(PosType.WidthLeft, zoom);
                        Ln.End = Point(PosType.WidthRight, zoom);
                    }
                    break;
                // Runs from the lower rotation handle up to the upper one.
                case PosType.HeightEdge:
                    {
                        Ln.Start = Point(PosType.HeightDown, zoom);
                        Ln.End = Point(PosType.HeightUp, zoom);
                    }
                    break;
            }
            return Ln;
        }

        /// <summary>
        /// Shifts the center by an offset; Width, Height and Angle stay as they are.
        /// </summary>
        public override void Move(float dx, float dy)
        {
            Center.X += dx;
            Center.Y += dy;
        }
        /// <summary>
        /// Places the center at an absolute point, whatever the parameter names suggest. After a
        /// resize, DragHandle calls it to put the center where the fixed corner or side requires.
        /// </summary>
        public override void MoveTo(float dx, float dy)
        {
            Center.X = dx;
            Center.Y = dy;
        }
        /// <summary>
        /// Builds an axis-aligned RectangleContour with the same center, Width and Height. Angle is
        /// not applied, so the result is the same whatever the rotation.
        /// </summary>
        public RectangleContour GetBoundingRectangle()
        {
            return new RectangleContour {
                Center = { 
                    X = Center.X,
                    Y = Center.Y
                },
                Width = Width,
                Height = Height
            };
        }


        /// <summary>
        /// Goes through the copy constructor, so the clone gets its own Center.
        /// </summary>
        public override object Clone()
        {
            return new RotatedRectangleContour(this);
        }

        /// <summary>
        /// The display text comes from ResourceText.StringTable rather than from the type name.
        /// </summary>
        public override string ToString()
        {
            return ResourceText.StringTable.GetLangText(6176);
        }

        /// <summary>
        /// Starts a new drawing at the cursor with a zero-size shape. Roi.isDirty blocks a second
        /// start until EndDrawing runs. Roi.pointBuffer becomes the fixed anchor that ResizeWhileDrawing
        /// measures from.
        /// </summary>
        internal static void BeginDrawing(ImageBox c)
        {
            // Does nothing if there is no image, or while a drawing is already in progress.
            if ((c.VisionImage != null) && (c.Roi.isDirty == false))
            {
                PointF cursorPos = c.ImagePosition;
                c.Roi.pointBuffer.X = cursorPos.X;
                c.Roi.pointBuffer.Y = cursorPos.Y;

                // The constructor copies Roi.pointBuffer, so later changes to Roi.pointBuffer leave this shape's
                // center alone.
                RotatedRectangleContour Temp = new RotatedRectangleContour(c.Roi.pointBuffer, 0, 0, 0);
                // The new item is appended, so it is the last one; the following lines and
                // EndDrawing reach it through Count - 1.
                c.Roi.Add(Temp);
                c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;
                // The item's own dirty flag is what ResizeWhileDrawing looks for.
                c.Roi.Items[c.Roi.Count - 1].isDirty = true;
                c.Roi.isDirty = true;
            }
        }
        /// <summary>
        /// Finishes the drawing that BeginDrawing started. It assumes the last item is still the
        /// shape being drawn and clears that item's dirty flag, so ResizeWhileDrawing stops
        /// resizing it. Clearing Roi.isDirty at the end lets the next BeginDrawing start.
        /// </summary>
        internal static void EndDrawing(ImageBox c)
        {
            if ((c.VisionImage != null) && (c.Roi.isDirty == true))
            {
                c.Roi.Items[c.Roi.Count - 1].isDirty = false;

                // The cast expects the last item's Shape to be a RotatedRectangleContour; any
                // other type there throws InvalidCastException.
                RotatedRectangleContour Temp = (RotatedRectangleContour)c.Roi.Items[c.Roi.Count - 1].Shape;
                // A zero side means the cursor never left the anchor's row or column. For example,
                // anchor (10,10) and release at (10,40) give Width 0, so the item is removed.
                if ((Temp.Width == 0) || (Temp.Height == 0))
                    c.Roi.Items.RemoveAt(c.Roi.Count - 1);

                c.Roi.isDirty = false;
            }

        }
        /// <summary>
        /// Runs when a drag starts. It records what must stay fixed while the handle moves. For a
        /// corner: the opposite corner goes in Roi.pointBuffer, and the two sides that do not touch the
        /// dragged corner go in Roi.lineBufferA/Roi.lineBufferB. For a side: the opposite side goes in Roi.lineBufferA.
        /// For the move and rotation handles: a reference point. DragHandle relies on these exact
        /// pairings.
        /// </summary>
        internal static void SyncRoiWithShape(ImageBox c, int i)
        {
            // The handle to prepare for was stored in EditObj.Index during hover.
            RotatedRectangleContour Temp = (RotatedRectangleContour)c.Roi.Items[i].EditObj.obj;

            switch ((RotatedRectangleContour.PosType)(c.Roi.Items[i].EditObj.Index))
            {
                case RotatedRectangleContour.PosType.WidthEdge:
                case RotatedRectangleContour.PosType.HeightEdge:
                    // For a move, Roi.pointBuffer starts at the center. DragHandle, however, reads
                    // c.panStartPosition rather than c.Roi.pointBuffer.
                    c.Roi.pointBuffer.X = Temp.Center.X;
                    c.Roi.pointBuffer.Y = Temp.Center.Y;
                    c.Roi.pointBuffer.Weight = Temp.Angle;
                    break;
                case RotatedRectangleContour.PosType.LeftUp:
                    {
                        // Roi.lineBufferA is the side the width is measured to and Roi.lineBufferB the side the
                        // height is measured to. Both are cloned so that resizing Temp does not
                        // change them.
                        c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.RightEdge).Clone();
                        c.Roi.lineBufferB = (LineContour)Temp.Line(RotatedRectangleContour.PosType.BottomEdge).Clone();

                        // The opposite corner is the anchor from which DragHandle places the new
                        // center. With anchor (50,40) and a new 40 by 30 size at Angle 0, the
                        // center becomes (30,25).
                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.RightDown).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.RightDown).Y;
                        // pointBuffer.Weight records the angle at the start of the drag, next to
                        // the anchor.
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                // Dragging the upper right corner keeps the left and bottom sides and anchors at
                // the lower left corner.
                case RotatedRectangleContour.PosType.RightUp:
                    {
                        c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.LeftEdge).Clone();
                        c.Roi.lineBufferB = (LineContour)Temp.Line(RotatedRectangleContour.PosType.BottomEdge).Clone();

                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.LeftDown).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.LeftDown).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                // Dragging the lower right corner keeps the left and top sides and anchors at the
                // upper left corner.
                case RotatedRectangleContour.PosType.RightDown:
                    {
                        c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.LeftEdge).Clone();
                        c.Roi.lineBufferB = (LineContour)Temp.Line(RotatedRectangleContour.PosType.TopEdge).Clone();

                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.LeftUp).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.LeftUp).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                // Dragging the lower left corner keeps the right and top sides and anchors at the
                // upper right corner.
                case RotatedRectangleContour.PosType.LeftDown:
                    {
                        c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.RightEdge).Clone();
                        c.Roi.lineBufferB = (LineContour)Temp.Line(RotatedRectangleContour.PosType.TopEdge).Clone();

                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.RightUp).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.RightUp).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                // A rotation handle stores only its own current position, including the
                // zoom-dependent gap, with the angle; no line buffer is set.
                case RotatedRectangleContour.PosType.WidthLeft:
                    {
                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.WidthLeft, (float)(c.ZoomScale)).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.WidthLeft, (float)(c.ZoomScale)).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                case RotatedRectangleContour.PosType.WidthRight:
                    {
                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.WidthRight, (float)(c.ZoomScale)).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.WidthRight, (float)(c.ZoomScale)).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
               case RotatedRectangleContour.PosType.HeightUp:
                    {
                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.HeightUp, (float)(c.ZoomScale)).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.HeightUp, (float)(c.ZoomScale)).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                case RotatedRectangleContour.PosType.HeightDown:
                    {
                        c.Roi.pointBuffer.X = Temp.Point(RotatedRectangleContour.PosType.HeightDown, (float)(c.ZoomScale)).X;
                        c.Roi.pointBuffer.Y = Temp.Point(RotatedRectangleContour.PosType.HeightDown, (float)(c.ZoomScale)).Y;
                        c.Roi.pointBuffer.Weight = Temp.Angle;
                    }
                    break;
                // A side drag fixes only the opposite side, in lineBufferA; pointBuffer keeps
                // whatever it already held.
                case RotatedRectangleContour.PosType.TopEdge:
                    c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.BottomEdge).Clone();
                    break;
                case RotatedRectangleContour.PosType.BottomEdge:
                    c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.TopEdge).Clone();
                    break;
                case RotatedRectangleContour.PosType.RightEdge:
                    c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.LeftEdge).Clone();
                    break;
                case RotatedRectangleContour.PosType.LeftEdge:
                    c.Roi.lineBufferA = (LineContour)Temp.Line(RotatedRectangleContour.PosType.RightEdge).Clone();
                    break;
            }
        }
        /// <summary>
        /// Stretches the shape being drawn from Roi.pointBuffer to the cursor. Only the first dirty
        /// rotated rectangle is updated. A new shape has Angle 0, so the cosine is 1. For example,
        /// Roi.pointBuffer (10,10) and cursor (50,40) give Width 40, Height 30 and center (30,25).
        /// Dragging up or left uses the cursor as the low corner instead, so the size never goes
        /// negative.
        /// </summary>
        internal static void ResizeWhileDrawing(ImageBox c)
        {
            PointF cursorPos = c.ImagePosition;
            // Scans for the first item that is still marked dirty and whose type is
            // RotatedRectangle.
            for (int i = 0; i < c.Roi.Count; i++)
            {
                if ((c.Roi.Items[i].isDirty == true) && (c.Roi.Items[i].Type == ROI.Contour.ContourType.RotatedRectangle))
                {
                    RotatedRectangleContour Temp = (RotatedRectangleContour)c.Roi.Items[i].EditObj.obj;

                    Temp.Width = (float)(Math.Abs(cursorPos.X - c.Roi.pointBuffer.X) * Math.Cos(Temp.Angle / (180 / Math.PI)));
                    // When the cursor is left of the anchor, the cursor becomes the low x, so the
                    // center stays midway. Anchor x 50 and cursor x 10 give Width 40 and Center.X
                    // 30.
                    if (cursorPos.X >= c.Roi.pointBuffer.X)
                        Temp.Center.X = c.Roi.pointBuffer.X + Temp.Width / 2;
                    else
                        Temp.Center.X = cursorPos.X + Temp.Width / 2;

                    Temp.Height = (float)(Math.Abs(cursorPos.Y - c.Roi.pointBuffer.Y) * Math.Cos(Temp.Angle / (180 / Math.PI)));
                    // The same rule applies on y: anchor y 40 and cursor y 10 give Height 30 and
                    // Center.Y 25.
                    if (cursorPos.Y >= c.Roi.pointBuffer.Y)
                        Temp.Center.Y = c.Roi.pointBuffer.Y + Temp.Height / 2;
                    else
                        Temp.Center.Y = cursorPos.Y + Temp.Height / 2;

                    // Listeners are told the item changed on every mouse step of the drawing.
                    c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                    break;
                }
            }
        }
        /// <summary>
        /// Applies one mouse-move step of a drag to item i, using the handle in EditObj.Index and
        /// the buffers that SyncRoiWithShape filled. Move lines translate the shape by the step's
        /// offset. Corners and sides take their new size from perpendicular distances to the fixed
        /// sides, then place the center relative to a fixed corner. Rotation handles set Angle from
        /// the cursor's direction. If the cursor reaches a fixed side, the handle switches to the
        /// mirrored one and the step ends.
        /// </summary>
        internal static void DragHandle(ImageBox c, int i)
        {
            RotatedRectangleContour Temp1 = (RotatedRectangleContour)c.Roi.Items[i].EditObj.obj;

            PointF cursorPos = c.ImagePosition;
            // This is the control's panStartPosition, not Roi.pointBuffer. It is updated on every step, so
            // each Move applies only the offset since the previous event.
            PointF FirstPos = c.panStartPosition;

            // The cursor is wrapped as a PointContour so that the Main distance and side helpers
            // can take it.
            PointContour cursorPoint = new PointContour(cursorPos.X, cursorPos.Y, PointContour.PointSymbolType.Cross);


            // Right and Left record which fixed side the cursor has reached or crossed; in the
            // side cases, they mark the single opposite side.
            bool Right = false;
            bool Left = false;
            switch (((RotatedRectangleContour.PosType)(c.Roi.Items[i].EditObj.Index)))
            {
                case RotatedRectangleContour.PosType.WidthEdge:
                case RotatedRectangleContour.PosType.HeightEdge:
                    {
                        // Moves only by the offset since the previous event.
                        c.Roi.Items[i].Shape.Move(cursorPos.X - FirstPos.X, cursorPos.Y - FirstPos.Y);
                        FirstPos.X = cursorPos.X;
                        FirstPos.Y = cursorPos.Y;
                        // PointF is a struct, so FirstPos is a copy. Writing it back to
                        // c.panStartPosition makes the next event measure from here rather than
                        // from the start of the drag.
                        c.panStartPosition = FirstPos;
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                case RotatedRectangleContour.PosType.LeftUp:
                    {
                        // Width is the cursor's perpendicular distance to the fixed right side,
                        // and Height its distance to the fixed bottom side, so the dragged corner
                        // follows the cursor while those sides stay in place.
                        double Width = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        double Height = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferB);
                        double sideA = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA);
                        double sideB = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferB);
                        // The sign from SideForPointToLine tells which side of each stored line
                        // the cursor is on. Here, a value on the line counts as reaching it: sideA
                        // >= 0 for the right side, and sideB <= 0 for the bottom side.
                        if (sideA >= 0)
                            Right = true;
                        if (sideB <= 0)
                            Left = true;
                        // Crossing both sides switches to the diagonal corner; crossing one
                        // switches to the corner across that side. The return skips the resize and
                        // the change event for this step.
                        if (Right && Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightDown;
                            return;
                        }
                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightUp;
                            return;
                        }
                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftDown;
                            return;
                        }


                        // The center lies half the diagonal (l2) from the fixed RightDown corner,
                        // in direction π + asin(l1/l2), rotated by Angle. Example: 40 by 30 gives
                        // l1 15 and l2 25, and asin(0.6) ≈ 36.87°. At Angle 0 with anchor (50,40),
                        // the center is (50-20, 40-15) = (30,25).
                        PointF newCenter = new PointF();
                        Temp1.Width = (float)Width;
                        Temp1.Height = (float)Height;
                        double l1 = Temp1.Height / 2;
                        double l2 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                        double angaf = Math.Asin((l1) / (l2));
                        double ang = (Math.PI) + angaf;
                        newCenter.X = (float)(c.Roi.pointBuffer.X + l2 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                        newCenter.Y = (float)(c.Roi.pointBuffer.Y + l2 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));


                        c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Same scheme as LeftUp, with the left side in lineBufferA and the bottom side in
                // lineBufferB. Here, sideA <= 0 means the left side was reached.
                case RotatedRectangleContour.PosType.RightUp:
                    {
                        double Width = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        double Height = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferB);
                        double sideA = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA);
                        double sideB = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferB);
                        if (sideA <= 0)
                            Right = true;
                        if (sideB <= 0)
                            Left = true;
                        if (Right && Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftDown;
                            return;
                        }
                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftUp;
                            return;
                        }
                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightDown;
                            return;
                        }
                        PointF newCenter = new PointF();
                        Temp1.Width = (float)Width;
                        Temp1.Height = (float)Height;
                        double l1 = Temp1.Height / 2;
                        double l2 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                        // From the fixed LeftDown corner, the center lies toward larger x and
                        // smaller y, in direction 2π − asin(l1/l2), which equals −asin(l1/l2).
                        double angaf = (Math.PI * 2) - Math.Asin((l1) / (l2));
                        double ang = (angaf);
                        newCenter.X = (float)(c.Roi.pointBuffer.X + l2 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                        newCenter.Y = (float)(c.Roi.pointBuffer.Y + l2 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                        c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Same scheme, with the left side and the top side fixed and LeftUp as the anchor.
                case RotatedRectangleContour.PosType.RightDown:
                    {
                        double Width = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        double Height = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferB);
                        double sideA = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA);
                        double sideB = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferB);
                        if (sideA <= 0)
                            Right = true;
                        if (sideB >= 0)
                            Left = true;
                        if (Right && Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftUp;
                            return;
                        }
                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftDown;
                            return;
                        }
                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightUp;
                            return;
                        }
                        PointF newCenter = new PointF();
                        Temp1.Width = (float)Width;
                        Temp1.Height = (float)Height;
                        double l1 = Temp1.Height / 2;
                        double l2 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                        // From the fixed LeftUp corner, the center lies toward larger x and y, at
                        // asin(l1/l2). A 40 by 30 shape at Angle 0 with anchor (10,10) gives
                        // (30,25).
                        double angaf = Math.Asin((l1) / (l2));
                        double ang = (angaf);
                        newCenter.X = (float)(c.Roi.pointBuffer.X + l2 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                        newCenter.Y = (float)(c.Roi.pointBuffer.Y + l2 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                        c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Same scheme, with the right side and the top side fixed and RightUp as the
                // anchor.
                case RotatedRectangleContour.PosType.LeftDown:
                    {
                        double Width = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        double Height = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferB);
                        double sideA = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA);
                        double sideB = Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferB);
                        // Unlike the other corners, the tests here are strict, so a cursor exactly
                        // on a fixed side does not count as crossing it.
                        if (sideA > 0)
                            Right = true;
                        if (sideB > 0)
                            Left = true;
                        if (Right && Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightUp;
                            return;
                        }
                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightDown;
                            return;
                        }
                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftUp;
                            return;
                        }
                        PointF newCenter = new PointF();
                        Temp1.Width = (float)Width;
                        Temp1.Height = (float)Height;
                        double l1 = Temp1.Height / 2;
                        double l2 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                        // From the fixed RightUp corner, the center lies toward smaller x and
                        // larger y, in direction π − asin(l1/l2).
                        double angaf = (Math.PI) - Math.Asin((l1) / (l2));
                        double ang = (angaf);
                        newCenter.X = (float)(c.Roi.pointBuffer.X + l2 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                        newCenter.Y = (float)(c.Roi.pointBuffer.Y + l2 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                        c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Rotation: Angle becomes the direction from Center to the cursor, in degrees. The
                // left handle sits 180° from the axis, so 180 is added. If Main.Angle gives 180°
                // for a leftward vector, a cursor straight left of Center gives (180 + 180) % 360
                // = 0.
                case RotatedRectangleContour.PosType.WidthLeft:
                    {
                        PointContour LastPos = new PointContour();
                        LastPos.X = cursorPoint.X - Temp1.Center.X;
                        LastPos.Y = cursorPoint.Y - Temp1.Center.Y;
                        // In C#, % keeps the sign of its left operand, so the result is below 360
                        // in size but is negative when the sum is negative.
                        Temp1.Angle = ((float)(Main.Angle(LastPos) * (180 / Math.PI) + 180)) % 360;
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                case RotatedRectangleContour.PosType.WidthRight:
                    {
                        PointContour LastPos = new PointContour();
                        LastPos.X = cursorPoint.X - Temp1.Center.X;
                        LastPos.Y = cursorPoint.Y - Temp1.Center.Y;
                        // The right handle lies on the axis itself, so the cursor direction
                        // becomes the angle unchanged.
                        Temp1.Angle = ((float)(Main.Angle(LastPos) * (180 / Math.PI))) % 360;
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                case RotatedRectangleContour.PosType.HeightUp:
                    {
                        PointContour LastPos = new PointContour();
                        LastPos.X = cursorPoint.X - Temp1.Center.X;
                        LastPos.Y = cursorPoint.Y - Temp1.Center.Y;
                        // The upper handle sits at −90° from the axis (offset (0, −R) in Point),
                        // so 90 is added back.
                        Temp1.Angle = ((float)(Main.Angle(LastPos) * (180 / Math.PI) + 90)) % 360;
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                case RotatedRectangleContour.PosType.HeightDown:
                    {
                        PointContour LastPos = new PointContour();
                        LastPos.X = cursorPoint.X - Temp1.Center.X;
                        LastPos.Y = cursorPoint.Y - Temp1.Center.Y;
                        // The lower handle sits at +90° from the axis, so 270 is added, which is
                        // the same as subtracting 90 before the modulo.
                        Temp1.Angle = ((float)(Main.Angle(LastPos) * (180 / Math.PI) + 270)) % 360;
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Dragging the top side: the new Height is the cursor's perpendicular distance to
                // the fixed bottom side in lineBufferA, and Width does not change.
                case RotatedRectangleContour.PosType.TopEdge:
                    {
                        double Distance = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        // Reaching or passing the bottom side only switches the handle to
                        // BottomEdge; that step makes no resize and raises no change event.
                        if (Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA) <= 0)
                            Right = true;
                        else
                        {
                            Temp1.Height = (float)Distance;
                            PointF newCenter = new PointF();
                            // From the start of the bottom side, the LeftDown corner, the center
                            // is half the diagonal away, in direction 2π − acos(l11/l21). Width
                            // 40, new Height 30 and Angle 0 give l21 25 and acos(0.8) ≈ 36.87°, so
                            // the center is LeftDown + (20, −15).
                            double l11 = Temp1.Width / 2;
                            double l21 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                            double angaf = ((Math.PI) * 2) - Math.Acos((l11) / (l21));
                            double ang = (angaf);
                            newCenter.X = (float)(c.Roi.lineBufferA.Start.X + l21 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                            newCenter.Y = (float)(c.Roi.lineBufferA.Start.Y + l21 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                            c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        }
                                      
                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.BottomEdge;
                            return;
                        }
 
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Mirror of TopEdge: the fixed top side starts at LeftUp, and passing it switches
                // to TopEdge.
                case RotatedRectangleContour.PosType.BottomEdge:
                    {
                        double Distance = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        if (Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA) >= 0)
                            Right = true;
                        else
                        {
                            Temp1.Height = (float)Distance;
                            PointF newCenter = new PointF();
                            double l11 = Temp1.Width / 2;
                            double l21 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                            // The center lies at +acos(l11/l21) from LeftUp, for example LeftUp +
                            // (20, 15) for a 40 by 30 shape at Angle 0.
                            double angaf = Math.Acos((l11) / (l21));
                            double ang = (angaf);
                            newCenter.X = (float)(c.Roi.lineBufferA.Start.X + l21 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                            newCenter.Y = (float)(c.Roi.lineBufferA.Start.Y + l21 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                            c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        }

                        if (Right)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.TopEdge;
                            return;
                        }

                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Dragging the left side: the new Width is the distance to the fixed right side,
                // and Height does not change. Passing that side switches to RightEdge.
                case RotatedRectangleContour.PosType.LeftEdge:
                    {
                        double Distance = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        if (Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA) >= 0)
                            Left = true;
                        else
                        {
                            Temp1.Width = (float)Distance;
                            PointF newCenter = new PointF();
                            double l11 = Temp1.Height / 2;
                            double l21 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                            // The center is measured from End of the fixed side, the RightDown
                            // corner, at π + asin(l11/l21). For 40 by 30 at Angle 0, that is
                            // RightDown + (−20, −15).
                            double angaf = Math.Asin((l11) / (l21));
                            double ang = (Math.PI) + angaf;
                            newCenter.X = (float)(c.Roi.lineBufferA.End.X + l21 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                            newCenter.Y = (float)(c.Roi.lineBufferA.End.Y + l21 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                            c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        }
                        
                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.RightEdge;
                            return;
                        }
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
                // Dragging the right side: the new Width is the distance to the fixed left side.
                // Passing that side switches to LeftEdge.
                case RotatedRectangleContour.PosType.RightEdge:
                    {
                        double Distance = Main.GetVerticalDistance(cursorPoint, c.Roi.lineBufferA);
                        if (Main.SideForPointToLine(cursorPoint, c.Roi.lineBufferA) <= 0)
                            Left = true;
                        else
                        {
                            Temp1.Width = (float)Distance;
                            PointF newCenter = new PointF();
                            double l11 = Temp1.Height / 2;
                            double l21 = Math.Sqrt(Math.Pow(Temp1.Width, 2) + Math.Pow(Temp1.Height, 2)) / 2;
                            // The center is measured from Start of the left side, the LeftUp
                            // corner, at asin(l11/l21). For example, LeftUp + (20, 15) for 40 by
                            // 30 at Angle 0.
                            double angaf = Math.Asin((l11) / (l21));
                            double ang = (angaf);
                            newCenter.X = (float)(c.Roi.lineBufferA.Start.X + l21 * Math.Cos(ang + Temp1.Angle / (180 / Math.PI)));
                            newCenter.Y = (float)(c.Roi.lineBufferA.Start.Y + l21 * Math.Sin(ang + Temp1.Angle / (180 / Math.PI)));
                            c.Roi.Items[i].Shape.MoveTo(newCenter.X, newCenter.Y);
                        }

                        if (Left)
                        {
                            c.Roi.Items[i].EditObj.Index = (int)RotatedRectangleContour.PosType.LeftEdge;
                            return;
                        }
                        c.RaiseRoiChanged(c.Roi.Items[i], ROI.Contour.ContoursChangedAction.Change);
                        break;
                    }
            }
        }
        /// <summary>
        /// Called on hover. It stores the handle under the cursor in EditObj.Index, chooses a
        /// cursor, and sets isChanged when any handle is hit. The return value is whether the item may
        /// be edited at all.
        /// </summary>
        internal static bool UpdateHoverCursor(ImageBox c, int index, PointF point, ref bool isChanged)
        {
            // Only Temp1.Angle is read here, to orient the resize cursors.
            RotatedRectangleContour Temp1 = (RotatedRectangleContour)c.Roi.Items[index].Shape;


            // HitTestContour returns a PosType value as int. Whatever the switch below decides depends on
            // that mapping.
            c.Roi.Items[index].EditObj.Index = c.Roi.HitTestContour(index, point);
            float t = 0.0f;
            switch ((RotatedRectangleContour.PosType)(c.Roi.Items[index].EditObj.Index))
            {
                // Corners show a cross cursor at every angle.
                case RotatedRectangleContour.PosType.LeftUp:
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RotatedRectangleContour.PosType.RightUp:
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RotatedRectangleContour.PosType.RightDown:
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
                case RotatedRectangleContour.PosType.LeftDown:
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break; 
                // Width handles and the top and bottom sides pick one of four double-arrow cursors
                // from Angle, in 45° sectors around 0, 45, 90 and 135 and their opposites. At
                // Angle 0, the cursor is SizeNS; Angle 30 falls in 22.5–67.5 and gives SizeNESW. A
                // value on a border, such as 22.5, takes the first branch that matches.
                case RotatedRectangleContour.PosType.WidthLeft:
                case RotatedRectangleContour.PosType.WidthRight:            
                case RotatedRectangleContour.PosType.TopEdge:
                case RotatedRectangleContour.PosType.BottomEdge:
                    // A t below 0 falls in no range, so the cursor stays as it was, while
                    // isChanged is still set.
                    t = (Temp1.Angle) % 360;
                    if (((t >= (337.5)) && t <= (360)) || ((t >= 0.0) && (t <= (22.5))) || ((t >= (157.5)) && (t <= (202.5))))
                        c.Cursor = Cursors.SizeNS;
                    else if (((t >= (22.5)) && (t <= (67.5))) || ((t >= (202.5)) && (t <= (247.5))))
                        c.Cursor = Cursors.SizeNESW;
                    else if (((t >= (67.5)) && (t <= (112.5))) || ((t >= (247.5)) && (t <= (292.5))))
                        c.Cursor = Cursors.SizeWE;
                    else  if (((t >= (112.5)) && (t <= (157.5))) || ((t >= (292.5)) && (t <= (337.5))))
                        c.Cursor = Cursors.SizeNWSE;
                    isChanged = true;
                    break;
                // Height handles and the left and right sides are a quarter turn from the width
                // axis, so 90 is added before the same sector test. At Angle 0, t is 90 and the
                // cursor is SizeWE.
                case RotatedRectangleContour.PosType.HeightUp:
                case RotatedRectangleContour.PosType.HeightDown:
                case RotatedRectangleContour.PosType.RightEdge:
                case RotatedRectangleContour.PosType.LeftEdge:            
                    t = (Temp1.Angle + 90) % 360;
                    if (((t >= (337.5)) && t <= (360)) || ((t >= 0.0) && (t <= (22.5))) || ((t >= (157.5)) && (t <= (202.5))))
                        c.Cursor = Cursors.SizeNS;
                    else if (((t >= (22.5)) && (t <= (67.5))) || ((t >= (202.5)) && (t <= (247.5))))
                        c.Cursor = Cursors.SizeNESW;
                    else if (((t >= (67.5)) && (t <= (112.5))) || ((t >= (247.5)) && (t <= (292.5))))
                        c.Cursor = Cursors.SizeWE;
                    else if (((t >= (112.5)) && (t <= (157.5))) || ((t >= (292.5)) && (t <= (337.5))))
                        c.Cursor = Cursors.SizeNWSE;
                    isChanged = true;
                    break;
                // The lines through the center move the whole shape, so they show SizeAll.
                case RotatedRectangleContour.PosType.WidthEdge:
                case RotatedRectangleContour.PosType.HeightEdge:
                    c.Cursor = Cursors.SizeAll;
                    isChanged = true;
                    break;
            }
            // The result depends only on the item, not on whether a handle was hit; a miss (None)
            // leaves isChanged untouched.
            return c.Roi.Items[index].IsEditable();
        }
    }
}
