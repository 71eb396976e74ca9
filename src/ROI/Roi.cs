/*
 * Wraps drawable overlay shapes as region-of-interest contours and groups them into a region. Each
 * Contour keeps its shape, color and draw type on a single overlay record, and maps the shape's
 * runtime class to a contour kind. It can also sample an image under its shape to get an average
 * color. Roi holds a list of contours and keeps a direct reference to the first contour's shape.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Emgu.CV.UI.Overlay;

#endregion

namespace Emgu.CV.UI.ROI
{
    [Serializable]
    public sealed class Contour
    {
        private bool _localizingArea;

        #region Fields

        /// <summary>
        /// Set once in the constructor and never changed afterwards. If the shape matches none of
        /// the tested classes, it keeps the enum default, Point.
        /// </summary>
        private ContourType m_type;

        /// <summary>
        /// The overlay record is the single store for this contour's shape, color and draw type, so
        /// Color, Shape and IsEditable all read through it.
        /// </summary>
        public Overlay.Overlay.OverlayStructure EditObj;
        
        internal bool isHighlighted;
        internal bool isDirty;
        #endregion

        #region Constructors

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public Contour(Emgu.CV.UI.Overlay.Shape shape)
        {
            EditObj = new Emgu.CV.UI.Overlay.Overlay.OverlayStructure(Color);
            EditObj.obj = shape;
            // The first matching test wins, so the order decides the result when a shape class
            // derives from another one in the list. The contour kind and the overlay draw type are
            // usually set in pairs with the same name. The freehand kinds differ: a freehand
            // region is drawn as Curve and a freehand line as Polyline.
            if (shape is PositioningContour )
            {
                m_type = ContourType.Positioning;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Positioning;
            }
            else if (shape is PointContour)
            {
                m_type = ContourType.Point;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Point;
            }
            else if (shape is LineContour)
            {
                m_type = ContourType.Line;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Line;
            }
            else if (shape is PolylineContour)
            {
                m_type = ContourType.Polyline;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Polyline;
            }
            else if (shape is PolygonContour)
            {
                m_type = ContourType.Polygon;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Polygon;
            }
            else if (shape is CurveContour)
            {
                m_type = ContourType.Curve;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Curve;
            }
            else if (shape is RectangleContour)
            {
                m_type = ContourType.Rectangle;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Rectangle;
            }
            else if (shape is RotatedRectangleContour)
            {
                m_type = ContourType.RotatedRectangle;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.RotatedRectangle;
            }
            else if (shape is ArcContour)
            {
                m_type = ContourType.Arc;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Arc;
            }
            else if (shape is Arc1Contour)
            {
                m_type = ContourType.Arc1;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Arc1;
            }
            else if (shape is OvalContour)
            {
                m_type = ContourType.Oval;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Oval;
            }
            else if (shape is AnnulusContour)
            {
                m_type = ContourType.Annulus;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Annulus;
            }
            else if (shape is FreehandRegionContour)
            {
                m_type = ContourType.FreehandRegion;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Curve;
            }
            else if (shape is FreehandLineContour)
            {
                m_type = ContourType.FreehandLine;
                EditObj.Type = Emgu.CV.UI.Overlay.Overlay.DrawType.Polyline;
            }
        }
        #endregion

        /// <summary>
        /// Gets the color of the ROI.
        /// </summary>
        /// <value>The color of the ROI.</value>
        public Rgb32Value Color
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return EditObj.color;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Writes only when the value differs. Setting the same color leaves the overlay
                // record untouched.
                if (EditObj.color != value)
                {
                    EditObj.color = value;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Rgb32Value BackColor(VisionImage Image)
        {
            // Tests the shape against each class in turn. A point returns its single pixel, and a
            // line averages the pixels along it. Every other matched kind is converted to a region
            // first, and the average of all its pixels is returned. Positioning and Curve shapes
            // have no branch here, and neither does a null shape, so all three fall through to
            // black.
            PointContour point = Shape as PointContour;
            if (point != null)
            {
                var pixel = Image.GetPixel(point);
                return pixel.Color;
            }
            LineContour line = Shape as LineContour;
            if (line != null)
            {
                var list = Image.GetLinePixels(line);
                return list.Average;
            }
            PolylineContour polyLine = Shape as PolylineContour;
            if (polyLine != null)
            {
                var list = Image.GetPixels(polyLine.ConvertToRoi());
                return list.Average;
            }
            PolygonContour polygon = Shape as PolygonContour;
            if (polygon != null)
            {
                var list = Image.GetPixels(polygon.ConvertToRoi());
                return list.Average;
            }
            RectangleContour rect = Shape as RectangleContour;
            if (rect != null)
            {
                var list = Image.GetPixels(rect.ConvertToRoi());
                return list.Average;
            }
            RotatedRectangleContour rotatedRect = Shape as RotatedRectangleContour;
            if (rotatedRect != null)
            {
                var list = Image.GetPixels(rotatedRect.ConvertToRoi());
                return list.Average;
            }
            ArcContour arc = Shape as ArcContour;
            if (arc != null)
            {
                var list = Image.GetPixels(arc.ConvertToRoi());
                return list.Average;
            }
            Arc1Contour arc1 = Shape as Arc1Contour;
            if (arc1 != null)
            {
                var list = Image.GetPixels(arc1.ConvertToRoi());
                return list.Average;
            }
            OvalContour oval = Shape as OvalContour;
            if (oval != null)
            {
                var list = Image.GetPixels(oval.ConvertToRoi());
                return list.Average;
            }
            AnnulusContour annulus = Shape as AnnulusContour;
            if (annulus != null)
            {
                var list = Image.GetPixels(annulus.ConvertToRoi());
                return list.Average;
            }
            FreehandRegionContour freehand = Shape as FreehandRegionContour;
            if (freehand != null)
            {
                var list = Image.GetPixels(freehand.ConvertToRoi());
                return list.Average;
            }
            FreehandLineContour freehandLine = Shape as FreehandLineContour;
            if (freehandLine != null)
            {
                var list = Image.GetPixels(freehandLine.ConvertToRoi());
                return list.Average;
            }
            // Reached when no branch matched, as with a Positioning or Curve contour, or when
            // Shape is null.
            return Rgb32Value.BlackColor;

        }


        /// <summary>
        /// Backed by _localizingArea and stored without any checks. Nothing else in this class
        /// reads it.
        /// </summary>
        public bool IsExternal
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _localizingArea; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { _localizingArea = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool IsEditable()
        {
            // Only a strictly positive overlay index counts as editable, so an index of zero or
            // below returns false.
            return EditObj.Index > 0;
        }

        /// <summary>
        /// shape
        /// </summary>
        public Shape Shape
        {
            // Casts the stored overlay object back to Shape. This gives the same instance that was
            // passed to the constructor, as long as EditObj.obj has not been replaced since.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return (Shape)EditObj.obj; }
        }

        /// <summary>
        /// type of contour(region)
        /// </summary>
        public ContourType Type
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_type; }
        }

        #region Nested type: ContourType
        /// <summary>
        /// Member order fixes the numeric values: Point is 0 and is therefore the default for an
        /// unset field. Reordering the members would change which kind an unmatched shape reports.
        /// </summary>
        public enum ContourType
        {
            Point, Line, Polyline, Polygon, Curve, Rectangle, RotatedRectangle, Arc, Arc1, Oval, Annulus,
            FreehandRegion, FreehandLine, Positioning
        }
        #endregion

        #region Nested type: ContoursChangedAction
        public enum ContoursChangedAction
        {
            Add,
            Remove,
            Change,
            Clear
        }
        #endregion
    }
    [Serializable]
    public class Roi
    {
        /// <summary>
        /// Copied from the first contour's shape when the region is built. It is not refreshed when
        /// Items changes later.
        /// </summary>
        public Shape obj;
        public System.Drawing.Color Color;
        internal bool isLocked = false;
        #region Fields

        /// <summary>
        /// Stays null after the internal constructor, so Count and the indexer need Items to be
        /// assigned before they are used.
        /// </summary>
        public List<Contour> Items;
        #endregion

        #region Constructors

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Roi()
        {
            isLocked = false;
        }


        /// <summary>
        /// Create a new instance of the <see cref="Roi" /> class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Roi(Shape shape)
        {
            // A single-shape region: the list starts with exactly one contour, and obj points at
            // that contour's shape.
            Contour newContour = new Contour(shape);
            Items = new List<Contour>() { newContour };
            obj = Items[0].Shape;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Roi(Roi Roi)
        {
            // AddRange copies the contour references rather than the contours, so both regions
            // share the same Contour objects. Changing a contour's color through one region shows
            // up in the other. If the source has no contours, obj stays null.
            Items = new List<Contour>();
            if (Roi.Items.Count > 0)
            {
                Items.AddRange(Roi.Items);
                obj = Items[0].Shape;
            }
        }

        #endregion

        public Contour this[int index]
        {
            // Passes the index straight to the list, so an index that is negative or not below
            // Count throws ArgumentOutOfRangeException.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Items[index]; }
        }

        public int Count
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Items.Count; }
        }
    }
}
