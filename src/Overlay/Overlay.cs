/*
 * Keeps a named list of drawing items and paints them with GDI+ onto the image box's current
 * Graphics. Each Add method appends an OverlayStructure, whose Type says how to read its obj
 * payload, under a lock on owner.Image. It then raises OverlayChanged, records itself as
 * owner.ChangedOverlay and starts owner.RefreshTimer, while Clear notifies the owner at once
 * instead. When painting, DrawAllItems takes the same lock and DrawItem dispatches each item by
 * Type to a static routine. A positive Index switches several routines to contrast drawing, which
 * samples image pixels along the outline and repaints them in reversed colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Emgu.CV.UI.Overlay
{
    /// <summary>
    /// The instance belongs to the Overlays collection passed in as owner. That owner supplies the
    /// lock object for Items, the refresh timer and the change notices, so an Overlay is not usable
    /// on its own.
    /// </summary>
    [Serializable]
    public sealed class Overlay : Object
    {
        /// <summary>
        /// DrawTextItem maps Left, Center and Right to StringAlignment Near, Center and Far. It
        /// uses the same choice to place the background box to the right of, around, or to the left
        /// of the origin.
        /// </summary>
        public enum HorizontalTextAlignment : int { Left, Center, Right }
        /// <summary>
        /// Bottom puts the origin under the text (LineAlignment Far) and Top puts it above the text
        /// (Near). Baseline centres the text vertically on the origin (Center) rather than using
        /// the font's own baseline.
        /// </summary>
        public enum VerticalTextAlignment : int { Bottom, Top, Baseline }
        /// <summary>
        /// DrawValue is value 0, so it is the Mode of every item built with new OverlayStructure().
        /// Renderers read the four values differently: rectangles, rotated rectangles, arcs, Arc1
        /// arcs and ovals act only on DrawValue and PaintValue and draw nothing for the two Closed
        /// values. Polylines, curves and polygons give ClosedDraw and ClosedPaint their own
        /// meaning.
        /// </summary>
        public enum DrawingMode : int { DrawValue, PaintValue, ClosedDraw, ClosedPaint }
        /// <summary>
        /// Selects the renderer in DrawItem and fixes what obj must hold. Most draw routines cast
        /// obj directly, so a payload of the wrong runtime type throws InvalidCastException in the
        /// middle of painting rather than when the item is added.
        /// </summary>
        public enum DrawType : int
        {
            /// <summary>
            /// Value 0, so a default OverlayStructure is a point. obj holds a PointContour whose
            /// symbol picks a small filled square or a four-spoke cross.
            /// </summary>
            Point,
            /// <summary>
            /// obj holds a PointContour array. Every entry is drawn with DrawPointSymbol in the
            /// item colour, and this type has no contrast path.
            /// </summary>
            Points, 
            /// <summary>
            /// obj holds a LineContour, drawn without handles or arrowheads when it comes through
            /// DrawItem.
            /// </summary>
            Line, 
            /// <summary>
            /// obj holds a FreehandLineContour or a PolylineContour; any other payload yields zero
            /// points and nothing is drawn.
            /// </summary>
            Polyline, 
            /// <summary>
            /// obj may be a CurveContour, a FreehandRegionContour or a bare PointContour array.
            /// Anything else makes DrawCurveItem return without drawing.
            /// </summary>
            Curve, 
            /// <summary>
            /// obj holds a PolygonContour, cast directly when drawn.
            /// </summary>
            Polygon, 
            /// <summary>
            /// obj holds an axis-aligned RectangleContour whose Left, Top, Width and Height become
            /// the GDI+ rectangle.
            /// </summary>
            Rectangle, 
            /// <summary>
            /// obj holds a RotatedRectangleContour, whose corner points are asked from the contour
            /// itself.
            /// </summary>
            RotatedRectangle, 
            /// <summary>
            /// obj holds an ArcContour with a centre, a radius and start and sweep angles in
            /// degrees.
            /// </summary>
            Arc, 
            /// <summary>
            /// obj holds an Arc1Contour. Its Type is either Three, meaning three points on the arc,
            /// or Center, meaning MidPoint is the centre with separate start and end points.
            /// </summary>
            Arc1, 
            /// <summary>
            /// obj holds an OvalContour, drawn inside its Left, Top, Width and Height box.
            /// </summary>
            Oval, 
            /// <summary>
            /// DrawAnnulusItem reads obj as an AnnulusContour with inner and outer radii, start and
            /// end angles and a spoke interval.
            /// </summary>
            Annulus, 
            /// <summary>
            /// obj holds the PointContour anchor. The Text field supplies the string, and options
            /// supply the font, alignment, decoration, rotation and background.
            /// </summary>
            Text, 
            /// <summary>
            /// obj holds a RectangleF or a RectangleContour, and the Bitmap field holds the
            /// picture. A zero width means the picture is drawn at its own size.
            /// </summary>
            Image,
            /// <summary>
            /// obj holds a PositioningContour, drawn as its width and height edges with arrowheads,
            /// an optional circle and its centre symbol.
            /// </summary>
            Positioning
        }
        /// <summary>
        /// Flags that DrawTextItem combines into one FontStyle. Any mix is allowed, and all four
        /// false gives FontStyle.Regular.
        /// </summary>
        [Serializable]
        public struct TextDecoration
        {
            public bool Strikeout;
            public bool Underline;
            public bool Italic;
            /// <summary>
            /// Bold is applied by assignment and the other three flags are OR-ed on afterwards, so
            /// Bold with Italic yields Bold | Italic whatever order the flags were set in.
            /// </summary>
            public bool Bold;
        }

        /// <summary>
        /// One drawing request. It is a struct, so Items holds copies: editing a field of a stored
        /// item means reading the element, changing the copy and writing it back through the
        /// indexer.
        /// </summary>
        [Serializable]
        public struct OverlayStructure
        {
            public DrawType Type;
            /// <summary>
            /// Shape payload whose runtime type must match Type. Each Add overload pairs the type
            /// with its own argument type, which is how the two stay in step.
            /// </summary>
            public object obj;
            /// <summary>
            /// Used for strokes, fills, text and handle circles. Sampled contrast outlines ignore
            /// it, and Image items never set it.
            /// </summary>
            public Rgb32Value color;
            /// <summary>
            /// Read only by the shape routines that switch on it. Points, lines, text and images
            /// ignore it.
            /// </summary>
            public DrawingMode Mode;
            /// <summary>
            /// Only Text items read this. Items from the other Add methods keep the zeroed struct
            /// value, so their FontName is null.
            /// </summary>
            public OverlayTextOptions options;
            public string Text;
            /// <summary>
            /// Only read for Image items. It is drawn by reference on every paint, so it must stay
            /// undisposed for as long as the item is in Items.
            /// </summary>
            public Bitmap Bitmap;
            /// <summary>
            /// One-based index of the highlighted vertex for polylines, curves and polygons. Zero,
            /// or a value past the last vertex, highlights none. Example: 3 on a five-point
            /// polyline marks points[2].
            /// </summary>
            public int SelectNum;
            /// <summary>
            /// Any positive value switches drawing to contrast colours sampled from the image. It
            /// is the hit code of the ROI part under the mouse (ViewerRoi.HitTestContour), 0 for none.
            /// </summary>
            internal int Index;
            /// <summary>
            /// This is derived only from Index.
            /// </summary>
            public bool IsReversibleColor => Index > 0;
            /// <summary>
            /// Sets every field, as a struct constructor must, with a 12-point text option set. The
            /// Add methods use the parameterless form instead, so their items get zeroed fields
            /// apart from the ones they assign.
            /// </summary>
            public OverlayStructure(Rgb32Value color)
            {
                this.color = color;
                this.Type = DrawType.Point;
                this.obj = null;
                this.Mode = DrawingMode.DrawValue;
                this.options = new OverlayTextOptions("", 12f);
                this.Text = "";
                this.Bitmap = null;
                this.SelectNum = 0;
                Index = 0;
            }
        }
        /// <summary>
        /// Font and layout of a Text item. It is a struct, so each item keeps its own copy and
        /// later edits to the caller's variable do not reach it.
        /// </summary>
        [Serializable]
        public struct OverlayTextOptions
        {
            /// <summary>
            /// Rotation in degrees about the anchor, handed to RotateTransform. Exactly 0 takes the
            /// unrotated path, and any other value rotates the text and its background box
            /// together.
            /// </summary>
            public float Angle;
            /// <summary>
            /// TransparentColor means no box is drawn. Any other value fills a box of the measured
            /// text size, aligned like the text.
            /// </summary>
            public Rgb32Value BackgroundColor;
            public HorizontalTextAlignment HorizontalAlignment;
            public VerticalTextAlignment VerticalAlignment;
            public TextDecoration TextDecoration;
            /// <summary>
            /// DrawTextItem divides this by ZoomScale before building the font. For example, 12 at
            /// zoom 2 becomes a 6-unit font in image coordinates.
            /// </summary>
            public float FontSize;
            /// <summary>
            /// Passed to new Font unchanged. The AddText overloads without options fill it from a
            /// Language._ lookup.
            /// </summary>
            public string FontName;
            /// <summary>
            /// Gives Left and Bottom alignment, no decoration, no rotation and a transparent
            /// background.
            /// </summary>
            public OverlayTextOptions(string fontName, float fontSize)
            {
                this.FontName = fontName;
                this.FontSize = fontSize;
                this.BackgroundColor = Rgb32Value.TransparentColor;
                this.HorizontalAlignment = HorizontalTextAlignment.Left;
                this.VerticalAlignment = VerticalTextAlignment.Bottom;
                this.TextDecoration.Bold = false;
                this.TextDecoration.Italic = false;
                this.TextDecoration.Strikeout = false;
                this.TextDecoration.Underline = false;
                this.Angle = 0;
                this.BackgroundColor = Rgb32Value.TransparentColor;
            }
            /// <summary>
            /// Same defaults as the two-argument form except for the chosen horizontal alignment.
            /// </summary>
            public OverlayTextOptions(string fontName, float fontSize, HorizontalTextAlignment alignment)
            {
                this.FontName = fontName;
                this.FontSize = fontSize;
                this.HorizontalAlignment = alignment;
                this.VerticalAlignment = VerticalTextAlignment.Bottom;
                this.TextDecoration.Bold = false;
                this.TextDecoration.Italic = false;
                this.TextDecoration.Strikeout = false;
                this.TextDecoration.Underline = false;
                this.Angle = 0;
                this.BackgroundColor = Rgb32Value.TransparentColor;
            }
        }

        /// <summary>
        /// Receives the overlay whose items changed. It runs before the owner is told about the
        /// change.
        /// </summary>
        public delegate void OverlayChangedEventHandler(Overlay sender);

        string name;
        /// <summary>
        /// Collection that created this overlay. Its Image is the lock object for Items, and its
        /// ChangedOverlay, RefreshTimer and RaiseOverlaysChanged carry the change notices.
        /// </summary>
        internal Overlays owner;
        /// <summary>
        /// The list reference is fixed but its contents are not. Adding or removing straight on it
        /// skips both the lock on owner.Image and the change notification, so no refresh is
        /// requested for such edits.
        /// </summary>
        public readonly List<OverlayStructure> Items;
        /// <summary>
        /// Red when the overlay is created. It is read at the moment an overload without a colour
        /// adds an item, so assigning a new value later leaves existing items as they were.
        /// </summary>
        public Rgb32Value DefaultColor;
        /// <summary>
        /// Handle radius before zoom scaling. Routines use R = Radius / ZoomScale and a box 2R
        /// wide, so at zoom 2 a handle circle is 4 image units across.
        /// </summary>
        public const int Radius = 4;

        /// <summary>
        /// Internal, so overlays are made by Overlays, which passes itself as owner. Name cannot
        /// change afterwards because its setter is private.
        /// </summary>
        internal Overlay(string Name, Overlays Overlays)
        {
            Items = new List<OverlayStructure>();
            this.DefaultColor = Rgb32Value.RedColor;
            this.Name = Name;
            this.owner = Overlays;
        }
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        /// <summary>
        /// Read without the lock, so on another thread the count can change before the caller acts
        /// on it.
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }
        /// <summary>
        /// Empties the list under the lock, then notifies at once through doOverLayNow instead of
        /// starting the refresh timer. The lock throws ArgumentNullException while owner.Image is
        /// null, as do the locks in every Add method.
        /// </summary>
        public void Clear()
        {
            lock (owner.Image)
            {
                Items.Clear();
            }
            doOverLayNow();
        }
        /// <summary>
        /// Requests a deferred refresh without touching Items. It does nothing while owner.Image is
        /// null.
        /// </summary>
        public void Merge()
        {
            if (owner.Image != null)
            {
                doOverLayDeferred();
            }
        }

        /// <summary>
        /// Raised on whichever thread changed the overlay, after the change and outside the lock.
        /// </summary>
        public event OverlayChangedEventHandler OverlayChanged;

        /// <summary>
        /// Shared tail of every Add method: it notifies listeners, marks this overlay as the
        /// owner's ChangedOverlay and starts RefreshTimer, so the repaint waits for the timer
        /// rather than following each Add. ChangedOverlay is a single field, so if two overlays
        /// change before the timer fires only the later one is recorded there.
        /// </summary>
        void doOverLayDeferred()
        {
            OverlayChanged?.Invoke(this);
            owner.ChangedOverlay = this;
            owner.RefreshTimer.Start();
        }

        /// <summary>
        /// Runs the same first two steps as the deferred path, then passes the overlay it has just
        /// stored straight to RaiseOverlaysChanged.
        /// </summary>
        void doOverLayNow()
        {
            OverlayChanged?.Invoke(this);
            owner.ChangedOverlay = this;
            owner.RaiseOverlaysChanged(owner.ChangedOverlay);
        }
        /// <summary>
        /// Uses DefaultColor and keeps whatever symbol the point already carries. Like every Add
        /// method it builds the item inside the lock and notifies only after releasing it.
        /// </summary>
        public void AddPoint(PointContour point)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Point;
                s.color = DefaultColor;
                s.obj = point;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Writes symbol onto point before storing it, then uses DefaultColor.
        /// </summary>
        public void AddPoint(PointContour point, PointContour.PointSymbolType symbol)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Point;
                s.color = DefaultColor;
                point.symbol = symbol;
                s.obj = point;
                Items.Add(s);
            }
            doOverLayDeferred();
        }
        /// <summary>
        /// Same as the first overload but with an explicit colour; the point keeps its own symbol.
        /// </summary>
        public void AddPoint(PointContour point, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Point;
                s.color = color;
                s.obj = point;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Sets both the colour and the symbol; the symbol is written onto point before the item is
        /// stored.
        /// </summary>
        public void AddPoint(PointContour point, Rgb32Value color, PointContour.PointSymbolType symbol)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Point;
                s.color = color;
                point.symbol = symbol;
                s.obj = point;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Adds a positioning marker in DefaultColor. DrawPositioningItem later draws its width
        /// edge with a double arrow, its height edge with an arrow, a circle when Radius is
        /// positive, and its centre symbol.
        /// </summary>
        public void AddPositioningContour(PositioningContour Positioning)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Positioning;
                s.color = DefaultColor;
                s.obj = Positioning;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour, which is used for every part of
        /// the marker.
        /// </summary>
        public void AddPositioningContour(PositioningContour Positioning, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Positioning;
                s.color = color;
                s.obj = Positioning;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Stores points.ToArray(), a new array, so assigning other elements into the caller's
        /// array afterwards does not change this item. A null array throws from ToArray before
        /// anything is added.
        /// </summary>
        public void AddPoints(PointContour[] points)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Points;
                s.color = DefaultColor;
                s.obj = points.ToArray();
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour for every point in the array.
        /// </summary>
        public void AddPoints(PointContour[] points, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Points;
                s.color = color;
                s.obj = points.ToArray();
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Sets symbol on every element of the caller's array before copying it, so the caller's
        /// array shows the new symbol afterwards. A zero-length array still adds an item, which
        /// draws nothing.
        /// </summary>
        public void AddPoints(PointContour[] points, Rgb32Value color, PointContour.PointSymbolType symbol)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Points;
                s.color = color;
                for (int i = 0; i < points.Length; i++)
                {
                    points[i].symbol = symbol;
                }
                s.obj = points.ToArray();
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// DrawItem reaches DrawLineItem with its default arguments, so lines added here draw as
        /// bare segments without handles or arrowheads.
        /// </summary>
        public void AddLine(LineContour line)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Line;
                s.color = DefaultColor;
                s.obj = line;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddLine(LineContour line, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Line;
                s.color = color;
                s.obj = line;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Sets Mode to DrawValue, which draws open segments between consecutive points and never
        /// joins the last point to the first.
        /// </summary>
        public void AddPolyline(PolylineContour Polyline)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polyline;
                s.color = DefaultColor;
                s.obj = Polyline;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        public void AddPolyline(PolylineContour Polyline, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polyline;
                s.color = color;
                s.obj = Polyline;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// With more than two points, drawMode chooses open segments (DrawValue or PaintValue), a
        /// closed outline (ClosedDraw) or a filled shape (ClosedPaint). One or two points ignore
        /// it.
        /// </summary>
        public void AddPolyline(PolylineContour Polyline, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polyline;
                s.color = color;
                s.obj = Polyline;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// With more than three points, DrawValue draws an open GDI+ cardinal spline through them.
        /// Exactly three points are drawn as the circular arc through all three, and two points as
        /// a line.
        /// </summary>
        public void AddCurve(CurveContour Curve)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Curve;
                s.color = DefaultColor;
                s.obj = Curve;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        public void AddCurve(CurveContour Curve, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Curve;
                s.color = color;
                s.obj = Curve;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// ClosedDraw closes the spline, while PaintValue and ClosedPaint both fill it as a closed
        /// curve. These modes only matter above three points.
        /// </summary>
        public void AddCurve(CurveContour Curve, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Curve;
                s.color = color;
                s.obj = Curve;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// In DrawValue mode DrawPolygon still joins the last point to the first, so a polygon
        /// added here is drawn closed.
        /// </summary>
        public void AddPolygon(PolygonContour Polygon)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polygon;
                s.color = DefaultColor;
                s.obj = Polygon;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        public void AddPolygon(PolygonContour Polygon, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polygon;
                s.color = color;
                s.obj = Polygon;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// PaintValue and ClosedPaint fill the polygon, while DrawValue and ClosedDraw outline it.
        /// A two-point polygon is a single line whatever the mode.
        /// </summary>
        public void AddPolygon(PolygonContour Polygon, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Polygon;
                s.color = color;
                s.obj = Polygon;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Builds a 12-point text option set whose font name comes from Language._ with a fixed
        /// key. The text is anchored at origin, left and bottom aligned, with no background.
        /// </summary>
        public void AddText(string text, PointContour origin)
        {
            lock (owner.Image)
            {
                OverlayTextOptions ops = new OverlayTextOptions(Language._("JZADR8EF1A"), 12f);
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Text;
                s.color = DefaultColor;
                s.obj = origin;
                s.options = ops;
                s.Text = text;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit text colour.
        /// </summary>
        public void AddText(string text, PointContour origin, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayTextOptions ops = new OverlayTextOptions(Language._("JZADR8EF1A"), 12f);
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Text;
                s.color = color;
                s.obj = origin;
                s.options = ops;
                s.Text = text;
                Items.Add(s);
            }
            doOverLayDeferred();
        }
                       
        /// <summary>
        /// Takes options exactly as given, so the font name, size, alignment, decoration, angle and
        /// background all come from the caller.
        /// </summary>
        public void AddText(string text, PointContour origin, Rgb32Value color, OverlayTextOptions options)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Text;
                s.color = color;
                s.obj = origin;
                s.options = options;
                s.Text = text;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Stored as an ArcContour item. DrawArcItem skips arcs whose Radius is not positive, so
        /// such an item stays in the list but draws nothing.
        /// </summary>
        public void AddArc(ArcContour arc)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc;
                s.color = DefaultColor;
                s.obj = arc;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddArc(ArcContour arc, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc;
                s.color = color;
                s.obj = arc;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// PaintValue fills the pie between the centre and the arc. ClosedDraw and ClosedPaint draw
        /// nothing for this type.
        /// </summary>
        public void AddArc(ArcContour arc,Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc;
                s.color = color;
                s.obj = arc;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same overload name for an Arc1Contour, stored with Type Arc1 so that DrawArc1Item builds
        /// the curve point by point.
        /// </summary>
        public void AddArc(Arc1Contour arc)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc1;
                s.color = DefaultColor;
                s.obj = arc;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddArc(Arc1Contour arc, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc1;
                s.color = color;
                s.obj = arc;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// DrawValue strokes the generated points and PaintValue fills them as a closed curve. The
        /// Closed modes draw nothing for Arc1 items.
        /// </summary>
        public void AddArc(Arc1Contour arc, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Arc1;
                s.color = color;
                s.obj = arc;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// DrawRectangleItem outlines the rectangle in DrawValue mode and fills it in PaintValue
        /// mode.
        /// </summary>
        public void AddRectangle(RectangleContour rect)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Rectangle;
                s.color = DefaultColor;
                s.obj = rect;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddRectangle(RectangleContour rect, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Rectangle;
                s.color = color;
                s.obj = rect;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// ClosedDraw and ClosedPaint draw nothing for rectangles; only DrawValue and PaintValue
        /// produce output.
        /// </summary>
        public void AddRectangle(RectangleContour rect, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Rectangle;
                s.color = color;
                s.obj = rect;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// The contour's first four points form the outline in DrawValue mode.
        /// </summary>
        public void AddRotatedRectangle(RotatedRectangleContour rect)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.RotatedRectangle;
                s.color = DefaultColor;
                s.obj = rect;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddRotatedRectangle(RotatedRectangleContour rect, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.RotatedRectangle;
                s.color = color;
                s.obj = rect;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// PaintValue fills the four corner points as a polygon; the Closed modes draw nothing.
        /// </summary>
        public void AddRotatedRectangle(RotatedRectangleContour rect, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.RotatedRectangle;
                s.color = color;
                s.obj = rect;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// DrawOvalItem draws the ellipse inside the contour's Left, Top, Width and Height.
        /// </summary>
        public void AddOval(OvalContour oval)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Oval;
                s.color = DefaultColor;
                s.obj = oval;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Same as the previous overload with an explicit colour.
        /// </summary>
        public void AddOval(OvalContour oval, Rgb32Value color)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Oval;
                s.color = color;
                s.obj = oval;
                s.Mode = DrawingMode.DrawValue;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// PaintValue fills the ellipse; the Closed modes draw nothing.
        /// </summary>
        public void AddOval(OvalContour oval, Rgb32Value color, DrawingMode drawMode)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Oval;
                s.color = color;
                s.obj = oval;
                s.Mode = drawMode;
                Items.Add(s);
            }
            doOverLayDeferred();
        }
                         
        /// <summary>
        /// Stores a zero-size RectangleF at origin, which DrawImageItem reads as "draw at the
        /// bitmap's own size". No colour is set, and the bitmap must not be disposed while the item
        /// remains.
        /// </summary>
        public void AddBitmap(Bitmap bitmap, PointF origin)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Image;
                s.obj = new RectangleF(origin.X, origin.Y, 0, 0);
                s.Bitmap = bitmap;
                Items.Add(s);
            }
            doOverLayDeferred();
        }
        
        /// <summary>
        /// Stretches the bitmap into rect when painted. A rect of zero width falls back to the
        /// bitmap's own size at rect.Location, whatever its height.
        /// </summary>
        public void AddBitmap(Bitmap bitmap, RectangleF rect)
        {
            lock (owner.Image)
            {
                OverlayStructure s = new OverlayStructure();
                s.Type = DrawType.Image;
                s.obj = rect;
                s.Bitmap = bitmap;
                Items.Add(s);
            }
            doOverLayDeferred();
        }

        /// <summary>
        /// Takes the same lock as the Add methods and Clear, so the foreach never sees the list
        /// change under it from those callers. It skips all work when there is no image box, no
        /// VisionImage or no item.
        /// </summary>
        internal void DrawAllItems(ImageBox imageBox)
        {
            lock (owner.Image)
            {
                if (imageBox != null && imageBox.VisionImage != null && Items.Count > 0)
                {
                    foreach (OverlayStructure os in Items)
                    {
                        DrawItem(imageBox, os);
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing unless imageBox.currentGraphics is set. The static Draw routines below
        /// never check it themselves, so they must be called on this path or with a live Graphics.
        /// </summary>
        internal void DrawItem(ImageBox imageBox, OverlayStructure os)
        {
            if (imageBox.currentGraphics != null)
            {
                switch (os.Type)
                {
                    case DrawType.Annulus:
                        break;
                    case DrawType.Positioning:
                        DrawPositioningItem(imageBox, os);
                        break;
                    case DrawType.Point:
                        DrawPointItem(imageBox, os);
                        break;
                    case DrawType.Points:
                        // A Points item has no contrast form: each entry is drawn with its own
                        // symbol in the item colour.
                        PointContour[] points = (PointContour[])os.obj;
                        for (int i = 0; i < points.Length; i++)
                        {
                            DrawPointSymbol(imageBox, points[i], os.color);
                        }
                        break;
                    case DrawType.Line:
                        DrawLineItem(imageBox, os);
                        break;
                    case DrawType.Polyline:
                        DrawPolylineItem(imageBox, os);
                        break;
                    case DrawType.Curve:
                        DrawCurveItem(imageBox, os);
                        break;
                    case DrawType.Polygon:
                        DrawPolygonItem(imageBox, os);
                        break;
                    case DrawType.Rectangle:
                        DrawRectangleItem(imageBox, os);
                        break;
                    case DrawType.RotatedRectangle:
                        DrawRotatedRectangleItem(imageBox, os);
                        break;
                    case DrawType.Arc:
                        DrawArcItem(imageBox, os);
                        break;
                    case DrawType.Arc1:
                        DrawArc1Item(imageBox, os);
                        break;
                    case DrawType.Oval:
                        DrawOvalItem(imageBox, os);
                        break;
                    case DrawType.Text:
                        DrawTextItem(imageBox, os);
                        break;
                    case DrawType.Image:
                        DrawImageItem(imageBox, os);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rotates pointP about pointC by angle in radians, since Math.Cos and Math.Sin take
        /// radians. Example: P (2, 0) about C (0, 0) by π/2 gives (0, 2).
        /// </summary>
        internal static PointContour RotatePoint(PointContour pointP, PointContour pointC, double angle)
        {
            PointContour pr = new PointContour();
            pr.X = (float)((pointP.X - pointC.X) * Math.Cos(angle) - (pointP.Y - pointC.Y) * Math.Sin(angle) + pointC.X);
            pr.Y = (float)((pointP.X - pointC.X) * Math.Sin(angle) + (pointP.Y - pointC.Y) * Math.Cos(angle) + pointC.Y);
            return pr;
        }

        /// <summary>
        /// Draws a point in a fixed colour. Pixel fills a 2 by 2 square centred on it, Cross draws
        /// four spokes, and any other symbol value draws nothing.
        /// </summary>
        internal static void DrawPointSymbol(ImageBox imageBox, PointContour point, Rgb32Value color)
        {
            LineContour l = new LineContour();
            Pen p = new Pen(color.Color);
            p.Width = (float)(1 / imageBox.ZoomScale);
            using (p)
            {
                // Outer spoke radius in image units. Unlike pen widths it is not divided by
                // ZoomScale, so the cross grows on screen as the zoom increases.
                double R = 8;
                switch (point.symbol)
                {
                    case PointContour.PointSymbolType.Pixel:

                        using (SolidBrush brush = new SolidBrush(color.Color))
                        {
                            imageBox.currentGraphics.FillRectangle(brush, new RectangleF(point.X - 1, point.Y - 1, 2, 2));
                        }
                        break;
                    case PointContour.PointSymbolType.Cross:
                        // Spoke i points at Weight + 270·i degrees, that is 0, 270, 540 and 810,
                        // which wrap to 0°, 270°, 180° and 90°. The spokes are therefore 90° apart
                        // and turned by point.Weight, and each runs from radius 8 in to radius 3,
                        // leaving the centre open. Dividing by 57.29577951308232 (180/π) converts
                        // degrees to radians.
                        for (int i = 0; i < 4; i++)
                        {
                            l.Start.X = (float)(point.X + R * Math.Cos(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                            l.Start.Y = (float)(point.Y + R * Math.Sin(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                            l.End.X = (float)(point.X + 3 * Math.Cos(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                            l.End.Y = (float)(point.Y + 3 * Math.Sin(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                            DrawLineWithColor(imageBox, l, color);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same shapes as DrawPointSymbol, coloured from the image. The Pixel square takes the
        /// reversible colour of the pixel under the point, and each cross spoke goes through
        /// DrawLineContrast. It needs imageBox.VisionImage to be set.
        /// </summary>
        internal static void DrawContrastPoint(ImageBox imageBox, PointContour point)
        {
            LineContour l = new LineContour();
            double R = 8;
            switch (point.symbol)
            {
                case PointContour.PointSymbolType.Pixel:
                    // One pixel lookup at the point decides the colour of the whole 2 by 2 square.
                    Rgb32Value color = imageBox.VisionImage.GetPixel(point).Color.ReversibleColor;
                    Brush brush = new SolidBrush(color.Color);
                    using (brush)
                    {
                        imageBox.currentGraphics.FillRectangle(brush, new RectangleF(point.X - 1, point.Y - 1, 2, 2));
                    }
                    break;
                case PointContour.PointSymbolType.Cross:

                    // Same spoke geometry as DrawPointSymbol, but each spoke is sampled and
                    // repainted pixel by pixel, so one spoke can change colour along its length.
                    for (int i = 0; i < 4; i++)
                    {
                        l.Start.X = (float)(point.X + R * Math.Cos(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                        l.Start.Y = (float)(point.Y + R * Math.Sin(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                        l.End.X = (float)(point.X + 3 * Math.Cos(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                        l.End.Y = (float)(point.Y + 3 * Math.Sin(point.Weight / 57.29577951308232 + 270 / 57.29577951308232 * i));
                        DrawLineContrast(imageBox, l);
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the contrast point when Index is positive and the coloured symbol otherwise.
        /// </summary>
        internal static void DrawPointItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            PointContour p = (PointContour)os.obj;
            if (os.IsReversibleColor)
                DrawContrastPoint(imageBox, p);
            else
                DrawPointSymbol(imageBox, p, os.color);
        }

        /// <summary>
        /// PosiContour is passed where a PointContour is expected, so it serves as its own centre
        /// for the circle and the symbol. The width edge gets a double arrow and the height edge
        /// one arrowhead; with arrow true both heads are a fixed 32 image units long.
        /// </summary>
        internal static void DrawPositioningWithColor(ImageBox imageBox, PositioningContour PosiContour, Rgb32Value color)
        {
            DrawLineWithColor(imageBox, PosiContour.Line(PositioningContour.PosType.WidthEdge), color, true, LineContour.LineType.DoubleArrow);
            DrawLineWithColor(imageBox, PosiContour.Line(PositioningContour.PosType.HeightEdge), color, true, LineContour.LineType.Arrow);
            // A circle of diameter 2·Radius is added only when Radius is positive.
            if (PosiContour.Radius > 0)
            {
                OvalContour oval = new OvalContour(PosiContour, PosiContour.Radius * 2, PosiContour.Radius * 2);
                DrawOvalOutline(imageBox, oval, color);
            }
            DrawPointSymbol(imageBox, PosiContour, color);
        }

        /// <summary>
        /// Contrast version of the marker: both edges and the optional circle are sampled from the
        /// image, and the centre becomes a contrast point.
        /// </summary>
        internal static void DrawPositioningContrast(ImageBox imageBox, PositioningContour PosiContour)
        {
            DrawLineContrast(imageBox, PosiContour.Line(PositioningContour.PosType.WidthEdge), true, LineContour.LineType.DoubleArrow);
            DrawLineContrast(imageBox, PosiContour.Line(PositioningContour.PosType.HeightEdge), true, LineContour.LineType.Arrow);
            if (PosiContour.Radius > 0)
            {
                OvalContour oval = new OvalContour(PosiContour, PosiContour.Radius * 2, PosiContour.Radius * 2);
                Color[] cs = AnalysisScanProfileOval(imageBox, oval);
                DrawScanProfileOval(imageBox, oval, cs);
            }

            DrawContrastPoint(imageBox, PosiContour);
        }

        /// <summary>
        /// Selects the contrast or coloured positioning drawing from the item's Index.
        /// </summary>
        internal static void DrawPositioningItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            PositioningContour p = (PositioningContour)os.obj;
            if (os.IsReversibleColor)
            {
                DrawPositioningContrast(imageBox, p);
            }
            else
            {
                DrawPositioningWithColor(imageBox, p, os.color);
            }
        }

        /// <summary>
        /// From DrawItem the defaults apply, so type is None and neither handles nor arrowheads are
        /// drawn.
        /// </summary>
        internal static void DrawLineItem(ImageBox imageBox, Overlay.OverlayStructure os, bool arrow = false, LineContour.LineType type = LineContour.LineType.None)
        {
            LineContour line = (LineContour)os.obj;
            if (os.IsReversibleColor == true)
                DrawLineContrast(imageBox, line, arrow, type);
            else
                DrawLineWithColor(imageBox, line, os.color, arrow, type);
        }

        /// <summary>
        /// Draws the segment, then adds decorations by type. DragStart, DragStartEnd and
        /// DragStartArrow put a handle at Start; DragEnd and DragStartEnd put one at End. Arrow,
        /// DragStartArrow, DragStartDoubleArrow and DoubleArrow add a head at End, and the two
        /// double types add a second head at ArrowEnd.
        /// </summary>
        internal static void DrawLineWithColor(ImageBox imageBox, LineContour line, Rgb32Value color, bool arrow = false, LineContour.LineType type = LineContour.LineType.None)
        {
            PointF startP = new PointF();
            PointF endP = new PointF();
            startP.X = line.Start.X;
            startP.Y = line.Start.Y;
            endP.X = line.End.X;
            endP.Y = line.End.Y;
            // Handle diameter of 8/ZoomScale, e.g. 4 image units at zoom 2, which keeps the
            // handles the same size on screen as the zoom changes.
            float r = (float)(8 / imageBox.ZoomScale);
            Pen p = new Pen(color.Color);
            p.Width = (float)(1 / imageBox.ZoomScale);
            using (p)
            using (SolidBrush brush = new SolidBrush(color.Color))
            {
                imageBox.currentGraphics.DrawLine(p, startP, endP); // 선 그리기 
                if (type == LineContour.LineType.DragStart || type == LineContour.LineType.DragStartEnd || type == LineContour.LineType.DragStartArrow)
                {
                    OvalContour oval = new OvalContour(line.Start.X, line.Start.Y, r, r);
                    DrawOvalOutline(imageBox, oval, color);
                }

                if (type == LineContour.LineType.DragEnd || type == LineContour.LineType.DragStartEnd)
                {
                    OvalContour oval = new OvalContour(line.End.X, line.End.Y, r, r);
                    DrawOvalOutline(imageBox, oval, color);
                }

                // Head at End with two corners r back along line.Angle + 180° ± 15°. Example:
                // Angle 0, End (100, 100) and r 16 give corners near (84.5, 95.9) and (84.5,
                // 104.1). With arrow true r is a fixed 32 image units; otherwise 16/ZoomScale
                // keeps the head constant on screen.
                if (type == LineContour.LineType.Arrow || type == LineContour.LineType.DragStartArrow || type == LineContour.LineType.DragStartDoubleArrow || type == LineContour.LineType.DoubleArrow)
                {
                    List<PointF> points = new List<PointF>();
                    PointF p2 = new PointF();
                    if (arrow)
                        r = 32;
                    else
                        r = (float)(16 / imageBox.ZoomScale);
                    PointF p1 = line.End.ToPointF;
                    points.Add(p1);
                    p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + line.End.X);
                    p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + line.End.Y);
                    points.Add(p2);
                    p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + line.End.X);
                    p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + line.End.Y);
                    points.Add(p2);
                    points.Add(p1);
                    // Anti-aliasing is switched on only for the filled head and then set back to
                    // None, NearestNeighbor and Default. The rest of the overlay keeps drawing
                    // with those settings, so any change here must keep the reset.
                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.HighQuality;

                    imageBox.currentGraphics.FillPolygon(brush, points.ToArray());
                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.None;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.Default;
                }

                // Second head for the double types, drawn at line.ArrowEnd with a wider ±20°
                // opening. Its corners are also placed back along line.Angle + 180° from its tip.
                if (type == LineContour.LineType.DragStartDoubleArrow || type == LineContour.LineType.DoubleArrow)
                {
                    List<PointF> points = new List<PointF>();
                    PointF p2 = new PointF();
                    if (arrow)
                        r = 32;
                    else
                        r = (float)(16 / imageBox.ZoomScale);
                    PointF p1 = line.ArrowEnd.ToPointF;
                    points.Add(p1);
                    p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 + 20 / 57.29577951308232 + Math.PI) + p1.X);
                    p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 + 20 / 57.29577951308232 + Math.PI) + p1.Y);
                    points.Add(p2);
                    p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 - 20 / 57.29577951308232 + Math.PI) + p1.X);
                    p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 - 20 / 57.29577951308232 + Math.PI) + p1.Y);
                    points.Add(p2);
                    points.Add(p1);

                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.HighQuality;

                    imageBox.currentGraphics.FillPolygon(brush, points.ToArray());
                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.None;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.Default;
                }
            }
        }

        /// <summary>
        /// Samples the image along the line and repaints each sample in its reversible colour, then
        /// adds the same decorations as DrawLineWithColor. Here handles are sampled circles, and
        /// arrowheads are filled with the last sample's colour, which is also the return value.
        /// </summary>
        internal static Color DrawLineContrast(ImageBox imageBox, LineContour line, bool arrow = false, LineContour.LineType type = LineContour.LineType.None)
        {
            // The sampler and the painter step along the line in the same way, which keeps each
            // colour on the spot it was read from.
            Color[] cs = AnalysisScanProfileLine(imageBox, line);
            DrawScanProfileLine(imageBox, line, cs);
            float r = (float)(8 / imageBox.ZoomScale);

            if (type == LineContour.LineType.DragStart || type == LineContour.LineType.DragStartEnd || type == LineContour.LineType.DragStartArrow)
            {
                OvalContour oval = new OvalContour(line.Start.X, line.Start.Y, r, r);
                Color[] cs1 = AnalysisScanProfileOval(imageBox, oval);
                DrawScanProfileOval(imageBox, oval, cs1);
            }
            if (type == LineContour.LineType.DragEnd || type == LineContour.LineType.DragStartEnd)
            {
                OvalContour oval = new OvalContour(line.End.X, line.End.Y, r, r);
                Color[] cs1 = AnalysisScanProfileOval(imageBox, oval);
                DrawScanProfileOval(imageBox, oval, cs1);
            }
            if (type == LineContour.LineType.Arrow || type == LineContour.LineType.DragStartArrow || type == LineContour.LineType.DragStartDoubleArrow || type == LineContour.LineType.DoubleArrow)
            {
                List<PointF> points = new List<PointF>();
                PointF p2 = new PointF();
                if (arrow)
                    r = 32;
                else
                    r = (float)(16 / imageBox.ZoomScale);
                PointF p1 = line.End.ToPointF;
                points.Add(p1);
                p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + line.End.X);
                p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + line.End.Y);
                points.Add(p2);
                p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + line.End.X);
                p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + line.End.Y);
                points.Add(p2);
                points.Add(p1);
                using (SolidBrush brush = new SolidBrush(cs[cs.Length - 1]))
                {
                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.HighQuality;

                    imageBox.currentGraphics.FillPolygon(brush, points.ToArray());
                }
                imageBox.currentGraphics.SmoothingMode = SmoothingMode.None;
                imageBox.currentGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                imageBox.currentGraphics.CompositingQuality = CompositingQuality.Default;
            }
            if (type == LineContour.LineType.DragStartDoubleArrow || type == LineContour.LineType.DoubleArrow)
            {
                List<PointF> points = new List<PointF>();
                PointF p2 = new PointF();
                if (arrow)
                    r = 32;
                else
                    r = (float)(16 / imageBox.ZoomScale);
                PointContour pos = line.ArrowEnd;
                PointF p1 = pos.ToPointF;
                points.Add(p1);
                p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 + 20 / 57.29577951308232 + Math.PI) + pos.X);
                p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 + 20 / 57.29577951308232 + Math.PI) + pos.Y);
                points.Add(p2);
                p2.X = (float)(r * Math.Cos(line.Angle / 57.29577951308232 - 20 / 57.29577951308232 + Math.PI) + pos.X);
                p2.Y = (float)(r * Math.Sin(line.Angle / 57.29577951308232 - 20 / 57.29577951308232 + Math.PI) + pos.Y);
                points.Add(p2);
                points.Add(p1);
                using (SolidBrush brush = new SolidBrush(cs[cs.Length - 1]))
                {
                    imageBox.currentGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    imageBox.currentGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    imageBox.currentGraphics.CompositingQuality = CompositingQuality.HighQuality;

                    imageBox.currentGraphics.FillPolygon(brush, points.ToArray());
                }
                imageBox.currentGraphics.SmoothingMode = SmoothingMode.None;
                imageBox.currentGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                imageBox.currentGraphics.CompositingQuality = CompositingQuality.Default;
            }
            // For a line of positive length the scan takes at least the sample at distance 0, so
            // cs has an element to return.
            return cs[cs.Length - 1];
        }

        /// <summary>
        /// Contrast items go to DrawReversiblePolyline. Otherwise the points are stroked or filled
        /// in the item colour with a pen 1/ZoomScale wide.
        /// </summary>
        internal static void DrawPolylineItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            if (os.IsReversibleColor == true)
            {
                DrawReversiblePolyline(imageBox, os);
            }
            else
            {
                PointF[] points = new PointF[0];
                Pen p = new Pen(os.color.Color);
                p.Width = (float)(1 / imageBox.ZoomScale);
                using (p)
                {
                    // FreehandLineContour is tried before PolylineContour, and the chosen points
                    // are copied into a PointF array for GDI+.
                    FreehandLineContour fpoly = os.obj as FreehandLineContour;
                    if (fpoly != null)
                    {
                        points = new PointF[fpoly.Points.Count()];
                        for (int i = 0; i < points.Length; i++)
                        {
                            points[i].X = fpoly.Points[i].X;
                            points[i].Y = fpoly.Points[i].Y;
                        }
                    }
                    else
                    {
                        PolylineContour poly = os.obj as PolylineContour;
                        if (poly != null)
                        {
                            points = new PointF[poly.Points.Count()];
                            for (int i = 0; i < points.Length; i++)
                            {
                                points[i].X = poly.Points[i].X;
                                points[i].Y = poly.Points[i].Y;
                            }
                        }
                    }

                    // No points draws nothing, one point draws a 2-unit circle, and two points
                    // draw a single segment. Mode only matters above two points.
                    if (points.Length == 0)
                        return;
                    if (points.Length == 1)
                    {
                        imageBox.currentGraphics.DrawEllipse(p, new RectangleF(points[0].X - 1, points[0].Y - 1, 2, 2));
                    }
                    if (points.Length == 2)
                    {
                        imageBox.currentGraphics.DrawLine(p, points[0], points[1]);
                    }
                    if (points.Length > 2)
                    {
                        switch (os.Mode)
                        {
                            // DrawValue and PaintValue both draw open segments; only ClosedPaint
                            // fills a polyline.
                            case DrawingMode.DrawValue:
                                for (int i = 1; i < points.Length; i++)
                                {
                                    imageBox.currentGraphics.DrawLine(p, points[i - 1], points[i]); // 선 그리기
                                }
                                break;
                            case DrawingMode.PaintValue:
                                for (int i = 1; i < points.Length; i++)
                                {
                                    imageBox.currentGraphics.DrawLine(p, points[i - 1], points[i]); // 선 그리기
                                }
                                break;
                            // DrawPolygon joins the last point back to the first, which is the
                            // only difference from DrawValue.
                            case DrawingMode.ClosedDraw:
                                imageBox.currentGraphics.DrawPolygon(p, points); // 닫힌 선 그리기
                                break;
                            case DrawingMode.ClosedPaint:
                                using (SolidBrush brush = new SolidBrush(os.color.Color))
                                {
                                    imageBox.currentGraphics.FillPolygon(brush, points); // 닫힌 선  내부 색칠
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each segment is sampled with DragStartEnd handles at both ends, so every vertex gets a
        /// handle. One point becomes a sampled circle of diameter 8/ZoomScale and two points one
        /// sampled segment. ClosedDraw adds the closing segment, and ClosedPaint draws no segments,
        /// only the selection dot.
        /// </summary>
        internal static void DrawReversiblePolyline(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            List<PointContour> points = new List<PointContour>();
            LineContour line = new LineContour();
            OvalContour oval = new OvalContour();
            // Handle size in image units, 8/ZoomScale, used both for the single-point circle and
            // for the selection dot.
            double R = (float)(8 / imageBox.ZoomScale);
            oval.Width = (float)R;
            oval.Height = (float)R;
            FreehandLineContour fpoly = os.obj as FreehandLineContour;

            if (fpoly != null)
            {
                // Takes the contour's own point list; it is only read here.
                points = fpoly.Points;
            }
            else
            {
                PolylineContour poly = os.obj as PolylineContour;
                if (poly != null)
                {
                    points = poly.Points;
                }
            }

            int i = points.Count();
            if (i > 0)
            {
                if (os.IsReversibleColor == true)
                {
                    if (i == 1)
                    {
                        oval.Center = points[0];
                        Color[] cs = AnalysisScanProfileOval(imageBox, oval);
                        DrawScanProfileOval(imageBox, oval, cs);
                    }
                    else if (i == 2)
                    {
                        line.Start.X = points[0].X;
                        line.Start.Y = points[0].Y;
                        line.End.X = points[1].X;
                        line.End.Y = points[1].Y;
                        DrawLineContrast(imageBox, line, arrow: false, type: LineContour.LineType.DragStartEnd);
                    }
                    else
                    {
                        // Above two points the mode decides the path: open segments for DrawValue
                        // and PaintValue, a closed ring for ClosedDraw.
                        switch (os.Mode)
                        {
                            case DrawingMode.DrawValue:
                            case DrawingMode.PaintValue:
                                for (int idx = 1; idx < i; idx++)
                                {
                                    line.Start.X = points[idx - 1].X;
                                    line.Start.Y = points[idx - 1].Y;
                                    line.End.X = points[idx].X;
                                    line.End.Y = points[idx].Y;
                                    DrawLineContrast(imageBox, line, arrow: false, type: LineContour.LineType.DragStartEnd);
                                }
                                break;
                            case DrawingMode.ClosedDraw:
                                // Runs i times for i points. The first i − 1 passes draw
                                // consecutive segments, and the last pass closes from points[i −
                                // 1] to points[0]; with 4 points that is 0–1, 1–2, 2–3 and 3–0.
                                for (int idx = 1; idx <= i; idx++)
                                {
                                    if (idx < i)
                                    {
                                        line.Start.X = points[idx - 1].X;
                                        line.Start.Y = points[idx - 1].Y;
                                        line.End.X = points[idx].X;
                                        line.End.Y = points[idx].Y;
                                        DrawLineContrast(imageBox, line, arrow: false, type: LineContour.LineType.DragStartEnd);
                                    }
                                    else if (idx == i)
                                    {
                                        line.Start.X = points[idx - 1].X;
                                        line.Start.Y = points[idx - 1].Y;
                                        line.End.X = points[0].X;
                                        line.End.Y = points[0].Y;
                                        DrawLineContrast(imageBox, line, arrow: false, type:LineContour.LineType.DragStartEnd);
                                    }
                                }
                                break;
                        }
                    }

                    // Fills the one-based SelectNum vertex with a dot R wide in the item colour,
                    // on top of its sampled handle. The int truncation of the box can shift the
                    // dot by up to one image unit.
                    if (os.SelectNum <= i && os.SelectNum > 0)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = (int)R;
                        rect.Height = (int)R;
                        rect.X = (int)(points[os.SelectNum - 1].X - R / 2);
                        rect.Y = (int)(points[os.SelectNum - 1].Y - R / 2);
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            imageBox.currentGraphics.FillEllipse(brush, rect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads points from a CurveContour, a FreehandRegionContour or a PointContour array and
        /// draws them by count and Mode. There is no sampled contrast path: with Index positive,
        /// CurveContour items only add handle circles in the item colour.
        /// </summary>
        internal static void DrawCurveItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            PointContour[] points = new PointContour[0];
            // Handle radius Radius/ZoomScale, e.g. 2 image units at zoom 2.
            double R = Overlay.Radius / imageBox.ZoomScale;
            CurveContour curve = os.obj as CurveContour;

            if (curve != null)
                points = curve.Points.ToArray();
            else
            {
                FreehandRegionContour fpoly = os.obj as FreehandRegionContour;
                if (fpoly != null)
                    points = fpoly.Points.ToArray();
                else
                {
                    PointContour[] pos = os.obj as PointContour[];
                    if (pos != null)
                        points = pos;
                    else
                        return;
                }
            }

            PointF[] p = new PointF[points.Length];
            for (int i = 0; i < p.Length; i++)
            {
                p[i].X = points[i].X;
                p[i].Y = points[i].Y;
            }

            // The point count picks the shape: 2 gives a line, 3 a circular arc through all three,
            // and more than 3 a spline shaped by Mode. Zero or one point draws no curve.
            int num = p.Length;
            if (num == 2)
            {
                Pen p2 = new Pen(os.color.Color);
                p2.Width = (float)(1 / imageBox.ZoomScale);
                using (p2)
                {
                    imageBox.currentGraphics.DrawLine(p2, p[0], p[1]);
                }
            }
            else if (num == 3)
            {
                ArcContour arc = new ArcContour();
                ArcPass arcGetCenter = new ArcPass();
                PointContour p1 = new PointContour(p[0]);
                PointContour p2 = new PointContour(p[1]);
                PointContour p3 = new PointContour(p[2]);

                // Fits a circle through the three points. When GetCenter returns false no arc is
                // drawn, though the handles below still are. Main.Angle's result is scaled by
                // 180/π to give degrees for the start angle at p1 and the end angle at p3.
                if (Main.GetCenter(p1, p2, p3, ref arcGetCenter))
                {
                    float anglePS = (float)(Main.Angle(arcGetCenter.Center, p1) * 57.29577951308232);
                    float anglePE = (float)(Main.Angle(arcGetCenter.Center, p3) * 57.29577951308232);
                    arc.Center.X = arcGetCenter.Center.X;
                    arc.Center.Y = arcGetCenter.Center.Y;
                    arc.Radius = arcGetCenter.R;
                    arc.StartAngle = anglePS;

                    // For Arc_Dir.顺时针 the sweep is made positive, up to 360; for the other
                    // direction it is zero or negative. Example: start 30° and end 300° give 270
                    // for Arc_Dir.顺时针 and 300 − 30 − 360 = −90 otherwise.
                    if (arcGetCenter.Arc_Dir == Arc_Dir.顺时针)
                    {
                        if (anglePE > anglePS)
                        {
                            arc.SweepAngle = anglePE - anglePS;
                        }

                        else
                        {
                            arc.SweepAngle = anglePE - anglePS + 360;
                        }
                    }
                    else
                    {
                        if (anglePE > anglePS)
                        {
                            arc.SweepAngle = anglePE - anglePS - 360;
                        }

                        else
                        {
                            arc.SweepAngle = anglePE - anglePS;
                        }
                    }

                    Pen p4 = new Pen(os.color.Color);
                    p4.Width = (float)(1 / imageBox.ZoomScale);

                    using (p4)
                    {
                        imageBox.currentGraphics.DrawArc(p4, arc.Center.X - arc.Radius, arc.Center.Y - arc.Radius,
                            arc.Radius * 2, arc.Radius * 2, arc.StartAngle, arc.SweepAngle);
                    }
                }
            }
            else if (num > 3)
            {
                // DrawValue draws an open spline, ClosedDraw a closed one, and both Paint modes
                // fill the closed spline.
                switch (os.Mode)
                {
                    case DrawingMode.DrawValue:
                        Pen p5 = new Pen(os.color.Color);
                        p5.Width = (float)(1 / imageBox.ZoomScale);
                        using (p5)
                        {
                            imageBox.currentGraphics.DrawCurve(p5, p);
                        }
                        break;
                    case DrawingMode.ClosedDraw:
                        Pen p7 = new Pen(os.color.Color);
                        p7.Width = (float)(1 / imageBox.ZoomScale);
                        using (p7)
                        {
                            imageBox.currentGraphics.DrawClosedCurve(p7, p);
                        }
                        break;
                    case DrawingMode.PaintValue:
                    case DrawingMode.ClosedPaint:
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            imageBox.currentGraphics.FillClosedCurve(brush, p);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Only items whose obj is a CurveContour get handles. With Index positive each point
            // gets an outline circle 2R wide, and SelectNum fills the chosen one whether or not
            // Index is positive.
            if (p.Length > 0)
            {
                if (os.obj is CurveContour)
                {
                    if (os.IsReversibleColor == true)
                    {
                        Pen pen = new Pen(os.color.Color);
                        pen.Width = (float)(1 / imageBox.ZoomScale);
                        using (pen)
                        {
                            for (int i = 0; i < p.Length; i++)
                            {
                                Rectangle rect = new Rectangle();
                                rect.Width = (int)(R * 2);
                                rect.Height = (int)(R * 2);
                                rect.X = (int)(p[i].X - R);
                                rect.Y = (int)(p[i].Y - R);
                                imageBox.currentGraphics.DrawEllipse(pen, rect);
                            }
                        }
                    }

                    if (os.SelectNum <= p.Length && os.SelectNum > 0)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = (int)(R * 2);
                        rect.Height = (int)(R * 2);
                        rect.X = (int)(p[os.SelectNum - 1].X - R);
                        rect.Y = (int)(p[os.SelectNum - 1].Y - R);
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            imageBox.currentGraphics.FillEllipse(brush, rect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts obj directly, so the payload must be a PolygonContour. A single point draws only
        /// its handle when Index is positive, two points draw a line, and more points follow Mode.
        /// </summary>
        internal static void DrawPolygonItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            PolygonContour poly = (PolygonContour)os.obj;
            PointF[] points = new PointF[poly.Points.Count()];
            double R = Overlay.Radius / imageBox.ZoomScale;
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = poly.Points[i].X;
                points[i].Y = poly.Points[i].Y;
            }
            int num = points.Length;
            if (num != 0)
            {
                if (num == 2)
                {
                    Pen p = new Pen(os.color.Color);
                    p.Width = (float)(1 / imageBox.ZoomScale);
                    using (p)
                    {
                        imageBox.currentGraphics.DrawLine(p, points[0], points[1]);
                    }
                }
                else if (num > 2)
                {
                    // DrawValue and ClosedDraw outline the closed polygon; PaintValue and
                    // ClosedPaint fill it.
                    switch (os.Mode)
                    {
                        case DrawingMode.DrawValue:
                        case DrawingMode.ClosedDraw:
                            Pen px = new Pen(os.color.Color);
                            px.Width = (float)(1 / imageBox.ZoomScale);
                            using (px)
                            {
                                imageBox.currentGraphics.DrawPolygon(px, points);
                            }
                            break;
                        case DrawingMode.PaintValue:
                        case DrawingMode.ClosedPaint:
                            SolidBrush ps = new SolidBrush(os.color.Color);
                            using (ps)
                            {
                                imageBox.currentGraphics.FillPolygon(ps, points);
                            }
                            break;
                        default:
                            Pen py = new Pen(os.color.Color);
                            py.Width = (float)(1 / imageBox.ZoomScale);
                            using (py)
                            {
                                for (int j = 1; j < points.Length; j++)
                                {
                                    imageBox.currentGraphics.DrawLine(py, points[j - 1], points[j]); // 선 그리기
                                }
                            }
                            break;
                    }
                }
                // With Index positive every vertex gets a handle 2R wide. The vertex at SelectNum
                // − 1 is filled and the rest are outlined, so SelectNum 0 fills none.
                if (points.Length > 0 && os.IsReversibleColor == true)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = (int)(R * 2);
                        rect.Height = (int)(R * 2);
                        rect.X = (int)(points[i].X - R);
                        rect.Y = (int)(points[i].Y - R);
                        if (i == os.SelectNum - 1)
                        {
                            using (SolidBrush brush = new SolidBrush(os.color.Color))
                            {
                                imageBox.currentGraphics.FillEllipse(brush, rect);
                            }
                        }
                        else
                        {
                            Pen p = new Pen(os.color.Color);
                            p.Width = (float)(1 / imageBox.ZoomScale);
                            using (p)
                            {
                                imageBox.currentGraphics.DrawEllipse(p, rect);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With Index positive the four edges and the centre are drawn sampled. Otherwise DrawValue
        /// outlines the rectangle, PaintValue fills it, and the Closed modes draw nothing.
        /// </summary>
        internal static void DrawRectangleItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            if (os.IsReversibleColor == true)
            {
                DrawRectangleContrast(imageBox, (RectangleContour)os.obj, os.color);
            }
            else
            {
                RectangleF rect = new RectangleF();
                double R = Overlay.Radius / imageBox.ZoomScale;

                RectangleContour rectangle = (RectangleContour)os.obj;
                // Copies the contour's Left, Top, Width and Height into a RectangleF for GDI+.
                rect.X = rectangle.Left;
                rect.Y = rectangle.Top;
                rect.Width = rectangle.Width;
                rect.Height = rectangle.Height;

                switch (os.Mode)
                {
                    case DrawingMode.DrawValue:
                        Pen p = new Pen(os.color.Color);
                        p.Width = (float)(1 / imageBox.ZoomScale);
                        using (p)
                        {
                            imageBox.currentGraphics.DrawRectangle(p, rect.Left, rect.Top, rect.Width, rect.Height);

                            if (os.IsReversibleColor == true)
                            {
                                Rectangle rect1 = new Rectangle();
                                rect1.Width = (int)R * 2;
                                rect1.Height = (int)R * 2;
                                rect1.X = (int)(rect.Left - R);
                                rect1.Y = (int)(rect.Top - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect1);
                                rect1.X = (int)(rect.Left + rect.Width - R);
                                rect1.Y = (int)(rect.Top - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect1);
                                rect1.X = (int)(rect.Left + rect.Width - R);
                                rect1.Y = (int)(rect.Top + rect.Height - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect1);
                                rect1.X = (int)(rect.Left - R);
                                rect1.Y = (int)(rect.Top + rect.Height - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect1);
                            }
                        }
                        if (os.IsReversibleColor == true)
                            DrawPointSymbol(imageBox, rectangle.Center, os.color);
                        break;
                    case DrawingMode.PaintValue:
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            imageBox.currentGraphics.FillRectangle(brush, rect);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each edge is sampled on its own with DragStartEnd, so every corner gets two overlapping
        /// handle circles, one from each edge meeting there, plus a contrast point at the centre.
        /// </summary>
        internal static void DrawRectangleContrast(ImageBox imageBox, RectangleContour rect, Rgb32Value color)
        {
            DrawLineContrast(imageBox, rect.Line(RectangleContour.PosType.TopEdge), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RectangleContour.PosType.RightEdge), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RectangleContour.PosType.BottomEdge), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RectangleContour.PosType.LeftEdge), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawContrastPoint(imageBox, rect.Center);
        }

        /// <summary>
        /// With Index positive the edges and axes are sampled. Otherwise the outline or fill is
        /// built from points that the contour computes.
        /// </summary>
        internal static void DrawRotatedRectangleItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            if(os.IsReversibleColor == true)
            {
                DrawRotatedRectangleContrast(imageBox, (RotatedRectangleContour)os.obj, os.color);
            }
            else
            {
                List<PointF> Plist = new List<PointF>();
                double R = Overlay.Radius / imageBox.ZoomScale;
                RotatedRectangleContour rect = (RotatedRectangleContour)os.obj;
                // Asks the contour for eight points, PosType values 1 to 8 each with argument 1.
                // The first four, in this order, are the corners of the outline polygon.
                for (int i = 0; i < 8; i++)
                {
                    PointF p = new PointF();
                    p.X = rect.Point((RotatedRectangleContour.PosType)(i + 1),1).X;
                    p.Y = rect.Point((RotatedRectangleContour.PosType)(i + 1), 1).Y;
                    Plist.Add(p);
                }

                // DrawValue strokes the four-corner polygon, PaintValue fills it, and the Closed
                // modes draw nothing.
                switch (os.Mode)
                {
                    case DrawingMode.DrawValue:
                        Pen p1 = new Pen(os.color.Color);
                        p1.Width = (float)(1 / imageBox.ZoomScale);
                        using (p1)
                        {
                            PointF[] pointF = new PointF[4];
                            for (int idx = 0; idx < 4; idx++)
                            {
                                pointF[idx].X = Plist[idx].X;
                                pointF[idx].Y = Plist[idx].Y;
                            }
                            imageBox.currentGraphics.DrawPolygon(p1, pointF);

                            if (os.IsReversibleColor == true)
                            {
                                Rectangle rect1 = new Rectangle();
                                rect1.Width = (int)(R * 2);
                                rect1.Height = (int)(R * 2);


                                for (int i = 0; i < 4; i++)
                                {
                                    rect1.X = (int)(Plist[i].X - R);
                                    rect1.Y = (int)(Plist[i].Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p1, rect1);
                                    
                                }

                                imageBox.currentGraphics.DrawLine(p1, Plist[4], Plist[5]);
                                imageBox.currentGraphics.DrawLine(p1, Plist[6], Plist[7]);
                                
                                rect1.X = (int)(Plist[4].X - R);
                                rect1.Y = (int)(Plist[4].Y - R);
                                imageBox.currentGraphics.DrawEllipse(p1, rect1);
                                rect1.X = (int)(Plist[6].X - R);
                                rect1.Y = (int)(Plist[6].Y - R);
                                imageBox.currentGraphics.DrawEllipse(p1, rect1);
                                rect1.X = (int)(Plist[7].X - R);
                                rect1.Y = (int)(Plist[7].Y - R);
                                imageBox.currentGraphics.DrawEllipse(p1, rect1);
                            }
                        }
                        if (os.IsReversibleColor == true)
                        {
                            using (SolidBrush brush = new SolidBrush(os.color.Color))
                            {
                                List<PointF> points = new List<PointF>();
                                PointF p2 = new PointF();
                                PointF p3 = new PointF();
                                PointF center = new PointF();
                                points.Clear();
                                points.Add(Plist[5]);
                                p2.X = (float)(15 / imageBox.ZoomScale * Math.Cos(rect.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + Plist[5].X);
                                p2.Y = (float)(15 / imageBox.ZoomScale * Math.Sin(rect.Angle / 57.29577951308232 + 15 / 57.29577951308232 + Math.PI) + Plist[5].Y);
                                points.Add(p2);
                                p3.X = (float)(15 / imageBox.ZoomScale * Math.Cos(rect.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + Plist[5].X);
                                p3.Y = (float)(15 / imageBox.ZoomScale * Math.Sin(rect.Angle / 57.29577951308232 - 15 / 57.29577951308232 + Math.PI) + Plist[5].Y);
                                points.Add(p3);
                                center.X = Plist[5].X;
                                center.Y = Plist[5].Y;
                                points.Add(center);
                                imageBox.currentGraphics.FillPolygon(brush, points.ToArray());
                            }
                        }
                        
                        break;
                    case DrawingMode.PaintValue:
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            // GetRange(0, 4) passes only the four corners to the fill.
                            imageBox.currentGraphics.FillPolygon(brush, Plist.GetRange(0, 4).ToArray());
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Samples the four edges with handles at both ends, then the width and height axes with
        /// ZoomScale passed to Line. The height axis uses DragStartArrow, so it ends in a start
        /// handle and an arrowhead.
        /// </summary>
        internal static void DrawRotatedRectangleContrast(ImageBox imageBox, RotatedRectangleContour rect, Rgb32Value color)
        {
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.TopEdge, 1f), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.RightEdge, 1f), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.BottomEdge, 1f), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.LeftEdge, 1f), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.WidthEdge, (float)imageBox.ZoomScale), arrow: false, type: LineContour.LineType.DragStartEnd);
            DrawLineContrast(imageBox, rect.Line(RotatedRectangleContour.PosType.HeightEdge, (float)imageBox.ZoomScale), arrow: false, type: LineContour.LineType.DragStartArrow);
        }

        /// <summary>
        /// With Index positive the arc is drawn sampled with end handles. Otherwise it is stroked
        /// or filled in the item colour.
        /// </summary>
        internal static void DrawArcItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            ArcContour arc = (ArcContour)os.obj;
            if (os.IsReversibleColor == true)
            {
                DrawArcContrast(imageBox, arc, true);
            }
            else
            {
                double R = Overlay.Radius / imageBox.ZoomScale;
                // Only arcs with positive Radius are drawn. GDI+ receives the bounding square of
                // the full circle, Center minus Radius with side 2·Radius, plus the start and
                // sweep angles in degrees.
                if (arc.Radius > 0)
                {
                    switch (os.Mode)
                    {
                        case DrawingMode.DrawValue:
                            Pen p = new Pen(os.color.Color);
                            p.Width = (float)(1 / imageBox.ZoomScale);
                            using (p)
                            {
                                imageBox.currentGraphics.DrawArc(p, arc.Center.X - arc.Radius, arc.Center.Y - arc.Radius,
                                    arc.Radius * 2, arc.Radius * 2, arc.StartAngle, arc.SweepAngle);

                                if (os.IsReversibleColor == true)
                                {
                                    Rectangle rect = new Rectangle();
                                    rect.Width = (int)(R * 2);
                                    rect.Height = (int)(R * 2);
                                    rect.X = (int)(arc.Center.X + arc.Radius * Math.Cos(arc.StartAngle / 57.29577951308232) - R);
                                    rect.Y = (int)(arc.Center.Y + arc.Radius * Math.Sin(arc.StartAngle / 57.29577951308232) - R);
                                    imageBox.currentGraphics.DrawEllipse(p, rect);
                                    rect.X = (int)(arc.Center.X + arc.Radius * Math.Cos((arc.StartAngle + arc.SweepAngle) / 57.29577951308232) - R);
                                    rect.Y = (int)(arc.Center.Y + arc.Radius * Math.Sin((arc.StartAngle + arc.SweepAngle) / 57.29577951308232) - R);
                                    imageBox.currentGraphics.DrawEllipse(p, rect);
                                }
                            }
                            if (os.IsReversibleColor == true)
                                DrawContrastPoint(imageBox, arc.Center);
                            break;
                        case DrawingMode.PaintValue:
                            using (SolidBrush brush = new SolidBrush(os.color.Color))
                            {
                                // FillPie fills the wedge between the centre and the arc.
                                imageBox.currentGraphics.FillPie(brush, arc.Center.X - arc.Radius, arc.Center.Y - arc.Radius,
                                    arc.Radius * 2, arc.Radius * 2, arc.StartAngle, arc.SweepAngle);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Samples the arc itself. With selected set, each end also gets a sampled handle circle of
        /// diameter 8/ZoomScale at Center + Radius, once at StartAngle and once at StartAngle +
        /// SweepAngle. The returned colour is the last sample of the final scan: the end handle
        /// when selected, the arc otherwise.
        /// </summary>
        internal static Color DrawArcContrast(ImageBox imageBox, ArcContour arc, bool selected)
        {
            Color[] cs = AnalysisScanProfileArc(imageBox, arc);
            DrawScanProfileArc(imageBox, arc, cs);

            if (selected)
            {
                float R = (float)(8 / imageBox.ZoomScale);
                OvalContour r1 = new OvalContour((float)(arc.Center.X + arc.Radius * Math.Cos(arc.StartAngle / 57.29577951308232)), (float)(arc.Center.Y + arc.Radius * Math.Sin(arc.StartAngle / 57.29577951308232)), R, R);
                cs = AnalysisScanProfileOval(imageBox, r1);
                DrawScanProfileOval(imageBox, r1, cs);

                r1.Center.X = (float)(arc.Center.X + arc.Radius * Math.Cos((arc.StartAngle + arc.SweepAngle) / 57.29577951308232));
                r1.Center.Y = (float)(arc.Center.Y + arc.Radius * Math.Sin((arc.StartAngle + arc.SweepAngle) / 57.29577951308232));
                cs = AnalysisScanProfileOval(imageBox, r1);
                DrawScanProfileOval(imageBox, r1, cs);
            }

            DrawContrastPoint(imageBox, arc.Center);
            return cs[cs.Length - 1];
        }

        /// <summary>
        /// Builds the arc as a list of points about one degree apart and draws it with DrawCurve or
        /// FillClosedCurve. Three arcs are fitted through StartPoint, MidPoint and EndPoint. Center
        /// arcs use MidPoint as the centre and change the radius from the start distance to the end
        /// distance, which gives a spiral when the two differ.
        /// </summary>
        internal static void DrawArc1Item(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            Arc1Contour arcc = (Arc1Contour)os.obj;
            // The contrast path follows Info, a circle through three points on the arc, so a
            // Center arc is drawn in its colour with the handles below.
            if (os.IsReversibleColor == true && arcc.Type == Arc1Contour.ArcType.Three)
            {
                DrawArc1Contrast(imageBox, arcc, true);
            }
            else
            {
                List<PointF> pf = new List<PointF>();
                float angle = 0;
                float startRadius = 0;
                float angleStep = 0;
                float dis = 0;
                float radiusStep = 0;
                bool hasArc = false;
                PointF center = new PointF();
                double R = Overlay.Radius / imageBox.ZoomScale;
                switch (arcc.Type)
                {
                    case Arc1Contour.ArcType.Three:
                        ArcPass ap = new ArcPass();

                        // Walks from the fitted start angle through CenterAngle plus Circle full
                        // turns, adding a point on the fitted circle at each step.
                        if (Main.GetCenter(arcc.StartPoint, arcc.MidPoint, arcc.EndPoint, ref ap))
                        {
                            hasArc = true;
                            ap.StartAngle = (float)(Main.Angle(ap.Center, arcc.StartPoint) * 57.29577951308232);
                            angle = ap.CenterAngle;
                            if (ap.Arc_Dir == Arc_Dir.顺时针)
                            {
                                // The step is angle / Int(angle), which splits the sweep into
                                // whole steps of just over one degree. Example: 90.5° gives Int 90
                                // and a step of about 1.0056°, so about 91 points from start to
                                // end.
                                dis = angle / Microsoft.VisualBasic.Conversion.Int(angle);
                                for (double i = ap.StartAngle; i <= ap.StartAngle + angle + arcc.Circle * 360; i += dis)
                                {
                                    PointF tempP = new PointF();
                                    tempP.X = (float)(ap.Center.X + ap.R * Math.Cos(i / 57.29577951308232));
                                    tempP.Y = (float)(ap.Center.Y + ap.R * Math.Sin(i / 57.29577951308232));
                                    // Points with a NaN coordinate are dropped, so the list can be
                                    // shorter than the step count.
                                    if (!(float.IsNaN(tempP.X) || float.IsNaN(tempP.Y)))
                                        pf.Add(tempP);
                                }
                            }
                            else
                            {
                                // The other direction walks downwards with a negative step of the
                                // same size and stops at start − angle − Circle·360.
                                dis = -angle / Microsoft.VisualBasic.Conversion.Int(angle);

                                for (float i = ap.StartAngle; i >= ap.StartAngle - angle - arcc.Circle * 360; i += dis)
                                {
                                    PointF tempP = new PointF();
                                    tempP.X = (float)(ap.Center.X + ap.R * Math.Cos(i / 57.29577951308232));
                                    tempP.Y = (float)(ap.Center.Y + ap.R * Math.Sin(i / 57.29577951308232));
                                    if (!(float.IsNaN(tempP.X) || float.IsNaN(tempP.Y)))
                                        pf.Add(tempP);
                                }
                            }
                            center.X = ap.Center.X;
                            center.Y = ap.Center.Y;
                        }
                        break;
                    case Arc1Contour.ArcType.Center:
                        hasArc = true;
                        // Here dis is reused as the end radius, the distance from MidPoint to
                        // EndPoint. Both radii must be positive, or no points are added and
                        // nothing is drawn.
                        startRadius = (float)Main.GetDistance(arcc.MidPoint, arcc.StartPoint);
                        dis = (float)Main.GetDistance(arcc.MidPoint, arcc.EndPoint);
                        if (startRadius > 0 && dis > 0)
                        {
                            float startAngle = (float)(Main.Angle(arcc.MidPoint, arcc.StartPoint) * 57.29577951308232);
                            float endAngle = (float)(Main.Angle(arcc.MidPoint, arcc.EndPoint) * 57.29577951308232);
                            // For Arc_Dir.顺时针, angle is the upward sweep from start to end in [0,
                            // 360). Example: start 350° and end 20° give 30.
                            if (arcc.ArcDir == Arc_Dir.顺时针)
                            {
                                if (endAngle >= startAngle)
                                {
                                    angle = endAngle - startAngle;
                                }
                                else
                                {
                                    angle = endAngle - startAngle + 360;
                                }
                                // The radius grows by radiusStep per step so that it reaches the
                                // end radius when the sweep ends. Example: radii 10 and 20 over
                                // 90° give 0.111 per step and radius 15 at 45°.
                                radiusStep = (dis - startRadius) / Microsoft.VisualBasic.Conversion.Int(angle);
                                angleStep = angle / Microsoft.VisualBasic.Conversion.Int(angle);
                                for (float i = startAngle; i <= startAngle + angle + arcc.Circle * 360; i += angleStep)
                                {
                                    PointF tempP = new PointF();
                                    // Past the end of the first sweep, extra turns from Circle
                                    // keep the end radius, so they retrace a plain circle.
                                    if (i >= startAngle + angle)
                                    {
                                        tempP.X = (float)(arcc.MidPoint.X + dis * Math.Cos(i / 57.29577951308232));
                                        tempP.Y = (float)(arcc.MidPoint.Y + dis * Math.Sin(i / 57.29577951308232));
                                    }
                                    else
                                    {
                                        tempP.X = (float)(arcc.MidPoint.X + (startRadius + radiusStep * ((i - startAngle) / angleStep)) * Math.Cos(i / 57.29577951308232));
                                        tempP.Y = (float)(arcc.MidPoint.Y + (startRadius + radiusStep * ((i - startAngle) / angleStep)) * Math.Sin(i / 57.29577951308232));
                                    }
                                    if (!(float.IsNaN(tempP.X) || float.IsNaN(tempP.Y)))
                                        pf.Add(tempP);
                                }
                            }
                            else
                            {
                                // For the other direction angle is the downward sweep in (0, 360].
                                // Example: start 20° and end 350° give 30; equal angles give a
                                // full 360.
                                if (endAngle >= startAngle)
                                {
                                    angle = startAngle - endAngle + 360;
                                }
                                else
                                {
                                    angle = startAngle - endAngle;
                                }
                                radiusStep = (float)(dis - startRadius) / Microsoft.VisualBasic.Conversion.Int(angle);
                                angleStep = -angle / Microsoft.VisualBasic.Conversion.Int(angle);

                                // Same spiral walk going downwards. At and past start − angle the
                                // radius is held at the end value.
                                for (double i = startAngle; i >= startAngle - angle - arcc.Circle * 360; i += angleStep)
                                {
                                    PointF tempP = new PointF();
                                    if (i <= startAngle - angle)
                                    {
                                        tempP.X = (float)(arcc.MidPoint.X + dis * Math.Cos(i / 57.29577951308232));
                                        tempP.Y = (float)(arcc.MidPoint.Y + dis * Math.Sin(i / 57.29577951308232));
                                    }
                                    else
                                    {
                                        // Abs is needed because both (i - startAngle) and angleStep
                                        // are negative here, and the step count must stay
                                        // positive.
                                        tempP.X = (float)(arcc.MidPoint.X + (startRadius + radiusStep * Math.Abs((i - startAngle) / angleStep)) * Math.Cos(i / 57.29577951308232));
                                        tempP.Y = (float)(arcc.MidPoint.Y + (startRadius + radiusStep * Math.Abs((i - startAngle) / angleStep)) * Math.Sin(i / 57.29577951308232));
                                    }
                                    if (!(float.IsNaN(tempP.X) || float.IsNaN(tempP.Y)))
                                        pf.Add(tempP);
                                }
                            }
                            // The marker centre for Center arcs is MidPoint itself.
                            center.X = arcc.MidPoint.X;
                            center.Y = arcc.MidPoint.Y;
                        }
                        break;
                    default:
                        break;
                }
                // This needs at least one point and a successful centre fit, because a collinear
                // three-point arc leaves hasArc false.
                if (pf.Count > 0 & hasArc)
                {
                    // DrawValue draws one point as a 1 by 1 rectangle, two as a line and more
                    // through DrawCurve. PaintValue draws the same for one or two points and fills
                    // a closed curve above two.
                    switch (os.Mode)
                    {
                        case DrawingMode.DrawValue:
                            Pen p = new Pen(os.color.Color);
                            p.Width = (float)(1 / imageBox.ZoomScale);
                            using (p)
                            {
                                if (pf.Count == 1)
                                {
                                    imageBox.currentGraphics.DrawRectangle(p, new Rectangle((int)pf[0].X, (int)pf[0].Y, 1, 1));
                                }
                                else if (pf.Count == 2)
                                {
                                    imageBox.currentGraphics.DrawLine(p, pf[0], pf[1]);
                                }
                                else if (pf.Count > 2)
                                {
                                    imageBox.currentGraphics.DrawCurve(p, pf.ToArray());
                                }
                            }
                            break;
                        case DrawingMode.PaintValue:
                            if (pf.Count == 1)
                            {
                                using (Pen p1 = new Pen(os.color.Color))
                                {
                                    imageBox.currentGraphics.DrawRectangle(p1, new Rectangle((int)pf[0].X, (int)pf[0].Y, 1, 1));
                                }
                            }
                            else if (pf.Count == 2)
                            {
                                Pen p1 = new Pen(os.color.Color);
                                p1.Width = (float)(1 / imageBox.ZoomScale);
                                using (p1)
                                {
                                    imageBox.currentGraphics.DrawLine(p1, pf[0], pf[1]);
                                }
                            }
                            else if (pf.Count > 2)
                            {
                                using (SolidBrush brush = new SolidBrush(os.color.Color))
                                {
                                    imageBox.currentGraphics.FillClosedCurve(brush, pf.ToArray());
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // With Index positive, Three arcs outline handles at all three defining points
                    // and mark the fitted centre. Center arcs outline handles at the start and end
                    // points and mark MidPoint.
                    switch (arcc.Type)
                    {
                        case Arc1Contour.ArcType.Three:
                            if (os.IsReversibleColor == true)
                            {
                                Pen p4 = new Pen(os.color.Color);
                                p4.Width = (float)(1 / imageBox.ZoomScale);
                                using (p4)
                                {
                                    Rectangle rect = new Rectangle();
                                    rect.Width = (int)(R * 2);
                                    rect.Height = (int)(R * 2);
                                    rect.X = (int)(arcc.StartPoint.X - R);
                                    rect.Y = (int)(arcc.StartPoint.Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p4, rect);
                                    rect.X = (int)(arcc.MidPoint.X - R);
                                    rect.Y = (int)(arcc.MidPoint.Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p4, rect);
                                    rect.X = (int)(arcc.EndPoint.X - R);
                                    rect.Y = (int)(arcc.EndPoint.Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p4, rect);
                                }
                                PointContour p = new PointContour()
                                {
                                    X = center.X,
                                    Y = center.Y
                                };
                                DrawContrastPoint(imageBox, p);
                            }
                            break;
                        case Arc1Contour.ArcType.Center:
                            if (os.IsReversibleColor == true)
                            {
                                Pen p4 = new Pen(os.color.Color);
                                using (p4)
                                {
                                    Rectangle rect = new Rectangle();
                                    rect.Width = (int)(R * 2);
                                    rect.Height = (int)(R * 2);
                                    rect.X = (int)(arcc.StartPoint.X - R);
                                    rect.Y = (int)(arcc.StartPoint.Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p4, rect);
                                    rect.X = (int)(arcc.EndPoint.X - R);
                                    rect.Y = (int)(arcc.EndPoint.Y - R);
                                    imageBox.currentGraphics.DrawEllipse(p4, rect);
                                }
                                DrawContrastPoint(imageBox, arcc.MidPoint);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads centre, radius, start angle and sweep from arcc.Info, and otherwise follows
        /// DrawArcContrast: sampled arc, sampled end handles when selected, a contrast centre
        /// point, and the last sample's colour as the result.
        /// </summary>
        internal static Color DrawArc1Contrast(ImageBox imageBox, Arc1Contour arcc, bool selected)
        {
            Arc1Contour.ArcInfo ai = arcc.Info;
            Color[] cs = AnalysisScanProfileArc(imageBox, arcc);
            DrawScanProfileArc(imageBox, arcc, cs);

            if (selected)
            {
                float R = (float)(8 / imageBox.ZoomScale);
                OvalContour r1 = new OvalContour((float)(ai.center.X + ai.radius * Math.Cos(ai.startAng / 57.29577951308232)), (float)(ai.center.Y + ai.radius * Math.Sin(ai.startAng / 57.29577951308232)), R, R);
                cs = AnalysisScanProfileOval(imageBox, r1);
                DrawScanProfileOval(imageBox, r1, cs);

                r1.Center.X = (float)(ai.center.X + ai.radius * Math.Cos((ai.startAng + ai.sweepAngle) / 57.29577951308232));
                r1.Center.Y = (float)(ai.center.Y + ai.radius * Math.Sin((ai.startAng + ai.sweepAngle) / 57.29577951308232));
                cs = AnalysisScanProfileOval(imageBox, r1);
                DrawScanProfileOval(imageBox, r1, cs);
            }

            DrawContrastPoint(imageBox, ai.center);
            return cs[cs.Length - 1];
        }

        /// <summary>
        /// With Index positive the ring is sampled and the centre marked. Otherwise the ellipse is
        /// stroked or filled in its bounding box.
        /// </summary>
        internal static void DrawOvalItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            OvalContour oval = (OvalContour)os.obj;
            if (os.IsReversibleColor == true)
            {
                DrawOvalContrast(imageBox, oval);
            }
            else
            {
                double R = Overlay.Radius / imageBox.ZoomScale;

                switch (os.Mode)
                {
                    case DrawingMode.DrawValue:
                        Pen p = new Pen(os.color.Color);
                        p.Width = (float)(1 / imageBox.ZoomScale);
                        using (p)
                        {
                            imageBox.currentGraphics.DrawEllipse(p, new RectangleF(oval.Left, oval.Top, oval.Width, oval.Height));

                            if (os.IsReversibleColor == true)
                            {
                                Rectangle rect = new Rectangle();
                                rect.Width = 8;
                                rect.Height = 8;
                                rect.X = (int)(oval.Point(OvalContour.PosType.Left).X - R);
                                rect.Y = (int)(oval.Point(OvalContour.PosType.Left).Y - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect);
                                rect.X = (int)(oval.Point(OvalContour.PosType.Right).X - R);
                                rect.Y = (int)(oval.Point(OvalContour.PosType.Right).Y - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect);
                                rect.X = (int)(oval.Point(OvalContour.PosType.Top).X - R);
                                rect.Y = (int)(oval.Point(OvalContour.PosType.Top).Y - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect);
                                rect.X = (int)(oval.Point(OvalContour.PosType.Bottom).X - R);
                                rect.Y = (int)(oval.Point(OvalContour.PosType.Bottom).Y - R);
                                imageBox.currentGraphics.DrawEllipse(p, rect);
                            }
                        }
                        if (os.IsReversibleColor == true)
                            DrawContrastPoint(imageBox, oval.Center);
                        break;
                    case DrawingMode.PaintValue:
                        using (SolidBrush brush = new SolidBrush(os.color.Color))
                        {
                            imageBox.currentGraphics.FillEllipse(brush, new RectangleF(oval.Left, oval.Top, oval.Width, oval.Height));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Plain outline in a fixed colour with a pen 1/ZoomScale wide. It is used for line handles
        /// and positioning circles.
        /// </summary>
        internal static void DrawOvalOutline(ImageBox imageBox, OvalContour oval, Rgb32Value color)
        {
            Pen p = new Pen(color.Color);
            p.Width = (float)(1 / imageBox.ZoomScale);
            using (p)
            {
                imageBox.currentGraphics.DrawEllipse(p, new RectangleF(oval.Left, oval.Top, oval.Width, oval.Height));
            }
        }

        /// <summary>
        /// Samples the ring, marks the centre with a contrast point, and returns the last ring
        /// sample's colour.
        /// </summary>
        internal static Color DrawOvalContrast(ImageBox imageBox, OvalContour oval)
        {
            Color[] cs = AnalysisScanProfileOval(imageBox, oval);
            DrawScanProfileOval(imageBox, oval, cs);

            DrawContrastPoint(imageBox, oval.Center);
            return cs[cs.Length - 1];
        }

        /// <summary>
        /// Draws an annular sector: sampled spokes, inner and outer arcs, and arrowed edge rays.
        /// Nothing is drawn unless OuterRadius is positive.
        /// </summary>
        internal static void DrawAnnulusItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            AnnulusContour a = (AnnulusContour)os.obj;
            if (a.OuterRadius > 0)
            {
                float sweepAngle;
                // Sweep from StartAngle to EndAngle, wrapped to be non-negative. Example: start
                // 300° and end 30° give 90.
                if (a.EndAngle >= a.StartAngle)
                {
                    sweepAngle = a.EndAngle - a.StartAngle;
                }
                else
                {
                    sweepAngle = a.EndAngle - a.StartAngle + 360;
                }
                // With Index positive the arcs and edge rays use os.color.ContrastingColor;
                // otherwise they use os.color.
                Rgb32Value color;
                if (os.IsReversibleColor == true)
                    color = os.color.ContrastingColor;
                else
                    color = os.color;
                Pen p = new Pen(color.Color);
                p.Width = (float)(1 / imageBox.ZoomScale);

                using (p)
                {
                    LineContour rayLine;
                    switch (os.Mode)
                    {
                        case DrawingMode.DrawValue:
                            rayLine = new LineContour();
                            // Spokes sit at every IntervalAngle strictly inside the sweep, leaving
                            // out both edges, which are drawn below with arrows. They are sampled
                            // contrast lines whatever the item colour. Example: start 0, sweep 90
                            // and interval 30 give spokes at 30 and 60.
                            for (double angle = a.StartAngle + a.IntervalAngle; angle < a.StartAngle + sweepAngle; angle += a.IntervalAngle)
                            {
                                rayLine.Start.X = (float)(a.Center.X + a.InnerRadius * Math.Cos(angle / 57.29577951308232));
                                rayLine.Start.Y = (float)(a.Center.Y + a.InnerRadius * Math.Sin(angle / 57.29577951308232));
                                rayLine.End.X = (float)(a.Center.X + a.OuterRadius * Math.Cos(angle / 57.29577951308232));
                                rayLine.End.Y = (float)(a.Center.Y + a.OuterRadius * Math.Sin(angle / 57.29577951308232));
                                DrawLineContrast(imageBox, rayLine);
                            }
                            // An arc of zero size makes GDI+ throw; the annulus tool passes through
                            // InnerRadius 0 while the outer radius is still small.
                            if (a.InnerRadius > 0)
                            imageBox.currentGraphics.DrawArc(p,
                                a.Center.X - a.InnerRadius, a.Center.Y - a.InnerRadius, a.InnerRadius * 2, a.InnerRadius * 2,
                                a.StartAngle, sweepAngle);

                            // The outer arc is drawn whenever the annulus is drawn, because
                            // OuterRadius is already known to be positive.
                            imageBox.currentGraphics.DrawArc(p,
                               a.Center.X - a.OuterRadius, a.Center.Y - a.OuterRadius, a.OuterRadius * 2, a.OuterRadius * 2,
                               a.StartAngle, sweepAngle);

                            // The start edge runs from inner to outer with a double arrow, and the
                            // end edge from outer to inner with a single arrow. arrow: true fixes
                            // the head length at 32 image units.
                            rayLine.Start.X = (float)(a.Center.X + a.InnerRadius * Math.Cos(a.StartAngle / 57.29577951308232));
                            rayLine.Start.Y = (float)(a.Center.Y + a.InnerRadius * Math.Sin(a.StartAngle / 57.29577951308232));
                            rayLine.End.X = (float)(a.Center.X + a.OuterRadius * Math.Cos(a.StartAngle / 57.29577951308232));
                            rayLine.End.Y = (float)(a.Center.Y + a.OuterRadius * Math.Sin(a.StartAngle / 57.29577951308232));
                            DrawLineWithColor(imageBox, rayLine, color, arrow: true, type: LineContour.LineType.DoubleArrow);
                            rayLine.End.X = (float)(a.Center.X + a.InnerRadius * Math.Cos((a.StartAngle + sweepAngle) / 57.29577951308232));
                            rayLine.End.Y = (float)(a.Center.Y + a.InnerRadius * Math.Sin((a.StartAngle + sweepAngle) / 57.29577951308232));
                            rayLine.Start.X = (float)(a.Center.X + a.OuterRadius * Math.Cos((a.StartAngle + sweepAngle) / 57.29577951308232));
                            rayLine.Start.Y = (float)(a.Center.Y + a.OuterRadius * Math.Sin((a.StartAngle + sweepAngle) / 57.29577951308232));
                            DrawLineWithColor(imageBox, rayLine, color, arrow: true, type: LineContour.LineType.Arrow);
                            if (os.IsReversibleColor == true)
                            {
                                // The markers go at the middle of the sector, at mid-radius and
                                // mid-angle, and at the centre, both drawn in os.color.
                                float midAngle = a.StartAngle + sweepAngle / 2;
                                PointContour midPoint = new PointContour()
                                { 
                                    X = a.Center.X + (a.InnerRadius + a.OuterRadius) / 2 * (float)Math.Cos(midAngle / 57.29577951308232),
                                    Y = a.Center.Y + (a.InnerRadius + a.OuterRadius) / 2 * (float)Math.Sin(midAngle / 57.29577951308232)
                                };

                                DrawPointSymbol(imageBox, midPoint, os.color);
                                DrawPointSymbol(imageBox, a.Center, os.color);
                            }
                            break;
                        // PaintValue fills the pie sector of OuterRadius from the centre over the
                        // same sweep.
                        case DrawingMode.PaintValue:
                            using (SolidBrush brush = new SolidBrush(os.color.Color))
                            {
                                imageBox.currentGraphics.FillPie(brush,
                                    a.Center.X - a.OuterRadius, a.Center.Y - a.OuterRadius, a.OuterRadius * 2, a.OuterRadius * 2,
                                    a.StartAngle, sweepAngle);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a font from the options, lays the text out about its anchor, and draws an
        /// optional background box first so the text lands on top of it. A non-zero Angle draws in
        /// a temporarily rotated frame.
        /// </summary>
        internal static void DrawTextItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            PointF p = new PointF();
            PointContour pos = (PointContour)os.obj;
            using (SolidBrush brush = new SolidBrush(os.color.Color))
            {
                // Starts from Regular and adds each set decoration as a FontStyle flag.
                FontStyle fontstyle = FontStyle.Regular;
                if (os.options.TextDecoration.Bold == true)
                {
                    fontstyle = FontStyle.Bold;
                }
                if (os.options.TextDecoration.Italic == true)
                {
                    fontstyle |= FontStyle.Italic;
                }
                if (os.options.TextDecoration.Strikeout == true)
                {
                    fontstyle |= FontStyle.Strikeout;
                }
                if (os.options.TextDecoration.Underline == true)
                {
                    fontstyle |= FontStyle.Underline;
                }
                // NoClip lets the text extend past its layout point instead of being clipped.
                StringFormat strFormat = new StringFormat(StringFormatFlags.NoClip);

                switch (os.options.HorizontalAlignment)
                {
                    case HorizontalTextAlignment.Left:
                        strFormat.Alignment = StringAlignment.Near;
                        break;
                    case HorizontalTextAlignment.Center:
                        strFormat.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalTextAlignment.Right:
                        strFormat.Alignment = StringAlignment.Far;
                        break;
                }
                switch (os.options.VerticalAlignment)
                {
                    case VerticalTextAlignment.Bottom:

                        strFormat.LineAlignment = StringAlignment.Far;
                        break;
                    case VerticalTextAlignment.Top:
                        strFormat.LineAlignment = StringAlignment.Near;
                        break;
                    case VerticalTextAlignment.Baseline:
                        strFormat.LineAlignment = StringAlignment.Center;
                        break;
                }
                // Font size is divided by ZoomScale, and the background box is measured with this
                // scaled font.
                Font font = new Font(os.options.FontName, Convert.ToSingle(os.options.FontSize / imageBox.ZoomScale), fontstyle);
                if (os.options.Angle == 0)
                {
                    p.X = pos.X;
                    p.Y = pos.Y;
                    // The box is placed to match the alignment around the anchor. Example: Center
                    // and Bottom with text measured 40 by 12 at (100, 100) give the box (80, 88,
                    // 40, 12).
                    if (os.options.BackgroundColor != Rgb32Value.TransparentColor)
                    {
                        SizeF ss = imageBox.currentGraphics.MeasureString(os.Text, font);
                        RectangleF rect = new RectangleF();
                        switch (os.options.HorizontalAlignment)
                        {
                            case HorizontalTextAlignment.Left:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                            case HorizontalTextAlignment.Center:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                            case HorizontalTextAlignment.Right:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X - ss.Width, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X - ss.Width, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X - ss.Width, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                        }
                        SolidBrush brush1 = new SolidBrush(os.options.BackgroundColor.Color);
                        imageBox.currentGraphics.FillRectangle(brush1, rect);
                        brush1.Dispose();
                    }
                    imageBox.currentGraphics.DrawString(os.Text, font, brush, p, strFormat);
                }
                else
                {
                    p.X = pos.X;
                    p.Y = pos.Y;
                    // Saves the graphics state, moves the origin to the anchor and rotates by
                    // Angle degrees, so the text and its box are laid out at (0, 0) in the rotated
                    // frame.
                    GraphicsState state = imageBox.currentGraphics.Save();
                    imageBox.currentGraphics.TranslateTransform(p.X, p.Y);
                    imageBox.currentGraphics.RotateTransform(os.options.Angle);

                    p.X = 0;
                    p.Y = 0;
                    if (os.options.BackgroundColor != Rgb32Value.TransparentColor)
                    {
                        SizeF ss = imageBox.currentGraphics.MeasureString(os.Text, font);
                        RectangleF rect = new RectangleF();
                        switch (os.options.HorizontalAlignment)
                        {
                            case HorizontalTextAlignment.Left:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                            case HorizontalTextAlignment.Center:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X - ss.Width / 2, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                            case HorizontalTextAlignment.Right:
                                switch (os.options.VerticalAlignment)
                                {
                                    case VerticalTextAlignment.Bottom:
                                        rect = new RectangleF(p.X - ss.Width, p.Y - ss.Height, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Top:
                                        rect = new RectangleF(p.X - ss.Width, p.Y, ss.Width, ss.Height);
                                        break;
                                    case VerticalTextAlignment.Baseline:
                                        rect = new RectangleF(p.X - ss.Width, p.Y - ss.Height / 2, ss.Width, ss.Height);
                                        break;
                                }
                                break;
                        }
                        SolidBrush brush1 = new SolidBrush(os.options.BackgroundColor.Color);
                        imageBox.currentGraphics.FillRectangle(brush1, rect);
                        brush1.Dispose();
                    }
                    imageBox.currentGraphics.DrawString(os.Text, font, brush, p, strFormat);
                    // Restore is needed here, or every later item would be drawn translated and
                    // rotated.
                    imageBox.currentGraphics.Restore(state);
                }
                // The font is built afresh for each draw and disposed here.
                font.Dispose();
            }
        }

        /// <summary>
        /// Accepts a RectangleF or a RectangleContour as the target rectangle.
        /// </summary>
        internal static void DrawImageItem(ImageBox imageBox, Overlay.OverlayStructure os)
        {
            RectangleF rect = new RectangleF();
            if (os.obj is RectangleF)
            {
                rect = (RectangleF)os.obj;
            }
            else
            {
                RectangleContour bounds = (RectangleContour)os.obj;
                rect.X = bounds.Left;
                rect.Y = bounds.Top;
                rect.Width = bounds.Width;
                rect.Height = bounds.Height;
            }
            // Zero width draws the bitmap at its own size at rect.Location; any other width
            // stretches it to rect.
            if (rect.Width == 0)
            {
                imageBox.currentGraphics.DrawImage(os.Bitmap, rect.Location);
            }
            else
            {
                imageBox.currentGraphics.DrawImage(os.Bitmap, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// max_num is the line length in screen pixels, and d is the image-space step that gives
        /// one sample per screen pixel. Example: Length 50 at zoom 2 gives max_num 100 and d 0.5,
        /// so about 101 samples from 0 to 50. Each colour is the reversible colour of the image
        /// pixel at the interpolated point.
        /// </summary>
        static Color[] AnalysisScanProfileLine(ImageBox imageBox, LineContour line)
        {
            float dx = line.End.X - line.Start.X;
            float dy = line.End.Y - line.Start.Y;
            int max_num = (int)Math.Round(line.Length * imageBox.ZoomScale);
            float d = line.Length / max_num;
            List<Color> cs = new List<Color>();
            for (float i = 0; i <= line.Length; i += d)
            {
                float x = i / line.Length;
                float x1 = line.Start.X + x * dx;
                float y1 = line.Start.Y + x * dy;
                cs.Add(imageBox.VisionImage.GetPixel(x1, y1).Color.ReversibleColor.Color);
            }
            return cs.ToArray();
        }

        /// <summary>
        /// Repeats the sampler's loop so that index (int)(i / d) matches the colour read at the
        /// same spot, and paints a square 1/ZoomScale wide centred there. The two loops must be
        /// changed together.
        /// </summary>
        static void DrawScanProfileLine(ImageBox imageBox, LineContour line, Color[] cs)
        {
            float dx = line.End.X - line.Start.X;
            float dy = line.End.Y - line.Start.Y;
            int max_num = (int)Math.Round(line.Length * imageBox.ZoomScale);
            float d = line.Length / max_num;
            for (float i = 0; i <= line.Length; i += d)
            {
                float d1 = (float)(1 / imageBox.ZoomScale);
                float x = i / line.Length;
                float x1 = line.Start.X + x * dx - d1 / 2;
                float y1 = line.Start.Y + x * dy - d1 / 2;
                using (SolidBrush brush = new SolidBrush(cs[(int)(i / d)]))
                {
                    imageBox.currentGraphics.FillRectangle(brush, new RectangleF(x1, y1, d1, d1));
                }
            }
        }

        /// <summary>
        /// Walks 360° in steps of 360 / (Length·ZoomScale) degrees, roughly one sample per screen
        /// pixel of Length. Width/2 is the radius for both axes; sin drives x and cos drives y, so
        /// sampling starts at Center.Y + Width/2. Example: Length 31.4 at zoom 1 gives steps of
        /// about 11.46° and 32 samples.
        /// </summary>
        static Color[] AnalysisScanProfileOval(ImageBox imageBox, OvalContour oval)
        {
            float AngleLength = (float)(oval.Length * imageBox.ZoomScale);
            float dAngle = 360 / AngleLength;
            List<Color> cs = new List<Color>();
            for (float r = 0; r <= 360; r += dAngle)
            {
                float x1 = oval.Center.X + (float)((oval.Width / 2) * Math.Sin(r / 57.29577951308232));
                float y1 = oval.Center.Y + (float)((oval.Width / 2) * Math.Cos(r / 57.29577951308232));
                cs.Add(imageBox.VisionImage.GetPixel(x1, y1).Color.ReversibleColor.Color);
            }
            return cs.ToArray();
        }

        /// <summary>
        /// Uses the same angle steps as the sampler, so index (int)(r / dAngle) finds the colour
        /// for each spot, and paints a square 1/ZoomScale wide there.
        /// </summary>
        static void DrawScanProfileOval(ImageBox imageBox, OvalContour oval, Color[] cs)
        {
            float AngleLength = (float)(oval.Length * imageBox.ZoomScale);
            float dAngle = 360 / AngleLength;
            for (float r = 0; r <= 360; r += dAngle)
            {
                float i = 1 / (float)imageBox.ZoomScale;
                float x1 = oval.Center.X + (float)((oval.Width / 2) * Math.Sin(r / 57.29577951308232)) - i / 2;
                float y1 = oval.Center.Y + (float)((oval.Width / 2) * Math.Cos(r / 57.29577951308232)) - i / 2;
                using (SolidBrush brush = new SolidBrush(cs[(int)(r / dAngle)]))
                {
                    imageBox.currentGraphics.FillRectangle(brush, new RectangleF(x1, y1, i, i));
                }
            }
        }

        /// <summary>
        /// AngleLength is the arc length in screen pixels, and the loop ends once r is further than
        /// |SweepAngle| from StartAngle. Example: Length 100 at zoom 2 with a sweep of 90 gives 200
        /// steps of 0.45°, about 201 samples.
        /// </summary>
        static Color[] AnalysisScanProfileArc(ImageBox imageBox, ArcContour arc)
        {
            float AngleLength = Math.Abs((float)(arc.Length * imageBox.ZoomScale));
            // dAngle takes the sign of SweepAngle, and the loop below walks the sweep either way.
            float dAngle = arc.SweepAngle / AngleLength;
            List<Color> cs = new List<Color>();
            for (float r = arc.StartAngle; Math.Abs(r - arc.StartAngle) <= Math.Abs(arc.SweepAngle); r += dAngle)
            {
                float x1 = arc.Center.X + (float)(arc.Radius * Math.Cos(r / 57.29577951308232));
                float y1 = arc.Center.Y + (float)(arc.Radius * Math.Sin(r / 57.29577951308232));
                cs.Add(imageBox.VisionImage.GetPixel(x1, y1).Color.ReversibleColor.Color);
            }
            return cs.ToArray();
        }

        /// <summary>
        /// (r − StartAngle) and dAngle share a sign, so the index (int)((r − StartAngle) / dAngle)
        /// counts up from 0 in step with the sampler.
        /// </summary>
        static void DrawScanProfileArc(ImageBox imageBox, ArcContour arc, Color[] cs)
        {
            float AngleLength = Math.Abs((float)(arc.Length * imageBox.ZoomScale));
            float dAngle = arc.SweepAngle / AngleLength;
            for (float r = arc.StartAngle; Math.Abs(r - arc.StartAngle) <= Math.Abs(arc.SweepAngle); r += dAngle)
            {
                float i = 1 / (float)imageBox.ZoomScale;
                float x1 = arc.Center.X + (float)(arc.Radius * Math.Cos(r / 57.29577951308232)) - i / 2;
                float y1 = arc.Center.Y + (float)(arc.Radius * Math.Sin(r / 57.29577951308232)) - i / 2;
                using (SolidBrush brush = new SolidBrush(cs[(int)((r - arc.StartAngle) / dAngle)]))
                {
                    imageBox.currentGraphics.FillRectangle(brush, new RectangleF(x1, y1, i, i));
                }
            }
        }

        /// <summary>
        /// Reads centre, radius, start angle, sweep and arc length from arc.Info and walks upward
        /// from startAng to startAng + sweepAngle.
        /// </summary>
        static Color[] AnalysisScanProfileArc(ImageBox imageBox, Arc1Contour arc)
        {
            Arc1Contour.ArcInfo ai = arc.Info;
            float AngleLength = (float)(ai.arcLength * imageBox.ZoomScale);
            float dAngle = ai.sweepAngle / AngleLength;
            List<Color> cs = new List<Color>();
            for (float r = ai.startAng; r <= ai.startAng + ai.sweepAngle; r += dAngle)
            {
                float x1 = ai.center.X + (float)(ai.radius * Math.Cos(r / 57.29577951308232));
                float y1 = ai.center.Y + (float)(ai.radius * Math.Sin(r / 57.29577951308232));
                cs.Add(imageBox.VisionImage.GetPixel(x1, y1).Color.ReversibleColor.Color);
            }
            return cs.ToArray();
        }

        /// <summary>
        /// Mirrors the Arc1 sampler step for step, painting each colour as a square 1/ZoomScale
        /// wide at its own spot.
        /// </summary>
        static void DrawScanProfileArc(ImageBox imageBox, Arc1Contour arc, Color[] cs)
        {
            Arc1Contour.ArcInfo ai = arc.Info;
            float AngleLength = (float)(ai.arcLength * imageBox.ZoomScale);
            float dAngle = ai.sweepAngle / AngleLength;
            for (float r = ai.startAng; r <= ai.startAng + ai.sweepAngle; r += dAngle)
            {
                float i = 1 / (float)imageBox.ZoomScale;
                float x1 = ai.center.X + (float)(ai.radius * Math.Cos(r / 57.29577951308232)) - i / 2;
                float y1 = ai.center.Y + (float)(ai.radius * Math.Sin(r / 57.29577951308232)) - i / 2;
                using (SolidBrush brush = new SolidBrush(cs[(int)((r - ai.startAng) / dAngle)]))
                {
                    imageBox.currentGraphics.FillRectangle(brush, new RectangleF(x1, y1, i, i));
                }
            }
        }
        /// <summary>
        /// Converts an image position to screen pixels by subtracting ImagePosition, scaling by
        /// ZoomScale and truncating to int, then lets PointToScreen add the control's screen
        /// offset. Example: ImagePosition (100, 50), zoom 2 and pos (110, 60) give the control
        /// point (20, 20).
        /// </summary>
        internal static Point PosToScreen(ImageBox imageBox, PointF pos)
        {
            PointF p = imageBox.ImagePosition;
            Point screenPos = new Point();
            screenPos.X = (int)((pos.X - p.X) * imageBox.ZoomScale);
            screenPos.Y = (int)((pos.Y - p.Y) * imageBox.ZoomScale);
            screenPos = imageBox.PointToScreen(screenPos);
            return screenPos;
        }
    }
}
