/*
 * Defines an editable annular-sector overlay for an ImageBox, along with the static mouse handlers
 * that create and reshape it. The shape keeps a center point, inner and outer radii, and start and
 * end angles in degrees; StartLine, EndLine and every handle position are computed from these on
 * each read. Drawing goes through three steps: BeginDrawing on press, ResetInnerRadius while the
 * mouse moves, and EndDrawing on release. The dirty flags on the Roi and on its items link these
 * three steps. For editing, UpdateHoverCursor stores the hit handle in EditObj.Index as an int,
 * and SyncHandlePosition and DragHandle read that value back as a PosType to decide which geometry
 * to change.
 */
using Emgu.CV.Structure;
using Emgu.CV.UI.ROI;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Emgu.CV.UI.Overlay
{
    [Serializable]
    public sealed class AnnulusContour : Shape
    {
        /// <summary>
        /// Hit-test result for a point over the shape. The numeric values are stored as an int in
        /// EditObj.Index and cast back here, so they must not be renumbered.
        /// </summary>
        public enum PosType
        {
            None = 0,
            Center = 1,
            StartLine = 2,
            EndLine = 3,
            InnerStart = 4,
            InnerEnd = 5,
            OuterStart = 6,
            OuterEnd = 7,
            Inner = 8,
            Outer = 9,
            Mid = 10,
        };
        /// <summary>
        /// Public and mutated in place by Move and MoveTo; all derived points are measured from it,
        /// so moving it carries the whole shape.
        /// </summary>
        public PointContour Center;
        private float _innerRadius;
        private float _outerRadius;
        private float _startAngle;
        private float _endAngle;
        /// <summary>
        /// Public, so writing this field directly skips the positive-value check in IntervalAngle.
        /// </summary>
        public float _IntervalAngle = 10f;
        /// <summary>
        /// Equals 180/π. Angles are stored in degrees and divided by this before Math.Cos and
        /// Math.Sin, which take radians, and results of Main.Angle are multiplied by it to get
        /// degrees back.
        /// </summary>
        private const double DegreesPerRadian = 57.29577951308232;

        public float InnerRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _innerRadius;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Accepts only a value more than 5 below the current outer radius: with
                // OuterRadius 100, 94 is stored but 95 is silently ignored. No lower bound is
                // checked.
                if (_innerRadius != value && value < OuterRadius - 5f)
                {
                    _innerRadius = value;
                }
            }
        }

        public float OuterRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _outerRadius;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Mirror of the inner rule: with InnerRadius 50, 56 is stored but 55 is ignored.
                // Because each setter reads the other radius, the order in which both radii are
                // set decides which values survive.
                if (_outerRadius != value && value > InnerRadius + 5f)
                {
                    _outerRadius = value;
                }
            }
        }
        public float StartAngle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _startAngle;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // No range check, so negative angles or angles past 360 are stored as given;
                // Math.Cos and Math.Sin treat them periodically.
                if (_startAngle != value)
                {
                    _startAngle = value;
                }
            }
        }

        public float EndAngle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _endAngle;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_endAngle != value)
                {
                    _endAngle = value;
                }
            }
        }
        public float IntervalAngle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _IntervalAngle;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Zero and negative steps are ignored and the previous value is kept.
                if (value > 0)
                {
                    _IntervalAngle = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnnulusContour() : base()
        {
            // _endAngle is preset before the EndAngle setter runs, and that setter writes only
            // when the value differs.
            _endAngle = 360;
            _IntervalAngle = 10;
            Center = new PointContour();
            // Radius fields are written directly, so the 5-unit gap the setters enforce is not
            // checked in any constructor; BeginDrawing relies on this to create an annulus with
            // both radii 0.
            _innerRadius = 50;
            _outerRadius = 100;
            StartAngle = 0;
            EndAngle = 360;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnnulusContour(PointContour center, float innerRadius, float outerRadius, float startAngle, float endAngle)
            : base()
        {
            _endAngle = 360;
            _IntervalAngle = 10;
            Center = new PointContour(center);
            _innerRadius = innerRadius;
            _outerRadius = outerRadius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnnulusContour(PointContour center, float innerRadius, float outerRadius)
            : base()
        {
            _endAngle = 360;
            _IntervalAngle = 10;
            Center = new PointContour(center);
            _innerRadius = innerRadius;
            _outerRadius = outerRadius;
            StartAngle = 0;
            EndAngle = 360;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnnulusContour(AnnulusContour Annulus)
            : base()
        {
            _endAngle = 360;
            // Reads each value of the source through its getter and writes the radius fields
            // directly, so the new shape takes the source's radii even where they break the
            // setters' gap rule.
            _IntervalAngle = Annulus.IntervalAngle;
            Center = new PointContour(Annulus.Center);
            _innerRadius = Annulus.InnerRadius;
            _outerRadius = Annulus.OuterRadius;
            StartAngle = Annulus.StartAngle;
            EndAngle = Annulus.EndAngle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Move(float dx, float dy)
        {
            // Only Center shifts; radii and angles are relative to it, so both edges and all
            // handles follow.
            Center.X += dx;
            Center.Y += dy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void MoveTo(float dx, float dy)
        {
            // Despite the parameter names, these values become the new absolute center
            // coordinates, not offsets.
            Center.X = dx;
            Center.Y = dy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            // Goes through the copy constructor, so the clone gets its own Center built from this
            // one.
            return new AnnulusContour(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Returns a localized caption looked up by key rather than any geometry.
            return Language.GetLangValue("Menu_AnnulusSettings");
        }

        public LineContour StartLine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                LineContour line = new LineContour();
                // Example: Center (100,100), InnerRadius 50, OuterRadius 100, StartAngle 90 gives
                // 90/57.2958 = π/2, cos 0 and sin 1, so Start is (100,150) and End is (100,200).
                line.Start.X = (float)(Center.X + InnerRadius * Math.Cos(StartAngle / DegreesPerRadian));
                line.Start.Y = (float)(Center.Y + InnerRadius * Math.Sin(StartAngle / DegreesPerRadian));
                line.End.X = (float)(Center.X + OuterRadius * Math.Cos(StartAngle / DegreesPerRadian));
                line.End.Y = (float)(Center.Y + OuterRadius * Math.Sin(StartAngle / DegreesPerRadian));
                return line;
            }
        }

        public LineContour EndLine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                LineContour line = new LineContour();
                // Built the same way as StartLine but at EndAngle; each read creates a new
                // LineContour from computed floats, so editing the returned line leaves the
                // annulus unchanged.
                line.Start.X = (float)(Center.X + InnerRadius * Math.Cos(EndAngle / DegreesPerRadian));
                line.Start.Y = (float)(Center.Y + InnerRadius * Math.Sin(EndAngle / DegreesPerRadian));
                line.End.X = (float)(Center.X + OuterRadius * Math.Cos(EndAngle / DegreesPerRadian));
                line.End.Y = (float)(Center.Y + OuterRadius * Math.Sin(EndAngle / DegreesPerRadian));
                return line;
            }
        }

        /// <summary>
        /// Starts a new annulus at the pressed image point with both radii 0. The Roi.isDirty check
        /// stops a second press from adding another shape while one is still being drawn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginDrawing(ImageBox c)
        {
            if (c.Image != null && !c.Roi.isDirty)
            {
                // The press point is staged in the shared Roi.pointBuffer and handed to the
                // constructor as the center.
                System.Drawing.PointF p = c.ImagePosition;
                c.Roi.pointBuffer.X = p.X;
                c.Roi.pointBuffer.Y = p.Y;

                AnnulusContour annulus = new AnnulusContour(c.Roi.pointBuffer, 0, 0);
                c.Roi.Add(annulus);
                // Items[Count - 1] is the annulus just added. It gets the Roi default color and is
                // flagged dirty so ResetInnerRadius can find it, and the Roi-level flag blocks
                // further presses until EndDrawing clears it.
                c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;
                c.Roi.Items[c.Roi.Count - 1].isDirty = true;
                c.Roi.isDirty = true;
            }
        }

        /// <summary>
        /// Records where the grabbed handle sits before a drag. Corner handles store their exact
        /// point in Roi.pointBuffer. Center and the arc handles store Center. The two edge handles store
        /// a clone of that edge in Roi.lineBufferA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SyncHandlePosition(ImageBox c, int index)
        {
            // The cast throws InvalidCastException if the item at index does not hold an
            // AnnulusContour.
            AnnulusContour annulus = (AnnulusContour)c.Roi.Items[index].EditObj.obj;
            AnnulusContour.PosType element = (AnnulusContour.PosType)c.Roi.Items[index].EditObj.Index;
            // None matches no case, so both buffers keep whatever they held before.
            switch (element)
            {
                case AnnulusContour.PosType.InnerStart:
                    // Inner-start corner: the point at InnerRadius along StartAngle, equal to
                    // StartLine.Start.
                    c.Roi.pointBuffer.X = annulus.Center.X + annulus.InnerRadius * (float)Math.Cos(annulus.StartAngle / DegreesPerRadian);
                    c.Roi.pointBuffer.Y = annulus.Center.Y + annulus.InnerRadius * (float)Math.Sin(annulus.StartAngle / DegreesPerRadian);
                    break;
                case AnnulusContour.PosType.InnerEnd:
                    c.Roi.pointBuffer.X = annulus.Center.X + annulus.InnerRadius * (float)Math.Cos(annulus.EndAngle / DegreesPerRadian);
                    c.Roi.pointBuffer.Y = annulus.Center.Y + annulus.InnerRadius * (float)Math.Sin(annulus.EndAngle / DegreesPerRadian);
                    break;
                case AnnulusContour.PosType.OuterStart:
                    c.Roi.pointBuffer.X = annulus.Center.X + annulus.OuterRadius * (float)Math.Cos(annulus.StartAngle / DegreesPerRadian);
                    c.Roi.pointBuffer.Y = annulus.Center.Y + annulus.OuterRadius * (float)Math.Sin(annulus.StartAngle / DegreesPerRadian);
                    break;
                case AnnulusContour.PosType.OuterEnd:
                    c.Roi.pointBuffer.X = annulus.Center.X + annulus.OuterRadius * (float)Math.Cos(annulus.EndAngle / DegreesPerRadian);
                    c.Roi.pointBuffer.Y = annulus.Center.Y + annulus.OuterRadius * (float)Math.Sin(annulus.EndAngle / DegreesPerRadian);
                    break;
                case AnnulusContour.PosType.Center:
                case AnnulusContour.PosType.Inner:
                case AnnulusContour.PosType.Outer:
                case AnnulusContour.PosType.Mid:
                    c.Roi.pointBuffer.X = annulus.Center.X;
                    c.Roi.pointBuffer.Y = annulus.Center.Y;
                    break;
                case AnnulusContour.PosType.StartLine:
                    // StartLine already builds a fresh line on each read, and Clone gives the
                    // buffer a further separate instance.
                    c.Roi.lineBufferA = (LineContour)annulus.StartLine.Clone();
                    break;
                case AnnulusContour.PosType.EndLine:
                    c.Roi.lineBufferA = (LineContour)annulus.EndLine.Clone();
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndDrawing(ImageBox c)
        {
            if (c.Image != null && c.Roi.isDirty)
            {
                // Treats the last item as the annulus BeginDrawing added; the cast throws if a
                // different shape type sits last.
                c.Roi.Items[c.Roi.Count - 1].isDirty = false;
                // OuterRadius stays 0 when the mouse never got more than 5 units from the press
                // point, because the outer setter needs value > InnerRadius + 5 and InnerRadius
                // starts at 0. Such a click-only shape is removed.
                if (((AnnulusContour)c.Roi.Items[c.Roi.Count - 1].Shape).OuterRadius == 0)
                {
                    c.Roi.Items.RemoveAt(c.Roi.Count - 1);
                }
                c.Roi.isDirty = false;
            }
        }

        /// <summary>
        /// Gives the shape being drawn the mouse distance from its center as outer radius, and one
        /// third of that as inner radius. With OuterRadius 90, the target is 30, which is accepted
        /// because 30 &lt; 85. Only the first dirty annulus found is changed, and the loop then stops.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetInnerRadius(ImageBox c)
        {
            for (int i = 0; i <= c.Roi.Count - 1; i++)
            {
                // The item is found by its dirty flag and type, not by position in the list.
                if (c.Roi.Items[i].isDirty && c.Roi.Items[i].Type == Contour.ContourType.Annulus)
                {
                    AnnulusContour annulus = c.Roi.Items[i].EditObj.obj as AnnulusContour;
                    if (annulus != null)
                    {
                        // Example: at distance 6 the outer radius becomes 6, since 6 > 0 + 5. The
                        // inner target of 2 then fails 2 < 1, so InnerRadius keeps its previous
                        // value.
                        annulus.OuterRadius = (float)Main.GetDistance(annulus.Center, c.ImagePosition);
                        annulus.InnerRadius = annulus.OuterRadius / 3;
                        c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the current mouse position to whichever handle UpdateHoverCursor last stored in
        /// EditObj.Index. Corner handles set one angle and one radius together. Arc handles set only a
        /// radius. Edge handles set only an angle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DragHandle(ImageBox c, int index)
        {
            AnnulusContour annulus = (AnnulusContour)c.Roi.Items[index].EditObj.obj;
            System.Drawing.PointF p = c.ImagePosition;
            // Holds the mouse position from the previous drag step; only the Center and Mid cases
            // read it and advance it.
            System.Drawing.PointF lastPos = c.panStartPosition;
            // Used only for its coordinates, as the target handle position.
            PointContour newPoint = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
            switch ((AnnulusContour.PosType)c.Roi.Items[index].EditObj.Index)
            {
                case AnnulusContour.PosType.Center:
                case AnnulusContour.PosType.Mid:
                    // Example: previous point (10,10) and mouse at (13,8) move the center by
                    // (3,-2).
                    annulus.Move(p.X - lastPos.X, p.Y - lastPos.Y);
                    lastPos.X = p.X;
                    lastPos.Y = p.Y;
                    // PointF is a struct, so the updated copy must be stored back; otherwise every
                    // step would move by the full distance from the drag start again.
                    c.panStartPosition = lastPos;
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.InnerStart:
                    // The angle is set before the radius, and each value is computed from the
                    // mouse independently of the other.
                    annulus.StartAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    // The setter keeps the old radius unless the distance is more than 5 below
                    // OuterRadius: with OuterRadius 100, a mouse 97 away leaves InnerRadius
                    // unchanged.
                    annulus.InnerRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.InnerRadius > annulus.OuterRadius)
                    {
                        annulus.OuterRadius = annulus.InnerRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.InnerEnd:
                    annulus.EndAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    annulus.InnerRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.InnerRadius > annulus.OuterRadius)
                    {
                        annulus.OuterRadius = annulus.InnerRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.OuterStart:
                    annulus.StartAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    // The setter keeps the old radius unless the distance exceeds InnerRadius + 5:
                    // with InnerRadius 50, a mouse 53 away leaves OuterRadius unchanged.
                    annulus.OuterRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.OuterRadius < annulus.InnerRadius)
                    {
                        annulus.InnerRadius = annulus.OuterRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.OuterEnd:
                    annulus.EndAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    annulus.OuterRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.OuterRadius < annulus.InnerRadius)
                    {
                        annulus.InnerRadius = annulus.OuterRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.Inner:
                    // Arc handles change only the radius and keep both angles, so the mouse can be
                    // anywhere around the ring.
                    annulus.InnerRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.InnerRadius > annulus.OuterRadius)
                    {
                        annulus.OuterRadius = annulus.InnerRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.Outer:
                    annulus.OuterRadius = (float)Main.GetDistance(newPoint, annulus.Center);
                    if (annulus.OuterRadius < annulus.InnerRadius)
                    {
                        annulus.InnerRadius = annulus.OuterRadius;
                    }
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.StartLine:
                    // Edge handles follow only the mouse angle and ignore its distance, so both
                    // radii stay the same.
                    annulus.StartAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
                case AnnulusContour.PosType.EndLine:
                    annulus.EndAngle = (float)(Main.Angle(annulus.Center, newPoint) * DegreesPerRadian);
                    c.RaiseRoiChanged(c.Roi.Items[index], Contour.ContoursChangedAction.Change);
                    break;
            }
        }

        /// <summary>
        /// Hit-tests p and stores the result in EditObj.Index for DragHandle to use. For None, neither
        /// the cursor nor isChanged is touched. The return value reports only whether the item is
        /// editable, whatever was hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool UpdateHoverCursor(ImageBox c, int index, PointF p, ref bool isChanged)
        {
            // The int returned by HitTestContour is stored raw; its values must line up with the
            // PosType numbering for the casts here and in the other handlers.
            c.Roi.Items[index].EditObj.Index = c.Roi.HitTestContour(index, p);
            switch ((AnnulusContour.PosType)c.Roi.Items[index].EditObj.Index)
            {
                case AnnulusContour.PosType.Center:
                case AnnulusContour.PosType.Mid:
                    // Center and Mid move the whole shape, so they get the four-way move cursor.
                    c.Cursor = Cursors.SizeAll;
                    isChanged = true;
                    break;
                case AnnulusContour.PosType.StartLine:
                case AnnulusContour.PosType.EndLine:
                case AnnulusContour.PosType.InnerStart:
                case AnnulusContour.PosType.InnerEnd:
                case AnnulusContour.PosType.OuterStart:
                case AnnulusContour.PosType.OuterEnd:
                case AnnulusContour.PosType.Inner:
                case AnnulusContour.PosType.Outer:
                    // Every corner, arc and edge handle reshapes rather than moves the shape, so
                    // they share the cross cursor.
                    c.Cursor = Cursors.Cross;
                    isChanged = true;
                    break;
            }
            return c.Roi.Items[index].IsEditable();
        }
    }
}
