/*
 * Keeps the list of region-of-interest contours shown on one ImageBox, draws them, and turns
 * pointer positions into edit handles on them. The Add overloads wrap each shape in a Contour with
 * a color, append it and notify the viewer through RaiseRoiChanged; Clear, RemoveAt and InsertAt
 * change the same list and notify it too. DrawContour sends one contour to the matching Overlay
 * drawing routine. HitTestContour maps an image-space position to an integer handle code for one
 * contour, with 0 meaning no hit, and ContourToWin reads a code of that kind from EditObj.Index
 * and returns the offset from a display position to that handle's anchor. ImageToScreen and
 * ScreenToImage convert between image and display coordinates using the viewer's ImagePosition and
 * ZoomScale, which also set the 10-display-pixel pick tolerance.
 */
using Emgu.CV.UI.Overlay;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Emgu.CV.UI.ROI
{
    /// <summary>
    /// Sealed Roi subclass whose Items list holds Contour wrappers rather than raw shapes. Every
    /// mutating member here first changes base.Items and then calls viewer.RaiseRoiChanged, so
    /// handlers run after the list already holds its new state.
    /// </summary>
    [Serializable]
    public sealed class ViewerRoi : Roi
    {
        /// <summary>
        /// Clear sets this back to false whenever it actually removes contours; calling Clear on an
        /// empty list leaves it as it was.
        /// </summary>
        internal bool isDirty;

        /// <summary>
        /// Scratch shapes created in the constructor together with the two line buffers below, so
        /// all three are non-null right after construction.
        /// </summary>
        internal PointContour pointBuffer;

        internal LineContour lineBufferA;

        internal LineContour lineBufferB;

        /// <summary>
        /// The ImageBox these contours belong to. Its Image gates drawing and hit testing, its
        /// ImagePosition and ZoomScale drive both coordinate conversions and the pick tolerance,
        /// and its RaiseRoiChanged receives every list change. It is not null-checked, so with a
        /// null viewer the Add overloads and InsertAt throw after the list has already changed.
        /// </summary>
        internal ImageBox viewer;

        /// <summary>
        /// Color given to contours created by the Add overloads that take no color. It is read at
        /// each such call, so assigning a new value affects only later additions. InsertAt never
        /// applies it.
        /// </summary>
        public Rgb32Value DefaultColor;

        /// <summary>
        /// Internal, so only code in this assembly creates instances; each one starts with an empty
        /// list and Rgb32Value.GreenColor as its default color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ViewerRoi(ImageBox ImageViewer)
        {
            pointBuffer = new PointContour();
            lineBufferA = new LineContour();
            lineBufferB = new LineContour();
            DefaultColor = Rgb32Value.GreenColor;
            viewer = ImageViewer;
            // A new list per instance, so this set of contours starts empty and separate from any
            // other viewer's.
            base.Items = new List<Contour>();
        }

        /// <summary>
        /// Empties the list and raises one Clear notification. On an already-empty list it does
        /// nothing at all: no event is raised and isDirty keeps its value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            if (base.Items.Count > 0)
            {
                base.Items.Clear();
                // The contour argument is null because the whole list went at once and no single
                // contour is involved.
                viewer.RaiseRoiChanged(null, Contour.ContoursChangedAction.Clear);
                // Reset only after the event, so handlers still see the value isDirty had before
                // the clear.
                isDirty = false;
            }
        }

        /// <summary>
        /// Removes the contour at index and raises a Remove notification. An index equal to or
        /// beyond Count is ignored with no event and no exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAt(int index)
        {
            if (base.Items.Count > index)
            {
                base.Items.RemoveAt(index);
                // The removed contour is not passed on; handlers receive null and only the Remove
                // action.
                viewer.RaiseRoiChanged(null, Contour.ContoursChangedAction.Remove);
            }
        }

        /// <summary>
        /// Inserts an already-built Contour at index. There is no bounds check here, so an index
        /// outside 0..Count makes List.Insert throw before any event is raised. The item keeps
        /// whatever Color it already carries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertAt(int index, Contour item)
        {
            base.Items.Insert(index, item);
            // Reads the item back from its new slot, which is the object just inserted, and
            // reports it as an Add.
            viewer.RaiseRoiChanged(base.Items[index], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Wraps a single point in a Contour colored with DefaultColor and appends it. DrawContour
        /// draws it with DrawPointItem, HitTestContour answers 1 for it, and ContourToWin anchors
        /// it to the point itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PointContour point)
        {
            base.Items.Add(new Contour(point)
            {
                Color = DefaultColor
            });
            // Count - 1 is the slot List.Add has just filled, so the event reports the new
            // contour; every Add overload below ends with this same step.
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Like Add(PointContour), but first stores symbol on the point so the marker kind is in
        /// place before the point is wrapped and reported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PointContour point, PointContour.PointSymbolType symbol)
        {
            // Set before the Contour is built, so the wrapper is created from the point with its
            // new symbol already applied.
            point.symbol = symbol;
            base.Items.Add(new Contour(point)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Same as Add(PointContour) except that the caller's Color replaces DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PointContour point, Rgb32Value Color)
        {
            // In the initializer the left-hand Color names the new Contour's property and the
            // right-hand Color is the parameter, so the caller's value is what gets stored.
            base.Items.Add(new Contour(point)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a positioning shape with DefaultColor. DrawContour uses DrawPositioningItem for it,
        /// and HitTestContour gives it the Center, WidthRight, HeightUp, WidthEdge and HeightEdge
        /// codes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PositioningContour Positioning)
        {
            base.Items.Add(new Contour(Positioning)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Positioning shape with the caller's color instead of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PositioningContour Positioning, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Positioning)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a line with DefaultColor. HitTestContour answers Start, End or Line for it, and
        /// ContourToWin anchors every code except End to the line's Start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(LineContour Line)
        {
            base.Items.Add(new Contour(Line)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Line with an explicit color; drawing and hit testing are the same as for the
        /// DefaultColor variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(LineContour Line, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Line)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds an open polyline with DefaultColor. Its vertices hit as their index + 2 and its
        /// segments as the Polyline code, and ContourToWin maps those back to Points[code - 2] or
        /// Points[0].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PolylineContour Polyline)
        {
            base.Items.Add(new Contour(Polyline)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Polyline with the caller's color in place of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PolylineContour Polyline, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Polyline)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a closed polygon with DefaultColor. HitTestContour treats it like a polyline plus
        /// one closing edge from the last vertex back to the first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PolygonContour Polygon)
        {
            base.Items.Add(new Contour(Polygon)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Polygon with an explicit color; the closing edge is still added only during hit testing,
        /// not stored in the shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(PolygonContour Polygon, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Polygon)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a curve with DefaultColor. It is drawn by DrawCurveItem, but hit testing checks the
        /// straight segments between its stored points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(CurveContour Curve)
        {
            base.Items.Add(new Contour(Curve)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Curve with the caller's color instead of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(CurveContour Curve, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Curve)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds an axis-aligned rectangle with DefaultColor. HitTestContour offers four corner
        /// handles, the center and four edges, and ContourToWin pairs each edge with one corner as
        /// its anchor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(RectangleContour Rectangle)
        {
            base.Items.Add(new Contour(Rectangle)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Rectangle with an explicit color; its handle codes are unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(RectangleContour Rectangle, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Rectangle)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a rotated rectangle with DefaultColor; its hit test has eight point handles and six
        /// lines, and some of those positions depend on the current zoom.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(RotatedRectangleContour RotatedRectangle)
        {
            base.Items.Add(new Contour(RotatedRectangle)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Rotated rectangle with the caller's color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(RotatedRectangleContour RotatedRectangle, Rgb32Value Color)
        {
            base.Items.Add(new Contour(RotatedRectangle)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds an arc described by Center, Radius, StartAngle and SweepAngle in degrees, colored
        /// with DefaultColor. A hit on its body reports the same code as its center.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(ArcContour Arc)
        {
            base.Items.Add(new Contour(Arc)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Arc with an explicit color in place of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(ArcContour Arc, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Arc)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a three-point arc defined by StartPoint, MidPoint and EndPoint, colored with
        /// DefaultColor. Every hit on its body reports the Center code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Arc1Contour Arc)
        {
            base.Items.Add(new Contour(Arc)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Three-point arc with the caller's color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Arc1Contour Arc, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Arc)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds an oval with DefaultColor, hit at its center, at four axis points and along an
        /// outline sampled every degree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(OvalContour Oval)
        {
            base.Items.Add(new Contour(Oval)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Oval with an explicit color; hit testing is the same as for the DefaultColor variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(OvalContour Oval, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Oval)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds an annulus sector with DefaultColor. It has the richest handle set here: a mid
        /// point, four corners, the center, two radial edges and both arcs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(AnnulusContour Annulus)
        {
            base.Items.Add(new Contour(Annulus)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Annulus with the caller's color instead of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(AnnulusContour Annulus, Rgb32Value Color)
        {
            base.Items.Add(new Contour(Annulus)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a freehand region with DefaultColor. It is drawn with DrawCurveItem and hit only
        /// near its stored points, which always gives the single whole-region code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(FreehandRegionContour FreehandRegion)
        {
            base.Items.Add(new Contour(FreehandRegion)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Freehand region with an explicit color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(FreehandRegionContour FreehandRegion, Rgb32Value Color)
        {
            base.Items.Add(new Contour(FreehandRegion)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Adds a freehand line with DefaultColor. It is drawn with DrawPolylineItem; its vertices
        /// hit as index + 2 and its segments as the FreehandLine code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(FreehandLineContour FreehandLine)
        {
            base.Items.Add(new Contour(FreehandLine)
            {
                Color = DefaultColor
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Freehand line with the caller's color in place of DefaultColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(FreehandLineContour FreehandLine, Rgb32Value Color)
        {
            base.Items.Add(new Contour(FreehandLine)
            {
                Color = Color
            });
            viewer.RaiseRoiChanged(base.Items[base.Items.Count - 1], Contour.ContoursChangedAction.Add);
        }

        /// <summary>
        /// Draws one contour on viewer c by switching on e.Type and handing e.EditObj, not e.Shape,
        /// to the matching Overlay routine. A Type with no case draws nothing. Drawing dispatches
        /// on the Type value, while HitTestContour and ContourToWin test the runtime type of Shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DrawContour(ImageBox c, Contour e)
        {
            // Without an image or a current graphics object on the viewer, the call returns
            // without drawing anything.
            if (c.Image == null || c.currentGraphics == null)
            {
                return;
            }
            switch (e.Type)
            {
                case Contour.ContourType.Positioning:
                    Overlay.Overlay.DrawPositioningItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Point:
                    Overlay.Overlay.DrawPointItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Line:
                    // Lines are always drawn with a fixed false flag and the DragStartEnd line
                    // type.
                    Overlay.Overlay.DrawLineItem(c, e.EditObj, false, LineContour.LineType.DragStartEnd);
                    break;
                case Contour.ContourType.Polyline:
                    Overlay.Overlay.DrawPolylineItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Polygon:
                    Overlay.Overlay.DrawPolygonItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Curve:
                    Overlay.Overlay.DrawCurveItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Rectangle:
                    Overlay.Overlay.DrawRectangleItem(c, e.EditObj);
                    break;
                case Contour.ContourType.RotatedRectangle:
                    Overlay.Overlay.DrawRotatedRectangleItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Arc:
                    Overlay.Overlay.DrawArcItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Arc1:
                    Overlay.Overlay.DrawArc1Item(c, e.EditObj);
                    break;
                case Contour.ContourType.Oval:
                    Overlay.Overlay.DrawOvalItem(c, e.EditObj);
                    break;
                case Contour.ContourType.Annulus:
                    Overlay.Overlay.DrawAnnulusItem(c, e.EditObj);
                    break;
                // Freehand regions reuse the curve routine and freehand lines the polyline
                // routine; neither has a drawing call of its own here.
                case Contour.ContourType.FreehandRegion:
                    Overlay.Overlay.DrawCurveItem(c, e.EditObj);
                    break;
                case Contour.ContourType.FreehandLine:
                    Overlay.Overlay.DrawPolylineItem(c, e.EditObj);
                    break;
            }
        }

        /// <summary>
        /// Returns the handle code of contour shapeIndex under xy, or 0 for a miss; xy must be in
        /// the same image coordinates as the shapes. Each branch checks its handles in a fixed
        /// order and returns at the first match, so where handles overlap the earlier check wins.
        /// The pick radius is 10 / ZoomScale image pixels, or 10 display pixels: at ZoomScale 2
        /// that is 5 image pixels, at 0.5 it is 20. ContourToWin interprets the same codes from
        /// EditObj.Index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int HitTestContour(int shapeIndex, PointF xy)
        {
            // With no image every contour misses. shapeIndex is used without a check, so an
            // out-of-range index throws from the list indexer.
            if (viewer.Image == null)
            {
                return 0;
            }
            if (base.Items[shapeIndex].Shape is PositioningContour)
            {
                // Handle positions come from the shape's own Point and Line methods, so changing
                // how a positioning shape places its handles changes what is hit here.
                PositioningContour positioningContour = (PositioningContour)base.Items[shapeIndex].Shape;
                // The center accepts a disc of Radius + 5 image pixels, a margin not scaled by
                // zoom, unlike every handle check after it. Example: Radius 20 gives a 25-pixel
                // catch area at any zoom.
                if (Main.GetDistance(positioningContour.Point(PositioningContour.PosType.Center), xy) <= (double)(positioningContour.Radius + 5f))
                {
                    return (int)PositioningContour.PosType.Center;
                }
                // The width and height handles use the usual zoom-scaled radius and are tried only
                // after the center disc missed.
                if (Main.GetDistance(positioningContour.Point(PositioningContour.PosType.WidthRight), xy) <= 10.0 / viewer.ZoomScale)
                {
                    return (int)PositioningContour.PosType.WidthRight;
                }
                if (Main.GetDistance(positioningContour.Point(PositioningContour.PosType.HeightUp), xy) <= 10.0 / viewer.ZoomScale)
                {
                    return (int)PositioningContour.PosType.HeightUp;
                }
                // Edges are tested last, so a click near both a handle and an edge returns the
                // handle.
                if (IsNearLine(positioningContour.Line(PositioningContour.PosType.WidthEdge), xy))
                {
                    return (int)PositioningContour.PosType.WidthEdge;
                }
                if (IsNearLine(positioningContour.Line(PositioningContour.PosType.HeightEdge), xy))
                {
                    return (int)PositioningContour.PosType.HeightEdge;
                }
            }
            else if (base.Items[shapeIndex].Shape is PointContour)
            {
                PointContour pointContour = (PointContour)base.Items[shapeIndex].Shape;
                // A point contour is picked within 10 screen pixels, as the other shapes are.
                if (Main.GetDistance(pointContour, xy) <= 10.0 / viewer.ZoomScale)
                {
                    return 1;
                }
            }
            else
            {
                if (base.Items[shapeIndex].Shape is LineContour)
                {
                    LineContour lineContour = (LineContour)base.Items[shapeIndex].Shape;
                    // Convert.ToInt32 rounds halves to even: a length of 0.4 or 0.5 becomes 0,
                    // while 1.5 becomes 2.
                    int lineLength = Convert.ToInt32(Main.GetDistance(lineContour.Start, lineContour.End));
                    if (lineLength > 0)
                    {
                        // Start is checked before End, so on a short line whose two ends are both
                        // in range the Start code wins.
                        if (Main.GetDistance(lineContour.Start, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)LineContour.PosType.Start;
                        }
                        if (Main.GetDistance(lineContour.End, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)LineContour.PosType.End;
                        }
                        // The body test runs only when neither end is within range.
                        if (IsNearLine(lineContour, xy))
                        {
                            return (int)LineContour.PosType.Line;
                        }
                        return 0;
                    }
                    // A line whose rounded length is 0 offers only its End handle, so a line whose
                    // Start and End coincide can still be pulled out by its End.
                    if (Main.GetDistance(lineContour.End, xy) <= 10.0 / viewer.ZoomScale)
                    {
                        return (int)LineContour.PosType.End;
                    }
                    return 0;
                }
                if (base.Items[shapeIndex].Shape is PolylineContour)
                {
                    PolylineContour polylineContour = (PolylineContour)base.Items[shapeIndex].Shape;
                    // Vertices are scanned from last to first, so when several are in range the
                    // highest-numbered vertex is returned.
                    if (polylineContour.Points.Count > 0)
                    {
                        int lastIndex = checked(polylineContour.Points.Count - 1);
                        for (int i = 0; i <= lastIndex; i = checked(i + 1))
                        {
                            // Count - 1 - i walks the list backwards, and the code is that vertex
                            // index + 2, which keeps 0 for a miss and 1 for the whole-shape grab.
                            // Example: with 3 points, a hit on Points[2] returns 4 and a hit on
                            // Points[0] returns 2.
                            if (Main.GetDistance(polylineContour.Points[checked(polylineContour.Points.Count - 1 - i)], xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return checked(polylineContour.Points.Count - 1 - i + 2);
                            }
                        }
                    }
                    // Segments are tried only after every vertex missed. Each consecutive pair
                    // becomes a temporary LineContour for IsNearLine, and there is no closing edge
                    // from the last point back to the first.
                    if (polylineContour.Points.Count > 1)
                    {
                        int lastIndex = checked(polylineContour.Points.Count - 1);
                        for (int j = 1; j <= lastIndex; j = checked(j + 1))
                        {
                            LineContour segment = new LineContour
                            {
                                Start = 
                                {
                                    X = polylineContour.Points[checked(j - 1)].X,
                                    Y = polylineContour.Points[checked(j - 1)].Y
                                },
                                End = 
                                {
                                    X = polylineContour.Points[j].X,
                                    Y = polylineContour.Points[j].Y
                                }
                            };
                            if (IsNearLine(segment, xy))
                            {
                                return (int)PolylineContour.PosType.Polyline;
                            }
                        }
                    }
                }
                else if (base.Items[shapeIndex].Shape is PolygonContour)
                {
                    PolygonContour polygonContour = (PolygonContour)base.Items[shapeIndex].Shape;
                    // A separate list is built so the closing vertex can be appended without
                    // changing the polygon's own Points.
                    List<PointContour> list = new List<PointContour>();
                    list.AddRange(polygonContour.Points.ToArray());
                    // An empty polygon has no closing edge to add.
                    if (list.Count > 0)
                        list.Add(list[0]);
                    if (list.Count > 0)
                    {
                        int lastIndex = checked(list.Count - 1);
                        // Unlike the polyline, vertices are scanned forward, so the lowest index
                        // wins when several are in range. The appended copy of point 0 shares its
                        // position, so it can only match when point 0 already did; codes therefore
                        // stay within 2..Count + 1 for the original points.
                        for (int k = 0; k <= lastIndex; k = checked(k + 1))
                        {
                            if (Main.GetDistance(list[k], xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return checked(k + 2);
                            }
                        }
                    }
                    // Because the first point was appended, the last segment is the closing edge.
                    // Example: points A, B, C give segments A-B, B-C and C-A.
                    if (list.Count > 1)
                    {
                        int lastIndex = checked(list.Count - 1);
                        for (int l = 1; l <= lastIndex; l = checked(l + 1))
                        {
                            LineContour segment = new LineContour
                            {
                                Start = 
                                {
                                    X = list[checked(l - 1)].X,
                                    Y = list[checked(l - 1)].Y
                                },
                                End = 
                                {
                                    X = list[l].X,
                                    Y = list[l].Y
                                }
                            };
                            if (IsNearLine(segment, xy))
                            {
                                return (int)PolygonContour.PosType.Polygon;
                            }
                        }
                    }
                }
                else if (base.Items[shapeIndex].Shape is CurveContour)
                {
                    // Curves are hit tested exactly like polylines: a backward vertex scan with
                    // codes index + 2, then the open chain of straight segments.
                    CurveContour curveContour = (CurveContour)base.Items[shapeIndex].Shape;
                    if (curveContour.Points.Count > 0)
                    {
                        int lastIndex = checked(curveContour.Points.Count - 1);
                        for (int m = 0; m <= lastIndex; m = checked(m + 1))
                        {
                            if (Main.GetDistance(curveContour.Points[checked(curveContour.Points.Count - 1 - m)], xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return checked(curveContour.Points.Count - 1 - m + 2);
                            }
                        }
                    }
                    if (curveContour.Points.Count > 1)
                    {
                        int lastIndex = checked(curveContour.Points.Count - 1);
                        for (int n = 1; n <= lastIndex; n = checked(n + 1))
                        {
                            LineContour segment = new LineContour
                            {
                                Start = 
                                {
                                    X = curveContour.Points[checked(n - 1)].X,
                                    Y = curveContour.Points[checked(n - 1)].Y
                                },
                                End = 
                                {
                                    X = curveContour.Points[n].X,
                                    Y = curveContour.Points[n].Y
                                }
                            };
                            if (IsNearLine(segment, xy))
                            {
                                return (int)CurveContour.PosType.Curve;
                            }
                        }
                    }
                }
                else
                {
                    if (base.Items[shapeIndex].Shape is ArcContour)
                    {
                        ArcContour arcContour = (ArcContour)base.Items[shapeIndex].Shape;
                        // One probe point is moved to each candidate position in turn; it starts
                        // at the center, so the center handle is tried first.
                        PointContour pointContour3 = new PointContour(arcContour.Center.X, arcContour.Center.Y, PointContour.PointSymbolType.Cross);
                        if (Main.GetDistance(pointContour3, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)ArcContour.PosType.Center;
                        }
                        // Dividing degrees by 57.29577951308232 converts them to radians for
                        // Math.Cos and Math.Sin; the same constant is used this way throughout.
                        // Example: Center (100,100), Radius 50 and StartAngle 0 put the Start
                        // handle at (150,100); StartAngle 90 puts it at (100,150).
                        pointContour3.X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos((double)arcContour.StartAngle / 57.29577951308232);
                        pointContour3.Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin((double)arcContour.StartAngle / 57.29577951308232);
                        if (Main.GetDistance(pointContour3, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)ArcContour.PosType.Start;
                        }
                        // The End handle sits at StartAngle + SweepAngle; with the same circle,
                        // StartAngle 0 and SweepAngle 90 put it at (100,150).
                        pointContour3.X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos(((double)arcContour.StartAngle + (double)arcContour.SweepAngle) / 57.29577951308232);
                        pointContour3.Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin(((double)arcContour.StartAngle + (double)arcContour.SweepAngle) / 57.29577951308232);
                        if (Main.GetDistance(pointContour3, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)ArcContour.PosType.End;
                        }
                        // A zero or negative radius skips the body test, leaving only the three
                        // handles.
                        if (arcContour.Radius > 0f)
                        {
                            // The body is sampled every 1 degree, and a hit anywhere on it returns
                            // the Center code, the same as grabbing the center. With a positive
                            // sweep the samples run from StartAngle to StartAngle + SweepAngle -
                            // 1; start 30 and sweep 90 sample 30 through 119.
                            if (arcContour.SweepAngle >= 0f)
                            {
                                float angle = arcContour.StartAngle;
                                while (angle <= arcContour.StartAngle + arcContour.SweepAngle - 1f)
                                {
                                    pointContour3.X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos(angle / 57.29577951308232);
                                    pointContour3.Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(pointContour3, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)ArcContour.PosType.Center;
                                    }
                                    angle += 1f;
                                }
                            }
                            else
                            {
                                // A negative sweep is walked from the arc's end angle up to
                                // StartAngle - 1: start 30 and sweep -90 sample -60 through 29.
                                for (float angle = arcContour.StartAngle + arcContour.SweepAngle; angle <= arcContour.StartAngle - 1f; angle += 1f)
                                {
                                    pointContour3.X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos(angle / 57.29577951308232);
                                    pointContour3.Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(pointContour3, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)ArcContour.PosType.Center;
                                    }
                                }
                            }
                        }
                    }
                    else if (base.Items[shapeIndex].Shape is Arc1Contour)
                    {
                        Arc1Contour arc1Contour = (Arc1Contour)base.Items[shapeIndex].Shape;
                        // Three-point arcs check their defining points first, in Start, Mid, End
                        // order.
                        if (Main.GetDistance(arc1Contour.StartPoint, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)Arc1Contour.PosType.Start;
                        }
                        if (Main.GetDistance(arc1Contour.MidPoint, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)Arc1Contour.PosType.Mid;
                        }
                        if (Main.GetDistance(arc1Contour.EndPoint, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)Arc1Contour.PosType.End;
                        }
                        ArcPass arcPass = default(ArcPass);
                        // GetCenter fills arcPass from the three points and returns whether that
                        // worked; only on success is arcPass.Center offered as a handle.
                        if (Main.GetCenter(arc1Contour.StartPoint, arc1Contour.MidPoint, arc1Contour.EndPoint, ref arcPass) && Main.GetDistance(arcPass.Center, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)Arc1Contour.PosType.Center;
                        }
                        // In the Center type, MidPoint acts as the pivot. The radius changes
                        // linearly from the start distance to the end distance while the angle
                        // turns through the sweep, then Circle extra full turns follow at the end
                        // distance.
                        if (arc1Contour.Type == Arc1Contour.ArcType.Center)
                        {
                            float sweep;
                            // Both radii are measured from MidPoint, which plays the role of the
                            // center in this branch.
                            float startRadius = (float)Main.GetDistance(arc1Contour.StartPoint, arc1Contour.MidPoint);
                            float endRadius = (float)Main.GetDistance(arc1Contour.EndPoint, arc1Contour.MidPoint);
                            // Main.Angle results are scaled by the same constant into degrees,
                            // matching the 360-based sweep arithmetic below.
                            float startAngle = (float)(Main.Angle(arc1Contour.MidPoint, arc1Contour.StartPoint) * 57.29577951308232);
                            float endAngle = (float)(Main.Angle(arc1Contour.MidPoint, arc1Contour.EndPoint) * 57.29577951308232);
                            // For the 顺时针 direction the sweep is end minus start, plus 360 when
                            // that is negative: start 300 and end 30 give 90.
                            if (arc1Contour.ArcDir == Arc_Dir.顺时针)
                            {
                                sweep = ((!(endAngle < startAngle)) ? endAngle - startAngle : endAngle - startAngle + 360f);
                                // Conversion.Int truncates the sweep to whole degrees, and both
                                // steps divide by that count so the walk reaches start + sweep
                                // exactly in steps of about 1 degree. Example: sweep 90.5 gives 90
                                // steps of about 1.0056 degrees, and radii 40 and 58 add 0.2 to
                                // the radius per step.
                                float radiusStep = (float)(((double)endRadius - (double)startRadius) / (double)Conversion.Int(sweep));
                                float angleStep = (float)((double)sweep / (double)Conversion.Int(sweep));
                                float angle = startAngle;
                                // checked makes Circle * 360 throw OverflowException instead of
                                // wrapping around for very large Circle values.
                                while ((double)angle <= (double)startAngle + (double)sweep + (double)(float)checked(arc1Contour.Circle * 360))
                                {
                                    PointContour sample = new PointContour();
                                    // Beyond the nominal sweep, the extra Circle turns use the end
                                    // radius. Before it, the radius is startRadius plus radiusStep
                                    // per step taken, (angle - startAngle) / angleStep being that
                                    // step count.
                                    if ((double)angle >= (double)startAngle + (double)sweep)
                                    {
                                        sample.X = arc1Contour.MidPoint.X + endRadius * (float)Math.Cos(angle / 57.29577951308232);
                                        sample.Y = arc1Contour.MidPoint.Y + endRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    }
                                    else
                                    {
                                        sample.X = arc1Contour.MidPoint.X + (startRadius + radiusStep * ((angle - startAngle) / angleStep)) * (float)Math.Cos(angle / 57.29577951308232);
                                        sample.Y = arc1Contour.MidPoint.Y + (startRadius + radiusStep * ((angle - startAngle) / angleStep)) * (float)Math.Sin(angle / 57.29577951308232);
                                    }
                                    // A hit anywhere on this path returns the Center code, the
                                    // same as the center handle.
                                    if (Main.GetDistance(sample, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)Arc1Contour.PosType.Center;
                                    }
                                    angle += angleStep;
                                }
                            }
                            else
                            {
                                // For the other direction the sweep is start minus end, plus 360
                                // when end is not below start: start 30 and end 300 give 90.
                                // angleStep is negative and the loop counts down to start - sweep
                                // - Circle * 360.
                                sweep = ((!(endAngle < startAngle)) ? startAngle - endAngle + 360f : startAngle - endAngle);
                                float radiusStep = (float)(((double)endRadius - (double)startRadius) / (double)Conversion.Int(sweep));
                                float angleStep = (float)((double)(0f - sweep) / (double)Conversion.Int(sweep));
                                float angle = startAngle;
                                while ((double)angle >= (double)startAngle - (double)sweep - (double)(float)checked(arc1Contour.Circle * 360))
                                {
                                    PointContour sample = new PointContour();
                                    if ((double)angle <= (double)startAngle - (double)sweep)
                                    {
                                        sample.X = arc1Contour.MidPoint.X + endRadius * (float)Math.Cos(angle / 57.29577951308232);
                                        sample.Y = arc1Contour.MidPoint.Y + endRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    }
                                    else
                                    {
                                        // angle - startAngle and angleStep are both negative here,
                                        // so their ratio is the positive step count; Math.Abs
                                        // keeps it non-negative.
                                        sample.X = arc1Contour.MidPoint.X + (startRadius + radiusStep * (float)Math.Abs((angle - startAngle) / angleStep)) * (float)Math.Cos(angle / 57.29577951308232);
                                        sample.Y = arc1Contour.MidPoint.Y + (startRadius + radiusStep * (float)Math.Abs((angle - startAngle) / angleStep)) * (float)Math.Sin(angle / 57.29577951308232);
                                    }
                                    if (Main.GetDistance(sample, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)Arc1Contour.PosType.Center;
                                    }
                                    angle += angleStep;
                                }
                            }
                        }
                        else if (Main.GetCenter(arc1Contour.StartPoint, arc1Contour.MidPoint, arc1Contour.EndPoint, ref arcPass))
                        {
                            float startAngle = (float)(Main.Angle(arcPass.Center, arc1Contour.StartPoint) * 57.29577951308232);
                            float centerAngle = arcPass.CenterAngle;
                            // Here the turn direction comes from arcPass.Arc_Dir rather than from
                            // the contour's own ArcDir used in the branch above.
                            if (arcPass.Arc_Dir == Arc_Dir.顺时针)
                            {
                                // The step is the central angle divided by its whole-degree count,
                                // about 1 degree, and Circle extra turns are walked at the same
                                // distance from the center.
                                float angleStep = (float)((double)centerAngle / (double)Conversion.Int(centerAngle));
                                for (float angle = startAngle; (double)angle <= (double)startAngle + (double)centerAngle + (double)(float)checked(arc1Contour.Circle * 360); angle += angleStep)
                                {
                                    PointContour sample = new PointContour
                                    {
                                        X = arcPass.Center.X + arcPass.R * (float)Math.Cos(angle / 57.29577951308232),
                                        Y = arcPass.Center.Y + arcPass.R * (float)Math.Sin(angle / 57.29577951308232)
                                    };
                                    if (Main.GetDistance(sample, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)Arc1Contour.PosType.Center;
                                    }
                                }
                            }
                            else
                            {
                                // The negative step walks the circle the other way, down to
                                // startAngle - centerAngle - Circle * 360.
                                float angleStep = (float)((double)(0f - centerAngle) / (double)Conversion.Int(centerAngle));
                                for (float angle = startAngle; (double)angle >= (double)startAngle - (double)centerAngle - (double)(float)checked(arc1Contour.Circle * 360); angle += angleStep)
                                {
                                    PointContour sample = new PointContour
                                    {
                                        X = arcPass.Center.X + arcPass.R * (float)Math.Cos(angle / 57.29577951308232),
                                        Y = arcPass.Center.Y + arcPass.R * (float)Math.Sin(angle / 57.29577951308232)
                                    };
                                    if (Main.GetDistance(sample, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)Arc1Contour.PosType.Center;
                                    }
                                }
                            }
                        }
                    }
                    else if (base.Items[shapeIndex].Shape is OvalContour)
                    {
                        OvalContour ovalContour = (OvalContour)base.Items[shapeIndex].Shape;
                        // Handles are the center and the four axis points half a Width to the left
                        // and right and half a Height above and below, checked in that order.
                        // Example: Center (50,50), Width 40 and Height 20 give Left (30,50), Right
                        // (70,50), Top (50,40) and Bottom (50,60).
                        PointContour pointContour4 = new PointContour(ovalContour.Center.X, ovalContour.Center.Y, PointContour.PointSymbolType.Cross);
                        if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)OvalContour.PosType.Center;
                        }
                        pointContour4.X = ovalContour.Center.X - ovalContour.Width / 2f;
                        pointContour4.Y = ovalContour.Center.Y;
                        if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)OvalContour.PosType.Left;
                        }
                        pointContour4.X = ovalContour.Center.X + ovalContour.Width / 2f;
                        pointContour4.Y = ovalContour.Center.Y;
                        if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)OvalContour.PosType.Right;
                        }
                        pointContour4.X = ovalContour.Center.X;
                        pointContour4.Y = ovalContour.Center.Y - ovalContour.Height / 2f;
                        if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)OvalContour.PosType.Top;
                        }
                        pointContour4.X = ovalContour.Center.X;
                        pointContour4.Y = ovalContour.Center.Y + ovalContour.Height / 2f;
                        if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)OvalContour.PosType.Bottom;
                        }
                        // The outline is sampled at every whole degree from 0 to 359 through
                        // Main.GetArcPoint on the bounding Rectangle, and a body hit returns the
                        // Center code. A zero width or height skips the outline.
                        if (ovalContour.Width > 0f && ovalContour.Height > 0f)
                        {
                            for (int degree = 0; degree <= 359; degree = checked(degree + 1))
                            {
                                pointContour4 = Main.GetArcPoint(ovalContour.Rectangle, degree);
                                if (Main.GetDistance(pointContour4, xy) <= 10.0 / viewer.ZoomScale)
                                {
                                    return (int)OvalContour.PosType.Center;
                                }
                            }
                        }
                    }
                    else if (base.Items[shapeIndex].Shape is AnnulusContour)
                    {
                        AnnulusContour annulusContour = (AnnulusContour)base.Items[shapeIndex].Shape;
                        // span is the extent from StartAngle to EndAngle wrapped into 0 up to 360,
                        // and the Mid handle sits halfway along it at the mean of the two radii.
                        // Example: start 350 and end 10 give span 20 and midAngle 360, the same
                        // direction as 0; radii 20 and 40 put Mid 30 pixels from the center.
                        PointContour p5 = new PointContour();
                        float span = ((!(annulusContour.EndAngle < annulusContour.StartAngle)) ? annulusContour.EndAngle - annulusContour.StartAngle : annulusContour.EndAngle - annulusContour.StartAngle + 360f);
                        float midAngle = annulusContour.StartAngle + span / 2f;
                        p5.X = annulusContour.Center.X + (annulusContour.InnerRadius + annulusContour.OuterRadius) / 2f * (float)Math.Cos(midAngle / 57.29577951308232);
                        p5.Y = annulusContour.Center.Y + (annulusContour.InnerRadius + annulusContour.OuterRadius) / 2f * (float)Math.Sin(midAngle / 57.29577951308232);
                        // Mid is tested before every other annulus handle, so it wins over the
                        // center and the corners when they overlap.
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.Mid;
                        }
                        // The four corner handles follow, in the order outer start, outer end,
                        // inner start, inner end, each at its radius and angle.
                        p5.X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)annulusContour.StartAngle / 57.29577951308232);
                        p5.Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)annulusContour.StartAngle / 57.29577951308232);
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.OuterStart;
                        }
                        p5.X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)annulusContour.EndAngle / 57.29577951308232);
                        p5.Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)annulusContour.EndAngle / 57.29577951308232);
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.OuterEnd;
                        }
                        p5.X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)annulusContour.StartAngle / 57.29577951308232);
                        p5.Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)annulusContour.StartAngle / 57.29577951308232);
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.InnerStart;
                        }
                        p5.X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)annulusContour.EndAngle / 57.29577951308232);
                        p5.Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)annulusContour.EndAngle / 57.29577951308232);
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.InnerEnd;
                        }
                        // The center comes after the mid handle and the corners, so in a very
                        // small annulus those take precedence.
                        p5.X = annulusContour.Center.X;
                        p5.Y = annulusContour.Center.Y;
                        if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                        {
                            return (int)AnnulusContour.PosType.Center;
                        }
                        // The radial edges come from the shape's StartLine and EndLine and are
                        // tested before either arc.
                        if (IsNearLine(annulusContour.StartLine, xy))
                        {
                            return (int)AnnulusContour.PosType.StartLine;
                        }
                        if (IsNearLine(annulusContour.EndLine, xy))
                        {
                            return (int)AnnulusContour.PosType.EndLine;
                        }
                        // The inner arc is sampled every degree only when InnerRadius is positive,
                        // and a hit returns the Inner code.
                        if (annulusContour.InnerRadius > 0f)
                        {
                            // An EndAngle above StartAngle is walked directly, for example 10
                            // through 80.
                            if ((double)annulusContour.EndAngle > (double)annulusContour.StartAngle)
                            {
                                float angle = annulusContour.StartAngle;
                                while (angle <= annulusContour.EndAngle)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Inner;
                                    }
                                    angle += 1f;
                                }
                            }
                            else if ((double)annulusContour.EndAngle < (double)annulusContour.StartAngle)
                            {
                                // An EndAngle below StartAngle means the span crosses 0 degrees.
                                // The bound StartAngle + (EndAngle - StartAngle) + 360 equals
                                // EndAngle + 360, so start 350 and end 10 walk 350 through 370.
                                float angle = annulusContour.StartAngle;
                                while ((double)angle <= (double)annulusContour.StartAngle + ((double)annulusContour.EndAngle - (double)annulusContour.StartAngle) + 360.0)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Inner;
                                    }
                                    angle += 1f;
                                }
                            }
                            else
                            {
                                // Equal angles are treated as a full ring, sampled from StartAngle
                                // through StartAngle + 359.
                                float angle = annulusContour.StartAngle;
                                while (angle <= annulusContour.StartAngle + 359.0)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Inner;
                                    }
                                    angle += 1f;
                                }
                            }
                        }
                        // The outer arc repeats the same three cases at OuterRadius and returns
                        // Outer; it is reached only after every inner check missed.
                        if (annulusContour.OuterRadius > 0f)
                        {
                            if ((double)annulusContour.EndAngle > (double)annulusContour.StartAngle)
                            {
                                float angle = annulusContour.StartAngle;
                                while (angle <= annulusContour.EndAngle)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Outer;
                                    }
                                    angle += 1f;
                                }
                            }
                            else if ((double)annulusContour.EndAngle != (double)annulusContour.StartAngle)
                            {
                                // Reached only when EndAngle is below StartAngle, since the
                                // greater case was handled above, so this is the same wrapped walk
                                // as on the inner arc.
                                float angle = annulusContour.StartAngle;
                                while ((double)angle <= (double)annulusContour.StartAngle + ((double)annulusContour.EndAngle - (double)annulusContour.StartAngle) + 360.0)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Outer;
                                    }
                                    angle += 1f;
                                }
                            }
                            else
                            {
                                float angle = annulusContour.StartAngle;
                                while (angle <= annulusContour.StartAngle + 359.0)
                                {
                                    p5.X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos(angle / 57.29577951308232);
                                    p5.Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin(angle / 57.29577951308232);
                                    if (Main.GetDistance(p5, xy) <= 10.0 / viewer.ZoomScale)
                                    {
                                        return (int)AnnulusContour.PosType.Outer;
                                    }
                                    angle += 1f;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (base.Items[shapeIndex].Shape is RectangleContour)
                        {
                            RectangleContour rectangleContour = (RectangleContour)base.Items[shapeIndex].Shape;
                            // Corners are tested in the order top-left, top-right, bottom-right,
                            // bottom-left, then the center, then the four edges, and this branch
                            // returns 0 itself when all miss. Example: Left 10, Top 20, Width 30,
                            // Height 40 give corners (10,20), (40,20), (40,60) and (10,60).
                            PointContour pointContour5 = new PointContour(rectangleContour.Left, rectangleContour.Top, PointContour.PointSymbolType.Cross);
                            if (Main.GetDistance(pointContour5, xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RectangleContour.PosType.LeftUp;
                            }
                            pointContour5.X = rectangleContour.Left + rectangleContour.Width;
                            pointContour5.Y = rectangleContour.Top;
                            if (Main.GetDistance(pointContour5, xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RectangleContour.PosType.RightUp;
                            }
                            pointContour5.X = rectangleContour.Left + rectangleContour.Width;
                            pointContour5.Y = rectangleContour.Top + rectangleContour.Height;
                            if (Main.GetDistance(pointContour5, xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RectangleContour.PosType.RightDown;
                            }
                            pointContour5.X = rectangleContour.Left;
                            pointContour5.Y = rectangleContour.Top + rectangleContour.Height;
                            if (Main.GetDistance(pointContour5, xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RectangleContour.PosType.LeftDown;
                            }
                            pointContour5.X = rectangleContour.Center.X;
                            pointContour5.Y = rectangleContour.Center.Y;
                            if (Main.GetDistance(pointContour5, xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RectangleContour.PosType.Center;
                            }
                            // Edge segments come from the shape's Line method and are tested with
                            // the same one-pixel walk as any other segment.
                            LineContour edge = rectangleContour.Line(RectangleContour.PosType.TopEdge);
                            if (IsNearLine(edge, xy))
                            {
                                return (int)RectangleContour.PosType.TopEdge;
                            }
                            edge = rectangleContour.Line(RectangleContour.PosType.RightEdge);
                            if (IsNearLine(edge, xy))
                            {
                                return (int)RectangleContour.PosType.RightEdge;
                            }
                            edge = rectangleContour.Line(RectangleContour.PosType.BottomEdge);
                            if (IsNearLine(edge, xy))
                            {
                                return (int)RectangleContour.PosType.BottomEdge;
                            }
                            edge = rectangleContour.Line(RectangleContour.PosType.LeftEdge);
                            if (IsNearLine(edge, xy))
                            {
                                return (int)RectangleContour.PosType.LeftEdge;
                            }
                            return 0;
                        }
                        if (base.Items[shapeIndex].Shape is RotatedRectangleContour)
                        {
                            RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)base.Items[shapeIndex].Shape;
                            // Corner positions are requested with a scale argument of 1.
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.LeftUp, 1f), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.LeftUp;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.RightUp, 1f), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.RightUp;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.RightDown, 1f), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.RightDown;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.LeftDown, 1f), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.LeftDown;
                            }
                            // The width and height handles pass the current ZoomScale to Point
                            // instead of 1, so their positions can depend on zoom. ContourToWin
                            // passes the same argument for these codes, so the anchor it returns
                            // matches the handle that was hit.
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.WidthLeft, (float)viewer.ZoomScale), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.WidthLeft;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.WidthRight, (float)viewer.ZoomScale), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.WidthRight;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.HeightUp, (float)viewer.ZoomScale), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.HeightUp;
                            }
                            if (Main.GetDistance(rotatedRectangleContour.Point(RotatedRectangleContour.PosType.HeightDown, (float)viewer.ZoomScale), xy) <= 10.0 / viewer.ZoomScale)
                            {
                                return (int)RotatedRectangleContour.PosType.HeightDown;
                            }
                            // The four edges, then the WidthEdge and HeightEdge lines, are tested
                            // after all eight point handles; a miss falls through to the final
                            // return 0.
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.TopEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.TopEdge;
                            }
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.RightEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.RightEdge;
                            }
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.BottomEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.BottomEdge;
                            }
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.LeftEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.LeftEdge;
                            }
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.WidthEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.WidthEdge;
                            }
                            if (IsNearLine(rotatedRectangleContour.Line(RotatedRectangleContour.PosType.HeightEdge, 1f), xy))
                            {
                                return (int)RotatedRectangleContour.PosType.HeightEdge;
                            }
                        }
                        else
                        {
                            if (base.Items[shapeIndex].Shape is FreehandRegionContour)
                            {
                                FreehandRegionContour freehandRegionContour = (FreehandRegionContour)base.Items[shapeIndex].Shape;
                                // A freehand region is hit only near its stored points, not along
                                // the segments between them, and any such hit returns the single
                                // whole-region code rather than a vertex index.
                                if (freehandRegionContour.Points.Count > 0)
                                {
                                    int lastIndex = checked(freehandRegionContour.Points.Count - 1);
                                    for (int i = 0; i <= lastIndex; i = checked(i + 1))
                                    {
                                        if (Main.GetDistance(freehandRegionContour.Points[i], xy) <= 10.0 / viewer.ZoomScale)
                                        {
                                            return (int)FreehandRegionContour.PosType.FreehandRegion;
                                        }
                                    }
                                }
                                return 0;
                            }
                            if (base.Items[shapeIndex].Shape is FreehandLineContour)
                            {
                                FreehandLineContour freehandLineContour = (FreehandLineContour)base.Items[shapeIndex].Shape;
                                // Freehand lines scan vertices forward, so the lowest index wins,
                                // then test consecutive segments for the FreehandLine code.
                                if (freehandLineContour.Points.Count > 0)
                                {
                                    int lastIndex = checked(freehandLineContour.Points.Count - 1);
                                    for (int i = 0; i <= lastIndex; i = checked(i + 1))
                                    {
                                        if (Main.GetDistance(freehandLineContour.Points[i], xy) <= 10.0 / viewer.ZoomScale)
                                        {
                                            // i + 2 follows the polyline numbering, so
                                            // ContourToWin can map the code back with code - 2.
                                            return checked(i + 2);
                                        }
                                    }
                                }
                                if (freehandLineContour.Points.Count > 1)
                                {
                                    int lastIndex = checked(freehandLineContour.Points.Count - 1);
                                    for (int j = 1; j <= lastIndex; j = checked(j + 1))
                                    {
                                        LineContour segment = new LineContour
                                        {
                                            Start = 
                                            {
                                                X = freehandLineContour.Points[checked(j - 1)].X,
                                                Y = freehandLineContour.Points[checked(j - 1)].Y
                                            },
                                            End = 
                                            {
                                                X = freehandLineContour.Points[j].X,
                                                Y = freehandLineContour.Points[j].Y
                                            }
                                        };
                                        if (IsNearLine(segment, xy))
                                        {
                                            return (int)FreehandLineContour.PosType.FreehandLine;
                                        }
                                    }
                                }
                                return 0;
                            }
                        }
                    }
                }
            }
            // Reached for a miss on any shape whose branch has no return 0 of its own, and for a
            // shape that matches none of the type tests.
            return 0;
        }

        /// <summary>
        /// Returns true when point lies within 10 / ZoomScale of line. The segment is walked in
        /// one-image-pixel steps from Start. For example, a segment of length 5.6 is sampled at
        /// distances 0 to 4, so the last 0.6 is covered only by the tolerance radius.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsNearLine(LineContour line, PointF point)
        {
            // The length is in image pixels; dividing each axis difference by it gives a one-pixel
            // step along the segment.
            float length = (float)Main.GetDistance(line.Start, line.End);
            float stepX = (line.End.X - line.Start.X) / length;
            float stepY = (line.End.Y - line.Start.Y) / length;
            PointContour sample = new PointContour(line.Start.X, line.Start.Y, PointContour.PointSymbolType.Cross);
            // A segment shorter than 1 pixel runs no iterations and is never near, which also
            // means the NaN steps of a zero-length segment are never used.
            for (int i = 0; i <= length - 1f; i = checked(i + 1))
            {
                sample.X = line.Start.X + (float)i * stepX;
                sample.Y = line.Start.Y + (float)i * stepY;
                if (Main.GetDistance(sample, point) <= 10.0 / viewer.ZoomScale)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the handle code held in the contour's EditObj.Index, finds that handle's anchor in
        /// image coordinates, converts it with ImageToScreen and returns it minus (nXPos, nYPos),
        /// the offset from that display position to the anchor. Example: an anchor shown at
        /// (120,80) with nXPos 100 and nYPos 70 gives (20,10). Without an image, the new
        /// PointContour is returned unconverted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PointContour ContourToWin(int shapeIndex, int nXPos, int nYPos)
        {
            PointContour pointContour = new PointContour();
            if (viewer.Image != null)
            {
                // checked affects only integer arithmetic such as EditObj.Index - 2; the float
                // subtractions of nXPos and nYPos are not checked.
                checked
                {
                    if (base.Items[shapeIndex].Shape is PointContour)
                    {
                        // A point anchors to itself, and the code in EditObj.Index is not
                        // consulted.
                        PointContour pointContour2 = ImageToScreen((PointContour)base.Items[shapeIndex].Shape);
                        pointContour2.X -= nXPos;
                        pointContour2.Y -= nYPos;
                        pointContour = pointContour2;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is LineContour)
                    {
                        PointContour pointContour3;
                        // Every code other than End, including Start and a body grab, anchors to
                        // Start.
                        if (base.Items[shapeIndex].EditObj.Index != (int)LineContour.PosType.End)
                        {
                            pointContour3 = ImageToScreen(((LineContour)base.Items[shapeIndex].Shape).Start);
                        }
                        else
                        {
                            pointContour3 = ImageToScreen(((LineContour)base.Items[shapeIndex].Shape).End);
                        }
                        // Subtracting the given display position turns the anchor into an offset
                        // from it; each branch that handles its shape ends this way.
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is PolylineContour)
                    {
                        // Index 1, a body grab, anchors to the first point. Index n > 1 maps back
                        // to point n-2, which undoes the +2 used by HitTestContour. Index 0 leaves
                        PointContour pointContour3;
                        // the point at (0,0).
                        if (base.Items[shapeIndex].EditObj.Index == (int)PolylineContour.PosType.Polyline)
                        {
                            pointContour = ImageToScreen(((PolylineContour)base.Items[shapeIndex].Shape).Points[0]);
                        }
                        else if (base.Items[shapeIndex].EditObj.Index > 1)
                        {
                            pointContour = ImageToScreen(((PolylineContour)base.Items[shapeIndex].Shape).Points[base.Items[shapeIndex].EditObj.Index - 2]);
                        }
                        pointContour3 = pointContour;
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    // Uses the polyline mapping unchanged. Codes from HitTestContour never point
                    // at the appended closing vertex, so code - 2 stays within Points.
                    if (base.Items[shapeIndex].Shape is PolygonContour)
                    {
                        PointContour pointContour3;
                        if (base.Items[shapeIndex].EditObj.Index == (int)PolygonContour.PosType.Polygon)
                        {
                            pointContour = ImageToScreen(((PolygonContour)base.Items[shapeIndex].Shape).Points[0]);
                        }
                        else if (base.Items[shapeIndex].EditObj.Index > 1)
                        {
                            pointContour = ImageToScreen(((PolygonContour)base.Items[shapeIndex].Shape).Points[base.Items[shapeIndex].EditObj.Index - 2]);
                        }
                        pointContour3 = pointContour;
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    // HitTestContour scans curve vertices from the back but still numbers them
                    // index + 2, so the same mapping applies.
                    if (base.Items[shapeIndex].Shape is CurveContour)
                    {
                        PointContour pointContour3;
                        if (base.Items[shapeIndex].EditObj.Index == (int)CurveContour.PosType.Curve)
                        {
                            pointContour = ImageToScreen(((CurveContour)base.Items[shapeIndex].Shape).Points[0]);
                        }
                        else if (base.Items[shapeIndex].EditObj.Index > 1)
                        {
                            pointContour = ImageToScreen(((CurveContour)base.Items[shapeIndex].Shape).Points[base.Items[shapeIndex].EditObj.Index - 2]);
                        }
                        pointContour3 = pointContour;
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is ArcContour)
                    {
                        // Start and End are recomputed with the same polar formulas HitTestContour
                        // used; every other code, including Center and a body grab, anchors to the
                        // center.
                        switch ((ArcContour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            default:
                                {
                                    ArcContour arcContour = (ArcContour)base.Items[shapeIndex].Shape;
                                    PointContour point3 = arcContour.Center;
                                    // The center is converted directly; point3 only carries the
                                    // value while the offset is applied.
                                    pointContour = ImageToScreen(point3);
                                    point3 = pointContour;
                                    point3.X -= nXPos;
                                    point3.Y -= nYPos;
                                    pointContour = point3;
                                    break;
                                }
                            case ArcContour.PosType.Start:
                                {
                                    ArcContour arcContour = (ArcContour)base.Items[shapeIndex].Shape;
                                    PointContour point = new PointContour
                                    {
                                        X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos((double)arcContour.StartAngle / 57.29577951308232),
                                        Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin((double)arcContour.StartAngle / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(point);
                                    PointContour point2 = pointContour;
                                    point2.X -= nXPos;
                                    point2.Y -= nYPos;
                                    pointContour = point2;
                                    break;
                                }
                            case ArcContour.PosType.End:
                                {
                                    ArcContour arcContour = (ArcContour)base.Items[shapeIndex].Shape;
                                    PointContour point = new PointContour
                                    {
                                        X = arcContour.Center.X + arcContour.Radius * (float)Math.Cos(((double)arcContour.StartAngle + (double)arcContour.SweepAngle) / 57.29577951308232),
                                        Y = arcContour.Center.Y + arcContour.Radius * (float)Math.Sin(((double)arcContour.StartAngle + (double)arcContour.SweepAngle) / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(point);
                                    PointContour point2 = pointContour;
                                    point2.X -= nXPos;
                                    point2.Y -= nYPos;
                                    pointContour = point2;
                                    break;
                                }
                        }
                    }
                    else if (base.Items[shapeIndex].Shape is Arc1Contour)
                    {
                        PointContour point = new PointContour();
                        // Start, Mid and End map to their defining points; any other code,
                        // including the Center code that body hits return, anchors to StartPoint.
                        switch ((Arc1Contour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            case Arc1Contour.PosType.Start:
                                point = ImageToScreen(((Arc1Contour)base.Items[shapeIndex].Shape).StartPoint);
                                break;
                            case Arc1Contour.PosType.Mid:
                                point = ImageToScreen(((Arc1Contour)base.Items[shapeIndex].Shape).MidPoint);
                                break;
                            case Arc1Contour.PosType.End:
                                point = ImageToScreen(((Arc1Contour)base.Items[shapeIndex].Shape).EndPoint);
                                break;
                            default:
                                point = ImageToScreen(((Arc1Contour)base.Items[shapeIndex].Shape).StartPoint);
                                break;
                        }
                        pointContour = point;
                        pointContour.X -= nXPos;
                        pointContour.Y -= nYPos;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is OvalContour)
                    {
                        PointContour point = new PointContour();
                        // Center and the four axis points come from the shape; any other code
                        // leaves point as a new, unconverted PointContour.
                        switch ((OvalContour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            case OvalContour.PosType.Center:
                                point = ImageToScreen(((OvalContour)base.Items[shapeIndex].Shape).Center);
                                break;
                            case OvalContour.PosType.Left:
                                point = ImageToScreen(((OvalContour)base.Items[shapeIndex].Shape).Point(OvalContour.PosType.Left));
                                break;
                            case OvalContour.PosType.Right:
                                point = ImageToScreen(((OvalContour)base.Items[shapeIndex].Shape).Point(OvalContour.PosType.Right));
                                break;
                            case OvalContour.PosType.Top:
                                point = ImageToScreen(((OvalContour)base.Items[shapeIndex].Shape).Point(OvalContour.PosType.Top));
                                break;
                            case OvalContour.PosType.Bottom:
                                point = ImageToScreen(((OvalContour)base.Items[shapeIndex].Shape).Point(OvalContour.PosType.Bottom));
                                break;
                        }
                        pointContour = point;
                        pointContour.X -= nXPos;
                        pointContour.Y -= nYPos;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is AnnulusContour)
                    {
                        AnnulusContour annulusContour = (AnnulusContour)base.Items[shapeIndex].Shape;
                        // Center and Mid both anchor to the center. The Inner and Outer body codes
                        // and any other value have no case here and leave pointContour as created
                        // at the top of the method.
                        switch ((AnnulusContour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            case AnnulusContour.PosType.Center:
                            case AnnulusContour.PosType.Mid:
                                pointContour = ImageToScreen(annulusContour.Center);
                                break;
                            case AnnulusContour.PosType.StartLine:
                                {
                                    // For a radial edge the anchor follows the pointer: the
                                    // display position is converted to image space,
                                    // Main.GetVerticalPoint gives the matching point on StartLine,
                                    // and that point is converted back. System.Drawing converts
                                    // Point to PointF implicitly here.
                                    PointF point5 = new Point(nXPos, nYPos);
                                    PointContour point4 = ScreenToImage(point5);
                                    PointContour point3 = Main.GetVerticalPoint(point4, annulusContour.StartLine);
                                    pointContour = ImageToScreen(point3);
                                    break;
                                }
                            case AnnulusContour.PosType.EndLine:
                                {
                                    // Same pointer-following anchor as StartLine, measured against
                                    // EndLine.
                                    PointF point5 = new Point(nXPos, nYPos);
                                    PointContour point4 = ScreenToImage(point5);
                                    PointContour point3 = Main.GetVerticalPoint(point4, annulusContour.EndLine);
                                    pointContour = ImageToScreen(point3);
                                    break;
                                }
                            case AnnulusContour.PosType.InnerStart:
                                {
                                    // The corner anchors repeat the polar formulas HitTestContour
                                    // used, so a grabbed corner anchors exactly where it was
                                    // found.
                                    PointContour pt2 = new PointContour
                                    {
                                        X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)annulusContour.StartAngle / 57.29577951308232),
                                        Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)annulusContour.StartAngle / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(pt2);
                                    break;
                                }
                            case AnnulusContour.PosType.InnerEnd:
                                {
                                    PointContour pt = new PointContour
                                    {
                                        X = annulusContour.Center.X + annulusContour.InnerRadius * (float)Math.Cos((double)annulusContour.EndAngle / 57.29577951308232),
                                        Y = annulusContour.Center.Y + annulusContour.InnerRadius * (float)Math.Sin((double)annulusContour.EndAngle / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(pt);
                                    break;
                                }
                            case AnnulusContour.PosType.OuterStart:
                                {
                                    PointContour pt4 = new PointContour
                                    {
                                        X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)annulusContour.StartAngle / 57.29577951308232),
                                        Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)annulusContour.StartAngle / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(pt4);
                                    break;
                                }
                            case AnnulusContour.PosType.OuterEnd:
                                {
                                    PointContour pt3 = new PointContour
                                    {
                                        X = annulusContour.Center.X + annulusContour.OuterRadius * (float)Math.Cos((double)annulusContour.EndAngle / 57.29577951308232),
                                        Y = annulusContour.Center.Y + annulusContour.OuterRadius * (float)Math.Sin((double)annulusContour.EndAngle / 57.29577951308232)
                                    };
                                    pointContour = ImageToScreen(pt3);
                                    break;
                                }
                        }
                        PointContour pointContour4 = pointContour;
                        pointContour4.X -= nXPos;
                        pointContour4.Y -= nYPos;
                        pointContour = pointContour4;
                    }
                    else if (base.Items[shapeIndex].Shape is RectangleContour)
                    {
                        RectangleContour rectangleContour = (RectangleContour)base.Items[shapeIndex].Shape;
                        PointContour point6 = new PointContour();
                        // Each edge shares its anchor with a corner: the top edge with top-left,
                        // right with top-right, bottom with bottom-right and left with
                        // bottom-left. Example: Left 10, Top 20, Width 30, Height 40, with
                        // ImagePosition (0,0) and ZoomScale 1, anchor the bottom edge at (40,60).
                        switch ((RectangleContour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            case RectangleContour.PosType.LeftUp:
                            case RectangleContour.PosType.TopEdge:
                                point6.X = rectangleContour.Left;
                                point6.Y = rectangleContour.Top;
                                pointContour = ImageToScreen(point6);
                                break;
                            case RectangleContour.PosType.RightUp:
                            case RectangleContour.PosType.RightEdge:
                                point6.X = rectangleContour.Right;
                                point6.Y = rectangleContour.Top;
                                pointContour = ImageToScreen(point6);
                                break;
                            case RectangleContour.PosType.RightDown:
                            case RectangleContour.PosType.BottomEdge:
                                point6.X = rectangleContour.Left + rectangleContour.Width;
                                point6.Y = rectangleContour.Top + rectangleContour.Height;
                                pointContour = ImageToScreen(point6);
                                break;
                            case RectangleContour.PosType.LeftDown:
                            case RectangleContour.PosType.LeftEdge:
                                point6.X = rectangleContour.Left;
                                point6.Y = rectangleContour.Bottom;
                                pointContour = ImageToScreen(point6);
                                break;
                            case RectangleContour.PosType.Center:
                                pointContour = ImageToScreen(rectangleContour.Center);
                                break;
                        }
                        PointContour point5 = pointContour;
                        point5.X -= nXPos;
                        point5.Y -= nYPos;
                        pointContour = point5;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is RotatedRectangleContour)
                    {
                        PointContour point7 = new PointContour();
                        // WidthEdge and HeightEdge anchor to the center; corners use scale 1 and
                        // the width and height handles pass ZoomScale, both as in HitTestContour.
                        switch ((RotatedRectangleContour.PosType)base.Items[shapeIndex].EditObj.Index)
                        {
                            case RotatedRectangleContour.PosType.WidthEdge:
                            case RotatedRectangleContour.PosType.HeightEdge:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Center);
                                break;
                            case RotatedRectangleContour.PosType.LeftUp:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.LeftUp, 1f));
                                break;
                            case RotatedRectangleContour.PosType.RightUp:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.RightUp, 1f));
                                break;
                            case RotatedRectangleContour.PosType.RightDown:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.RightDown, 1f));
                                break;
                            case RotatedRectangleContour.PosType.LeftDown:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.LeftDown, 1f));
                                break;
                            case RotatedRectangleContour.PosType.WidthLeft:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.WidthLeft, (float)viewer.ZoomScale));
                                break;
                            case RotatedRectangleContour.PosType.WidthRight:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.WidthRight, (float)viewer.ZoomScale));
                                break;
                            case RotatedRectangleContour.PosType.HeightUp:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.HeightUp, (float)viewer.ZoomScale));
                                break;
                            case RotatedRectangleContour.PosType.HeightDown:
                                point7 = ImageToScreen(((RotatedRectangleContour)base.Items[shapeIndex].Shape).Point(RotatedRectangleContour.PosType.HeightDown, (float)viewer.ZoomScale));
                                break;
                            // Each outer edge anchors to the point GetVerticalPoint returns for
                            // the pointer on that edge, computed in image space and converted
                            // back, so the anchor moves with the pointer.
                            case RotatedRectangleContour.PosType.TopEdge:
                                {
                                    RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)base.Items[shapeIndex].Shape;
                                    PointF xy = new Point(nXPos, nYPos);
                                    PointContour p2 = ScreenToImage(xy);
                                    PointContour p = Main.GetVerticalPoint(p2, rotatedRectangleContour.Line(RotatedRectangleContour.PosType.TopEdge, 1f));
                                    p2 = ImageToScreen(p);
                                    point7 = p2;
                                    break;
                                }
                            case RotatedRectangleContour.PosType.BottomEdge:
                                {
                                    RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)base.Items[shapeIndex].Shape;
                                    PointF xy = new Point(nXPos, nYPos);
                                    PointContour p2 = ScreenToImage(xy);
                                    PointContour p = Main.GetVerticalPoint(p2, rotatedRectangleContour.Line(RotatedRectangleContour.PosType.BottomEdge, 1f));
                                    p2 = ImageToScreen(p);
                                    point7 = p2;
                                    break;
                                }
                            case RotatedRectangleContour.PosType.LeftEdge:
                                {
                                    RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)base.Items[shapeIndex].Shape;
                                    PointF xy = new Point(nXPos, nYPos);
                                    PointContour p2 = ScreenToImage(xy);
                                    PointContour p = Main.GetVerticalPoint(p2, rotatedRectangleContour.Line(RotatedRectangleContour.PosType.LeftEdge, 1f));
                                    p2 = ImageToScreen(p);
                                    point7 = p2;
                                    break;
                                }
                            case RotatedRectangleContour.PosType.RightEdge:
                                {
                                    RotatedRectangleContour rotatedRectangleContour = (RotatedRectangleContour)base.Items[shapeIndex].Shape;
                                    PointF xy = new Point(nXPos, nYPos);
                                    PointContour p2 = ScreenToImage(xy);
                                    PointContour p = Main.GetVerticalPoint(p2, rotatedRectangleContour.Line(RotatedRectangleContour.PosType.RightEdge, 1f));
                                    p2 = ImageToScreen(p);
                                    point7 = p2;
                                    break;
                                }
                        }
                        PointContour point3 = point7;
                        point3.X -= nXPos;
                        point3.Y -= nYPos;
                        pointContour = point3;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is FreehandRegionContour)
                    {
                        PointContour pointContour3;
                        // Same mapping again, although HitTestContour only returns the
                        // whole-region code for these shapes, which anchors to Points[0].
                        if (base.Items[shapeIndex].EditObj.Index == (int)FreehandRegionContour.PosType.FreehandRegion)
                        {
                            pointContour = ImageToScreen(((FreehandRegionContour)base.Items[shapeIndex].Shape).Points[0]);
                        }
                        else if (base.Items[shapeIndex].EditObj.Index > 1)
                        {
                            pointContour = ImageToScreen(((FreehandRegionContour)base.Items[shapeIndex].Shape).Points[base.Items[shapeIndex].EditObj.Index - 2]);
                        }
                        pointContour3 = pointContour;
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    if (base.Items[shapeIndex].Shape is FreehandLineContour)
                    {
                        PointContour pointContour3;
                        // Freehand line codes from the forward vertex scan map straight back to
                        // Points[code - 2].
                        if (base.Items[shapeIndex].EditObj.Index == (int)FreehandLineContour.PosType.FreehandLine)
                        {
                            pointContour = ImageToScreen(((FreehandLineContour)base.Items[shapeIndex].Shape).Points[0]);
                        }
                        else if (base.Items[shapeIndex].EditObj.Index > 1)
                        {
                            pointContour = ImageToScreen(((FreehandLineContour)base.Items[shapeIndex].Shape).Points[base.Items[shapeIndex].EditObj.Index - 2]);
                        }
                        pointContour3 = pointContour;
                        pointContour3.X -= nXPos;
                        pointContour3.Y -= nYPos;
                        pointContour = pointContour3;
                        return pointContour;
                    }
                    // The arc and annulus branches leave through here with their computed offset;
                    // a shape with no branch returns the new point untouched.
                    return pointContour;
                }
            }
            return pointContour;
        }

        /// <summary>
        /// Maps an image point to display coordinates by subtracting the viewer's ImagePosition,
        /// the image point that lands on the display origin, and multiplying by ZoomScale. Example:
        /// ImagePosition (100,50), ZoomScale 2 and point (110,60) give (20,20). The results are not
        /// rounded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PointContour ImageToScreen(PointContour point)
        {
            PointF imagePosition = viewer.ImagePosition;
            PointContour result = new PointContour();
            result.X = (float)((point.X - imagePosition.X) * viewer.ZoomScale);
            result.Y = (float)((point.Y - imagePosition.Y) * viewer.ZoomScale);
            return result;
        }

        /// <summary>
        /// Inverse of ImageToScreen: divide by ZoomScale, then add ImagePosition. With the same
        /// viewer, (20,20) gives back (110,60), so the two conversions round-trip apart from float
        /// precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PointContour ScreenToImage(PointF point)
        {
            PointF imagePosition = viewer.ImagePosition;
            PointContour result = new PointContour();
            result.X = (float)(imagePosition.X + point.X / viewer.ZoomScale);
            result.Y = (float)(imagePosition.Y + point.Y / viewer.ZoomScale);
            return result;
        }
    }
}
