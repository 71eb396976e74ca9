/*
 * Builds a rotatable positioning marker: a center point whose inherited Weight holds a rotation in
 * degrees, plus a horizontal arm and a vertical arm. Point finds each arm end by rotating a fixed
 * offset about the center, and Line pairs those ends into the two edge segments, so both follow
 * any change to X, Y or Weight. The two internal static handlers work on an ImageBox and share the
 * item's EditObj.Index. UpdatePositioningCursor stores the hit part there and picks a cursor.
 * OnPositioningMove reads that index during a left-button drag and either translates the marker or
 * rewrites Weight from the mouse angle, raising RoiChanged after each edit.
 */
using Emgu.CV.UI.Overlay;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    [Serializable]
    public class PositioningContour : PointContour
    {

        /// <summary>
        /// 十字形状圆的半径
        /// </summary>
        private float radius = 12;
        /// <summary>
        /// 角度指示线长度 - 长度应该是圆周的一半 以上
        /// </summary>
        private int lineLength = 200;

        /// <param name="x">圆的中心坐标X 支持透视</param>
        /// <param name="y">圆的中心坐标Y</param>
        /// <param name="Radius">角度圆的半径</param>
        /// <param name="LineLength">角度明显线的长度（从圆心到线段终点）看做角度终点</param>
        public PositioningContour(float x, float y,  float Radius,int LineLength)
        {
            // Radius and LineLength go through their setters, so a value below the minimum is
            // ignored and the field keeps its initializer: passing Radius 5 leaves radius at 12,
            // and passing LineLength 50 leaves lineLength at 200.
            X = x;
            Y = y;
            Weight = 0;
            this.Radius = Radius;
            this.LineLength = LineLength;
        }

        /// <summary>
        /// Works like the four-argument constructor but also sets the starting rotation, which
        /// Point and the drag handler read as degrees.
        /// </summary>
        public PositioningContour(float x, float y, float weight, float Radius, int LineLength)
        {
            X = x;
            Y = y;
            Weight = weight;
            this.Radius = Radius;
            this.LineLength = LineLength;

        }

        /// <summary>
        /// Rebuilds the marker through the five-argument constructor so the rotation is kept;
        /// radius and lineLength already meet the setter minimums, so they copy through unchanged.
        /// </summary>
        public override object Clone()
        {
            return new PositioningContour(X, Y, Weight, Radius, LineLength);
        }

        /// <summary>
        /// The drag and cursor handlers cast EditObj.Index straight to this enum, so the member
        /// order must match the integers the hit test produces; Point handles only Center and the
        /// four arm ends, and Line only the two Edge members.
        /// </summary>
        public enum PosType
        {
            None,
            Center,
            WidthLeft,
            WidthRight,
            HeightUp,
            HeightDown,
            WidthEdge,
            HeightEdge
        }

        #region 属性
        /// <summary>
        /// 十字形状圆的半径 最小值 12 、 默认值 12 -
        /// </summary>
        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                // Values under 12 are dropped without clamping, so the previous radius stays in
                // effect.
                if (this.radius != value)
                {
                    if (value >= 12)
                    {
                        this.radius = value;
                    }
                }

            }
        }

        /// <summary>
        ///     角度指示线长度 - 长度应该是圆周的一半 以上
        /// </summary>
        public int LineLength
        {
            get
            {
                return this.lineLength;
            }
            set
            {
                // Values under 100 are dropped in the same way; with the default radius of 12, the
                // far arm end sits 212 units from the center.
                if (this.lineLength != value)
                {
                    if (value >= 100)
                    {
                        this.lineLength = value;
                    }
                }

            }
        }
        #endregion

        /// <summary>
        /// 获取组成部分 点 坐标 - 角度和指示线统一为角度  
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        public PointContour Point(PosType Type)
        {
            // Types that Point does not handle (None and the two Edge members) return this fresh
            // PointContour unchanged.
            PointContour p = new PointContour();
            switch (Type)
            {
                case PosType.Center:
                    p.X = this.X;
                    p.Y = this.Y;
                    p.Weight = this.Weight;
                    break;
                case PosType.WidthLeft:
                    // Each case takes the angle Main.Angle gives for the unrotated offset and adds
                    // Weight converted from degrees to radians (90 becomes π/2). It then steps the
                    // offset length along that angle from the center. This near end sits at radius
                    // on the same ray as WidthRight.
                    double op = Main.Angle(new PointContour() { X = radius, Y = 0 });
                    p.X = X + radius * (float)Math.Cos(op + Weight / (180 / Math.PI));
                    p.Y = Y + radius * (float)Math.Sin(op + Weight / (180 / Math.PI));
                    p.Weight = Weight;
                    break;

                case PosType.WidthRight:
                    // The far end lies the full line length beyond the circle: with the defaults,
                    // 200 + 12 = 212 from the center.
                    float sz = lineLength + radius;
                    double xx = Main.Angle(new PointContour() { X = sz, Y = 0 });
                    p.X = X + sz * (float)Math.Cos(xx + Weight / (180 / Math.PI));
                    p.Y = Y + sz * (float)Math.Sin(xx + Weight / (180 / Math.PI));
                    p.Weight = Weight;
                    break;
                case PosType.HeightUp:
                    float ysz = lineLength + radius;
                    // The vertical arm starts from an upward offset (negative Y), a quarter turn
                    // from the horizontal arm's offset, so one Weight rotates both arms together.
                    double yd = Main.Angle(new PointContour() { X = 0, Y = -ysz });
                    p.X = X + ysz * (float)Math.Cos(yd + Weight / (180 / Math.PI));
                    p.Y = Y + ysz * (float)Math.Sin(yd + Weight / (180 / Math.PI));
                    p.Weight = Weight;
                    break;
                case PosType.HeightDown:
                    // Uses the same upward direction as HeightUp at distance radius, so HeightEdge
                    // runs from the circle outward along the vertical arm.
                    double yy = Main.Angle(new PointContour() { X = 0, Y = -radius });
                    p.X = X + radius * (float)Math.Cos(yy + Weight / (180 / Math.PI));
                    p.Y = Y + radius * (float)Math.Sin(yy + Weight / (180 / Math.PI));
                    p.Weight = Weight;
                    break;
                default:
                    break;
            }
            return p;
        }
        /// <summary>
        /// 获取组成部分 线段的两个点 支持旋转
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        public LineContour Line(PosType Type)
        {
            // Both ends are recomputed from the current X, Y and Weight on every call; other types
            // return an empty LineContour.
            LineContour lc = new LineContour();
            switch (Type)
            {
                case PosType.WidthEdge:
                    lc.Start = Point(PosType.WidthLeft);
                    lc.End = Point(PosType.WidthRight);
                    break;
                case PosType.HeightEdge:
                    lc.Start = Point(PosType.HeightDown);
                    lc.End = Point(PosType.HeightUp);
                    break;
                default:
                    break;
            }
            return lc;

        }
        /// <summary>
        /// 鼠标 左键 按下拖动时 处理逻辑
        /// </summary>
        internal static void OnPositioningMove(ImageBox c, int n)
        {
            // The shape comes from EditObj.obj. ImagePosition is the mouse in image coordinates,
            // and panStartPosition is the position from the previous drag step.
            var a = (PositioningContour)c.Roi.Items[n].EditObj.obj;

            var p = c.ImagePosition;
            var pp = c.panStartPosition;

            PointContour p1 = new PointContour(p.X, p.Y,
                PointContour.PointSymbolType.Cross);

            PositioningContour.PosType pos = (PositioningContour.PosType)c.Roi.Items[n].EditObj.Index;
            switch (pos)
            {
                case PositioningContour.PosType.Center:
                case PositioningContour.PosType.WidthEdge:
                case PositioningContour.PosType.HeightEdge:
                    // Moves by the difference since the last step, then writes the current
                    // position back to panStartPosition. The next call then adds only the new
                    // distance; without the write-back the earlier offset would be applied again
                    // on each move.
                    c.Roi.Items[n].Shape.Move(p.X - pp.X, p.Y - pp.Y);
                    pp.X = p.X;
                    pp.Y = p.Y;
                    c.panStartPosition = pp;
                    c.RaiseRoiChanged(c.Roi.Items[n],
                        Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    break;
                case PositioningContour.PosType.WidthLeft:
                // The near ends cannot be dragged: they change nothing and raise no event.
                case PositioningContour.PosType.HeightDown:
                    break;
                case PositioningContour.PosType.WidthRight:
                    PointContour pr1 = new PointContour();
                    pr1.X = p1.X - a.X;
                    pr1.Y = p1.Y - a.Y;
                    // The angle from center to mouse becomes the new rotation in degrees. C# %
                    // keeps the sign of its left operand, so a negative angle gives a negative
                    // Weight rather than one in 0–360.
                    a.Weight = (float)(Main.Angle(pr1) * (180 / Math.PI)) % 360;
                    c.RaiseRoiChanged(c.Roi.Items[n],
                        Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    break;
                case PositioningContour.PosType.HeightUp:
                    PointContour ph = new PointContour();
                    ph.X = p1.X - a.X;
                    ph.Y = p1.Y - a.Y;
                    // The vertical arm's unrotated offset is a quarter turn from the horizontal
                    // one, so adding 90 maps the mouse angle back to the shared rotation.
                    a.Weight = ((float)(Main.Angle(ph) * (180 / Math.PI) + 90) % 360);
                    c.RaiseRoiChanged(c.Roi.Items[n],
                        Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
                    break;
                default:
                    break;
            }


        }
        /// <summary>
        /// 根据鼠标位置 设置光标
        /// </summary>
        internal static bool UpdatePositioningCursor(ImageBox c,
            int n, PointF p, ref bool isChanged)
        {
            PositioningContour a = (PositioningContour)c.Roi.Items[n].Shape;
            // The hit-test result stored here is what OnPositioningMove later reads to decide what
            // a drag does.
            c.Roi.Items[n].EditObj.Index = c.Roi.HitTestContour(n, p);

            float z = 0;
            switch ((PositioningContour.PosType)c.Roi.Items[n].EditObj.Index)
            {
                case PositioningContour.PosType.WidthRight:

                    // The cursor arrow follows the arm direction in 45-degree sectors centered on
                    // 0, 45, 90 and 135 degrees and their opposites. For Weight 30, z is 30 and
                    // falls in the 22.5–67.5 sector, giving SizeNESW. Boundary values such as 22.5
                    // take the first matching branch. A negative z matches no branch and leaves
                    // the cursor as it was, though isChanged is still set.
                    z = (a.Weight % 360);
                    if (z >= 337.5 && z <= 360 || z >= 0 && z <= 22.5
                        || z >= 157.5 && z <= 202.5)
                    {
                        c.Cursor = Cursors.SizeNS;
                    }
                    else if (z >= 22.5 && z <= 67.5 || z >= 202.5 && z <= 247.5)
                    {
                        c.Cursor = Cursors.SizeNESW;
                    }
                    else if (z >= 67.5 && z <= 112.5 || z >= 247.5 && z <= 292.5)
                    {
                        c.Cursor = Cursors.SizeWE;
                    }
                    else if (z >= 112.5 && z <= 157.5 || z >= 292.5 && z <= 337.5)
                    {
                        c.Cursor = Cursors.SizeNWSE;
                    }

                    isChanged = true;
                    break;
                case PositioningContour.PosType.HeightUp:

                    // Adds 90 so the sector test follows the vertical arm's direction; at Weight
                    // 0, z is 90 and the cursor is SizeWE.
                    z = ((a.Weight + 90) % 360);
                    if (z >= 337.5 && z <= 360 || z >= 0 && z <= 22.5
                        || z >= 157.5 && z <= 202.5)
                    {
                        c.Cursor = Cursors.SizeNS;
                    }
                    else if (z >= 22.5 && z <= 67.5 || z >= 202.5 && z <= 247.5)
                    {
                        c.Cursor = Cursors.SizeNESW;
                    }
                    else if (z >= 67.5 && z <= 112.5 || z >= 247.5 && z <= 292.5)
                    {
                        c.Cursor = Cursors.SizeWE;
                    }
                    else if (z >= 112.5 && z <= 157.5 || z >= 292.5 && z <= 337.5)
                    {
                        c.Cursor = Cursors.SizeNWSE;
                    }
                    isChanged = true;
                    break;
                case PositioningContour.PosType.Center:
                case PositioningContour.PosType.WidthEdge:
                case PositioningContour.PosType.HeightEdge:
                    c.Cursor = Cursors.SizeAll;
                    isChanged = true;
                    break;
                default:

                    break;
            }
            // The result comes from the item's editability alone, whether or not any part was hit.
            return c.Roi.Items[n].IsEditable();

        }

    }
}
