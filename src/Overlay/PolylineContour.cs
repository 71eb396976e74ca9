/*
 * Holds an open polyline as an ordered list of PointContour points, with the ImageBox handlers
 * that draw and edit it. AddPolylineVertex starts a two-point line on the first click and appends
 * a trailing point on later clicks while the ROI is dirty. UpdatePolylinePreview moves that
 * trailing point to the cursor. HitTestPolyline stores the hit index that MoveEditedPolylineVertex
 * then reads to move the whole line or a single point. A new polyline does not get its
 * EditObj.Mode set.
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
    public sealed class PolylineContour : OpenContour
    {
        public enum PosType
        {
            None =0,
            Polyline = 1
        }

        public PolylineContour() : base()
        {
            Points.Clear();
        }

        public PolylineContour(PointContour[] Points): base()
        {
            // An empty array leaves Points as the base constructor set it, instead of clearing it.
            if(Points.Length != 0)
            {
                this.Points.Clear();
                // The given points are added by reference, not copied.
                this.Points.AddRange(Points);
            }
        }

        public PolylineContour(PolylineContour Polyline): base()
        {
            Points.Clear();
            // The copy duplicates the source's points rather than sharing them.
            Points.AddRange(Polyline.Points.ConvertAll(p => new PointContour(p)));
        }

        public override void Move(float dx, float dy)
        {
            if (Points.Count > 0)
            {
                for (int i = 0; i < Points.Count; i++)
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
                    // Saving the first point before the loop lets each later point keep its offset
                    // from the line's old start. With points (0, 0) and (2, 5), MoveTo(3, 3)
                    // yields (3, 3) and (5, 8).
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
            return new PolylineContour(this);
        }

        public override string ToString()
        {
            return "Polyline";
        }

        internal static void AddPolylineVertex(ImageBox c)
        {
            if (c.Image != null)
            {
                PointF point = c.ImagePosition;
                PointContour _pc;

                if (c.Roi.isDirty)
                {
                    // New points go to the last ROI item, which is treated as the polyline being
                    // drawn.
                    _pc = new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross);
                    (c.Roi.Items[(c.Roi.Count - 1)].EditObj.obj as PolylineContour).Points.Add(_pc);
                }
                else
                {
                    // The two equal points are a fixed start and a trailing point, which
                    // UpdatePolylinePreview moves until the next click.
                    PolylineContour _pl = new PolylineContour(new PointContour[] { new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross), new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross) });
                    c.Roi.Add(_pl);
                    c.Roi.Items[c.Roi.Count - 1].EditObj.color = c.Roi.DefaultColor;
                    c.Roi.Items[c.Roi.Count - 1].isDirty = true;
                    c.Roi.isDirty = true;
                }
            }
        }

        internal static void UpdatePolylinePreview(ImageBox c)
        {
            PointF point = c.ImagePosition;

            for (int i = 0; i < c.Roi.Count; i++)
            {
                // Dirty items of other types are skipped, so only the first dirty polyline is
                // updated.
                if (c.Roi.Items[i].isDirty && c.Roi.Items[i].Type == Contour.ContourType.Polyline)
                {
                    PolylineContour _pl = c.Roi.Items[i].EditObj.obj as PolylineContour;
                    _pl.Points[_pl.Points.Count - 1].X = point.X;
                    _pl.Points[_pl.Points.Count - 1].Y = point.Y;
                    c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
                    break;
                }
            }
        }

        /// <summary>
        /// Index 1 drags the whole line, while an index above 1 replaces point EditObj.Index - 2 with a
        /// new object.
        /// </summary>
        internal static void MoveEditedPolylineVertex(ImageBox c, int i)
        {
            PointF point = c.ImagePosition;
            // The replaced point loses its weight and symbol, so it ends up with weight 0 and a
            // Cross symbol.
            PointContour _endPt = new PointContour(point.X, point.Y, PointContour.PointSymbolType.Cross);

            if (c.Roi.Items[i].EditObj.Index == (int)PosType.Polyline)
            {
                // MoveTo places the first point at the cursor and shifts the rest by the same
                // amount. The line is therefore dragged by its first point, not by the spot that
                // was grabbed.
                c.Roi.Items[i].Shape.MoveTo(_endPt.X, _endPt.Y);
                c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
            }
            else if (c.Roi.Items[i].EditObj.Index > (int)PosType.Polyline)
            {
                (c.Roi.Items[i].EditObj.obj as PolylineContour).Points[c.Roi.Items[i].EditObj.Index - 2] = _endPt;
                c.RaiseRoiChanged(c.Roi.Items[i], Contour.ContoursChangedAction.Change);
            }
        }

        /// <summary>
        /// EditObj.Index 1 is a hit on the line body and shows a move cursor, while an index above
        /// 1 is a point and shows a cross cursor. The return value depends only on IsEditable, and
        /// isChanged is never cleared.
        /// </summary>
        internal static bool HitTestPolyline(ImageBox c, int i, PointF point, ref bool isChanged)
        {
            c.Roi.Items[i].EditObj.Index = c.Roi.HitTestContour(i, point);
            if (c.Roi.Items[i].EditObj.Index == (int)PosType.Polyline)
            {
                c.Cursor = Cursors.SizeAll;
                isChanged = true;
            }
            else if (c.Roi.Items[i].EditObj.Index > (int)PosType.Polyline)
            {
                c.Cursor = Cursors.Cross;
                isChanged = true;
            }

            return c.Roi.Items[i].IsEditable();
        }
    }
}
