/*
 * Holds a closed polygon as an ordered list of PointContour vertices, and supplies the ImageBox
 * handlers used to draw and edit it. Drawing starts with AddPolygonVertex: on the first click it
 * adds a polygon with two vertices at the cursor and marks both the item and the ROI dirty.
 * UpdatePolygonPreview then drags the last vertex with the cursor, and each further click appends
 * a new trailing vertex. Editing pairs HitTestPolygon, which stores the hit index in
 * EditObj.Index, with MoveEditedPolygonVertex, which reads that index to move either the whole
 * shape or one vertex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.UI;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using Emgu.CV.Structure;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    [Serializable]
    public sealed class PolygonContour : ClosedContour
    {
        public enum PosType
        {
            None = 0,
            Polygon = 1
        }

        public PolygonContour() : base()
        {
            Points.Clear();
        }

        public PolygonContour(PointF[] Points): base()
        {
            this.Points.Clear();

            for (int i=0;i<Points.Length; i++)
                this.Points.Add(new PointContour(Points[i]));
        }

        public PolygonContour(PointContour[] Points) : base()
        {
            this.Points.Clear();
            // The array's PointContour objects are added as they are, so the polygon shares them
            // with the caller.
            this.Points.AddRange(Points);
        }

        public PolygonContour(PolygonContour Polygon): base()
        {
            Points.Clear();
            // The copy holds copies of the source's points, so moving one polygon leaves the other.
            Points.AddRange(Polygon.Points.ConvertAll(p => new PointContour(p)));
        }

        public override void Move(float dx, float dy)
        {
            if (Points.Count > 0)
            {
                for (int i=0;i< Points.Count;i++)
                {
                    Points[i].X += dx;
                    Points[i].Y += dy;
                }
            }
        }
        public override void MoveTo(float dx, float dy)
        {
            float x_beforemove, y_beforemove;
            switch (Points.Count)
            {
                case 0:
                    break;
                case 1:
                    Points[0].X = dx;
                    Points[0].Y = dy;
                    break;
                default:
                    // The first vertex's old position is saved before the loop overwrites it,
                    // because every later vertex keeps its offset from that old position. For
                    // vertices (1, 1) and (4, 5), MoveTo(10, 10) gives (10, 10) and (10 + 3, 10 +
                    // 4) = (13, 14).
                    x_beforemove = Points[0].X;
                    y_beforemove = Points[0].Y;
                    for (int i = 0; i < Points.Count; i++)
                    {
                        if (i == 0)
                        {
                            Points[i].X = dx;
                            Points[i].Y = dy;
                        }
                        else
                        {
                            Points[i].X = dx + (Points[i].X - x_beforemove);
                            Points[i].Y = dy + (Points[i].Y - y_beforemove);
                        }
                    }
                    break;
            }

        }

        public override object Clone()
        {
            return new PolygonContour(this);
        }

        public override string ToString()
        {
            return "Polygon";
        }

        internal static void AddPolygonVertex(ImageBox c)
        {
            if (c.Image != null)
            {
                PointF point = c.ImagePosition;
                PointContour _pc;

                if (c.Roi.isDirty)
                {
                    // While drawing is in progress, the new vertex goes onto the last ROI item,
                    // which is taken to be the polygon being drawn. It becomes the trailing vertex
                    // that the preview moves.
                    _pc = new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross);
                    (c.Roi.Items[(c.Roi.Count - 1)].EditObj.obj as PolygonContour).Points.Add(_pc);
                }
                else
                {
                    // Both vertices start at the click. The first stays fixed, and the second
                    // follows the cursor in UpdatePolygonPreview until the next click appends
                    // another.
                    PolygonContour _pl = new PolygonContour(new PointContour[] { new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross), new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross) });
                    c.Roi.Add(_pl);
                    c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;
                    c.Roi.Items[c.Roi.Count - 1].EditObj.Mode = Overlay.DrawingMode.DrawValue;
                    c.Roi.Items[c.Roi.Count - 1].isDirty = true;
                    c.Roi.isDirty = true;
                }
            }
        }

        internal static void UpdatePolygonPreview(ImageBox c)
        {
            PointF point = c.ImagePosition;

            for (int i = 0; i < c.Roi.Count; i++)
            {
                if (c.Roi.Items[i].isDirty)
                {
                    // The loop stops at the first dirty item whatever its type, so if that item is
                    // not a polygon, nothing is updated.
                    if (c.Roi.Items[i].Type != Contour.ContourType.Polygon)
                        break;

                    PolygonContour _pl = c.Roi.Items[i].EditObj.obj as PolygonContour;
                    _pl.Points[_pl.Points.Count - 1].X = point.X;
                    _pl.Points[_pl.Points.Count - 1].Y = point.Y;
                    c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
                    break;
                }
            }
        }

        /// <summary>
        /// EditObj.Index 1 moves the whole shape; an index above 1 replaces vertex EditObj.Index - 2, so
        /// index 2 is vertex 0.
        /// </summary>
        internal static void MoveEditedPolygonVertex(ImageBox c, int i)
        {
            PointF point = c.ImagePosition;
            // The vertex is replaced by this new Cross point with weight 0 rather than moved in
            // place, so any weight or symbol the old vertex had is lost.
            PointContour _endPt = new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross);
            if (c.Roi.Items[i].EditObj.Index == (int)PosType.Polygon)
            {
                c.Roi.Items[i].Shape.MoveTo(_endPt.X, _endPt.Y);
                c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
            }
            else if (c.Roi.Items[i].EditObj.Index > (int)PosType.Polygon)
            {
                (c.Roi.Items[i].EditObj.obj as PolygonContour).Points[c.Roi.Items[i].EditObj.Index - 2] = _endPt;
                c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
            }
        }

        /// <summary>
        /// EditObj.Index 1 is a hit on the body and shows a move cursor, an index above 1 is a vertex
        /// and shows a cross cursor. isChanged is only ever set to true here.
        /// </summary>
        internal static bool HitTestPolygon(ImageBox c, int i, PointF point, ref bool isChanged)
        {
            c.Roi.Items[i].EditObj.Index = c.Roi.HitTestContour(i, point);

            if (c.Roi.Items[i].EditObj.Index == (int)PosType.Polygon)
            {
                c.Cursor = Cursors.SizeAll;
                isChanged = true;
            }
            else if (c.Roi.Items[i].EditObj.Index > (int)PosType.Polygon)
            {
                c.Cursor = Cursors.Cross;
                isChanged = true;
            }

            // The result comes from IsEditable alone, whether the hit index selected the body, a
            // vertex or nothing. An index of 0 leaves the cursor unchanged.
            return c.Roi.Items[i].IsEditable();
        }
    }
}
