/*
 * Models an arc given by three points (start, a point on the arc, end) and lets an ImageBox draw
 * and edit it with the mouse. BeginDrawing adds an arc with all three points at the press position
 * and marks it and the ROI list dirty. DragEndPoint then moves the end point and keeps the mid
 * point halfway along the chord, and EndDrawing clears the dirty flags and drops the arc if start
 * and end still coincide. For editing, SetHoverCursor stores the hit handle in EditObj.Index,
 * which MoveHandle and SetRoiToHandle then read. Geometry is derived on demand: Info and Length
 * call CalculateCircleProperties, which finds the circle through the three points, the direction
 * from their order, and the sweep.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Emgu.CV.UI.ROI;

namespace Emgu.CV.UI.Overlay;

[Serializable]
public sealed class Arc1Contour : Shape
{
    #region 枚举

    /// <summary>
    /// Stored in Type and copied by the constructors; none of the geometry in this class reads it.
    /// </summary>
    public enum ArcType
    {
        Three,
        Center,
    }

    /// <summary>
    /// The integer values are what EditObj.Index holds after a hit test: None 0, Start 1, Mid 2,
    /// End 3 and Center 4. Reordering them changes which handle an index selects.
    /// </summary>
    public enum PosType
    {
        None,
        Start,
        Mid,
        End,
        Center
    }

    #endregion

    #region 属性

    public ArcType Type;
    public PointContour StartPoint;
    public PointContour EndPoint;
    public PointContour MidPoint;
    /// <summary>
    /// Set only by the copy constructor; the other constructors leave it at 0.
    /// </summary>
    public int Circle;
    /// <summary>
    /// Info takes the direction from the order of the three points, not from this field.
    /// </summary>
    public Arc_Dir ArcDir;

    #endregion

    #region 构造

    /// <summary>
    /// Creates three separate point objects, so the point fields are not null after construction.
    /// </summary>
    public Arc1Contour()
    {
        StartPoint = new PointContour();
        EndPoint = new PointContour();
        MidPoint = new PointContour();
    }

    /// <summary>
    /// The three points are copied by coordinates into new PointContour objects. This lets
    /// BeginDrawing pass one shared buffer for all three and still get independent points. Circle
    /// stays 0.
    /// </summary>
    public Arc1Contour(PointContour StartPoint, PointContour MidPoint, PointContour EndPoint, ArcType Type, Arc_Dir ArcDir = Arc_Dir.顺时针)
    {
        this.StartPoint = new PointContour();
        this.EndPoint = new PointContour();
        this.MidPoint = new PointContour();
        this.Type = Type;
        this.ArcDir = ArcDir;
        this.StartPoint.X = StartPoint.X;
        this.StartPoint.Y = StartPoint.Y;
        this.MidPoint.X = MidPoint.X;
        this.MidPoint.Y = MidPoint.Y;
        this.EndPoint.X = EndPoint.X;
        this.EndPoint.Y = EndPoint.Y;
    }

    //Copy Constructor
    public Arc1Contour(Arc1Contour Arc)
    {
        // Deep copy: Clone relies on this, so a clone shares no point objects with its source.
        StartPoint = new PointContour();
        EndPoint = new PointContour();
        MidPoint = new PointContour();
        Type = Arc.Type;
        ArcDir = Arc.ArcDir;
        Circle = Arc.Circle;
        StartPoint.X = Arc.StartPoint.X;
        StartPoint.Y = Arc.StartPoint.Y;
        MidPoint.X = Arc.MidPoint.X;
        MidPoint.Y = Arc.MidPoint.Y;
        EndPoint.X = Arc.EndPoint.X;
        EndPoint.Y = Arc.EndPoint.Y;
    }

    #endregion

    #region 信息

    /// <summary>
    /// Result of CalculateCircleProperties, with angles in degrees. For collinear points Info
    /// returns default(ArcInfo): a null center, all numbers zero and IsClockwise false.
    /// </summary>
    public struct ArcInfo
    {
        public PointContour center;
        public float radius;
        public float arcLength;
        public float startAng;
        public float sweepAngle;
        public bool IsClockwise;

        public ArcInfo(
            PointContour center,
            float radius,
            float arcLength,
            float startAng,
            float sweepAngle,
            bool IsClockwise)
        {
            this.center = center;
            this.radius = radius;
            this.arcLength = arcLength;
            this.startAng = startAng;
            this.sweepAngle = sweepAngle;
            this.IsClockwise = IsClockwise;
        }
    }

    /// <summary>
    /// Recomputed from the three points on every read and never cached, so it reflects any point
    /// moved since the last read.
    /// </summary>
    public ArcInfo Info
    {
        get
        {
            var rst = CalculateCircleProperties(StartPoint, MidPoint, EndPoint, out var center, out var radius, out var arcLength, out var startAng, out var sweepAngle,out var IsClockwise);
            return rst ? new ArcInfo(center, radius, arcLength, startAng, sweepAngle, IsClockwise) : new ArcInfo();
        }
    }

    /// <summary>
    /// Goes through Info, so it is 0 for collinear points, including a fresh arc whose three points
    /// coincide.
    /// </summary>
    public float Length
    {
        get => Info.arcLength;
    }

    #endregion

    #region 方法

    public override void Move(float dx, float dy)
    {
        StartPoint.X += dx;
        StartPoint.Y += dy;
        MidPoint.X += dx;
        MidPoint.Y += dy;
        EndPoint.X += dx;
        EndPoint.Y += dy;
    }

    /// <summary>
    /// Translates all three points so that StartPoint lands on (dx, dy) and the others keep their
    /// offsets to it. Example: start (10,10), mid (20,15) and MoveTo(0,0) give Dx = -10, Dy = -10
    /// and mid (10,5).
    /// </summary>
    public override void MoveTo(float dx, float dy)
    {
        float Dx, Dy;
        Dx = Dy = 0;

        Dx = dx - StartPoint.X;
        Dy = dy - StartPoint.Y;

        StartPoint.X += Dx;
        StartPoint.Y += Dy;
        MidPoint.X += Dx;
        MidPoint.Y += Dy;
        EndPoint.X += Dx;
        EndPoint.Y += Dy;
    }

    public override object Clone()
    {
        return new Arc1Contour(this);
    }

    /// <summary>
    /// Returns a fixed display label, not the coordinates.
    /// </summary>
    public override string ToString()
    {
        return "3点圆弧";
    }

    #endregion

    #region 帮助方法

    /// <summary>
    /// Starts a new arc only when an image is shown and no drawing is in progress (Roi.isDirty
    /// false), so a second press cannot add a second arc. The new item is then addressed as
    /// Items[Count - 1], so Add must append it.
    /// </summary>
    internal static void BeginDrawing(ImageBox imageBox)
    {
        if (imageBox.Image != null)
            if (!imageBox.Roi.isDirty)
            {
                var m = imageBox.ImagePosition;
                imageBox.Roi.pointBuffer.X = m.X;
                imageBox.Roi.pointBuffer.Y = m.Y;
                Arc1Contour r = new(imageBox.Roi.pointBuffer, imageBox.Roi.pointBuffer, imageBox.Roi.pointBuffer, ArcType.Center, Arc_Dir.逆时针);
                imageBox.Roi.Add(r);
                imageBox.Roi.Items[imageBox.Roi.Count - 1].EditObj.color = imageBox.Roi.DefaultColor;
                imageBox.Roi.Items[imageBox.Roi.Count - 1].isDirty = true;
                imageBox.Roi.isDirty = true;
            }
    }

    /// <summary>
    /// Loads pointBuffer with the position of the handle held in EditObj.Index. For Center it uses
    /// StartPoint, the point that MoveTo in MoveHandle anchors to the mouse. None leaves
    /// pointBuffer unchanged.
    /// </summary>
    internal static void SetRoiToHandle(ImageBox imageBox, int Index)
    {
        var draw = (Arc1Contour)imageBox.Roi.Items[Index].EditObj.obj;
        switch ((PosType)(imageBox.Roi.Items[Index].EditObj.Index))
        {
            case PosType.Start:
                {
                    imageBox.Roi.pointBuffer.X = draw.StartPoint.X;
                    imageBox.Roi.pointBuffer.Y = draw.StartPoint.Y;
                }
                break;
            case PosType.Mid:
                {
                    imageBox.Roi.pointBuffer.X = draw.MidPoint.X;
                    imageBox.Roi.pointBuffer.Y = draw.MidPoint.Y;
                }
                break;
            case PosType.End:
                {
                    imageBox.Roi.pointBuffer.X = draw.EndPoint.X;
                    imageBox.Roi.pointBuffer.Y = draw.EndPoint.Y;
                }
                break;
            case PosType.Center:
                {
                    imageBox.Roi.pointBuffer.X = draw.StartPoint.X;
                    imageBox.Roi.pointBuffer.Y = draw.StartPoint.Y;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Finishes the arc begun by BeginDrawing, which is the last item. A click with no drag leaves
    /// start and end equal, with mid on them as well, so that degenerate arc is removed. The test
    /// uses exact float equality.
    /// </summary>
    internal static void EndDrawing(ImageBox imageBox)
    {
        if (imageBox.Image != null)
            if (imageBox.Roi.isDirty)
            {
                imageBox.Roi.Items[imageBox.Roi.Count - 1].isDirty = false;
                var rect = (Arc1Contour)imageBox.Roi.Items[imageBox.Roi.Count - 1].Shape;
                if (rect.StartPoint.X == rect.EndPoint.X && rect.StartPoint.Y == rect.EndPoint.Y)
                    imageBox.Roi.Items.RemoveAt(imageBox.Roi.Count - 1);
                imageBox.Roi.isDirty = false;
            }
    }

    /// <summary>
    /// Acts on the first dirty item only, and stops there even when that item is not an Arc1
    /// contour. The mid point is put halfway along the straight chord, so the three points lie on
    /// one line until the Mid handle is dragged.
    /// </summary>
    internal static void DragEndPoint(ImageBox imageBox)
    {
        for (var i = 0; i < imageBox.Roi.Count; i++)
            if (imageBox.Roi.Items[i].isDirty)
            {
                if (imageBox.Roi.Items[i].Type == Contour.ContourType.Arc1)
                {
                    var arccontour = (Arc1Contour)imageBox.Roi.Items[i].EditObj.obj;
                    var pt = imageBox.ImagePosition;
                    arccontour.EndPoint.X = pt.X;
                    arccontour.EndPoint.Y = pt.Y;
                    arccontour.MidPoint.X = (arccontour.EndPoint.X + arccontour.StartPoint.X) / 2;
                    arccontour.MidPoint.Y = (arccontour.EndPoint.Y + arccontour.StartPoint.Y) / 2;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[i], Contour.ContoursChangedAction.Change);
                }
                break;
            }
    }

    /// <summary>
    /// Start, Mid and End each move one point to the mouse and reshape the arc. Center translates
    /// the whole arc through MoveTo, so its start point follows the mouse. None does nothing and
    /// raises no event.
    /// </summary>
    internal static void MoveHandle(ImageBox imageBox,int Index)
    {
        
            var shape = (Arc1Contour)imageBox.Roi.Items[Index].EditObj.obj;
            var pt = imageBox.ImagePosition;
            var mousePoint = new PointContour(pt.X, pt.Y, PointContour.PointSymbolType.Cross);
            var handle = (PosType)imageBox.Roi.Items[Index].EditObj.Index;
            switch (handle)
            {
                case PosType.Start:
                    shape.StartPoint.X = mousePoint.X;
                    shape.StartPoint.Y = mousePoint.Y;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                case PosType.Mid:
                    shape.MidPoint.X = mousePoint.X;
                    shape.MidPoint.Y = mousePoint.Y;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                case PosType.End:
                    shape.EndPoint.X = mousePoint.X;
                    shape.EndPoint.Y = mousePoint.Y;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                case PosType.Center:
                    imageBox.Roi.Items[Index].Shape.MoveTo(mousePoint.X, mousePoint.Y);
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                default:
                    break;
            }
        
    }

    /// <summary>
    /// Stores the hit handle in EditObj.Index so that later calls to MoveHandle and SetRoiToHandle act on
    /// the same handle.
    /// </summary>
    internal static bool SetHoverCursor(ImageBox imageBox, int Index, PointF mousePos, ref bool isChanged)
    {
        imageBox.Roi.Items[Index].EditObj.Index = imageBox.Roi.HitTestContour(Index, mousePos);
        // isChanged is only ever set to true here, never cleared, so the caller must reset it
        // between checks.
        switch ((PosType)(imageBox.Roi.Items[Index].EditObj.Index))
        {
            case PosType.Start:
            case PosType.Mid:
            case PosType.End:
                imageBox.Cursor = Cursors.Cross;
                isChanged = true;
                break;
            case PosType.Center:
                imageBox.Cursor = Cursors.SizeAll;
                isChanged = true;
                break;
            default:
                break;
        }
        // The result depends only on whether the item is editable, not on whether a handle was
        // hit.
        return imageBox.Roi.Items[Index].IsEditable();
    }



    /// <summary>
    /// Returns the point reached by walking pointDistance along the circle of the given radius
    /// about centerPoint, starting from startPoint. The angle in radians is pointDistance / radius,
    /// for example 5 / 10 = 0.5 rad, about 28.6°. Radius must be non-zero, and startPoint must
    /// differ from centerPoint because the start vector is normalized. The rotated unit vector is
    /// scaled by radius, so the result lies on that circle even if startPoint does not.
    /// </summary>
    public static PointContour CalculatePointOnArc(PointContour startPoint, PointContour centerPoint,float radius, bool IsClockwise, float pointDistance)
    {
        var startVect = (startPoint - centerPoint).ToVector3;
        startVect = System.Numerics.Vector3.Normalize(startVect);
        // 查找另一个垂直于起始向量和起始向量之间的平面的向量
        System.Numerics.Vector3 perpendicularVect;
        // The axis is the start vector crossed with the X or Y unit axis, whichever its larger
        // component is not along. That unit axis is negated when the larger component is negative.
        if (Math.Abs(startVect.X) > Math.Abs(startVect.Y))
        {
            if (startVect.X < 0)
            {
                perpendicularVect = System.Numerics.Vector3.Cross(-System.Numerics.Vector3.UnitY, startVect);
            }
            else
            {
                perpendicularVect = System.Numerics.Vector3.Cross(System.Numerics.Vector3.UnitY, startVect);
            }
        }
        else
        {
            if (startVect.Y < 0)
            {
                perpendicularVect = System.Numerics.Vector3.Cross(-System.Numerics.Vector3.UnitX, startVect);
            }
            else
            {
                perpendicularVect = System.Numerics.Vector3.Cross(System.Numerics.Vector3.UnitX, startVect);

            }
        }

        // The fallback applies when the first axis came out almost parallel to the start vector.
        if (perpendicularVect.LengthSquared() < 1e-7f)
        {
            // 如果垂直向量太小，使用备用方案
            perpendicularVect = System.Numerics.Vector3.Cross(System.Numerics.Vector3.UnitZ, startVect);
        }

        // 再次归一化垂直向量
        perpendicularVect = System.Numerics.Vector3.Normalize(perpendicularVect);

        // 计算弧长所对应的旋转角度
        double rotationAngle = pointDistance / radius;  
       
        // 确保叉乘所产生的轴方向一致
        if (Math.Abs(perpendicularVect.X) > 0.9f && perpendicularVect.X < 0)
        {
            // The branches above can yield an axis pointing along a negative direction. Negating
            // the angle then turns the rotation the same way as about the positive axis, so the
            // direction of travel does not depend on which branch picked the axis.
            rotationAngle = -rotationAngle;
        }
        else if (Math.Abs(perpendicularVect.Y) > 0.9f && perpendicularVect.Y < 0)
        {
            rotationAngle = -rotationAngle;
        }
        else if (Math.Abs(perpendicularVect.Z) > 0.9f && perpendicularVect.Z < 0)
        {
            rotationAngle = -rotationAngle;
        }
        // 顺逆时针方向调整
        if (!IsClockwise)
        {
            // Clockwise keeps the angle as computed; otherwise the walk goes the other way round
            // the circle.
            rotationAngle = -rotationAngle;
        }
        // 建立垂直平面向量构建的旋转四元数
        var rotationQuaternion = System.Numerics.Quaternion.CreateFromAxisAngle(perpendicularVect, (float)rotationAngle);

        var rotatedVect = System.Numerics.Vector3.Transform(startVect, rotationQuaternion);
        var computedPoint = centerPoint.ToVector3 + rotatedVect * radius;
       
        // Only X and Y are returned; the Z of the computed point is dropped.
        return new PointContour(computedPoint.X, computedPoint.Y, PointContour.PointSymbolType.Cross);
    }

    /// <summary>
    /// The sweep is the sum of the unsigned angles A→B and B→C, so it is always between 0 and 360.
    /// The start angle is that of the end the arc leaves with growing angle: A about the centre
    /// for a clockwise arc, C otherwise.
    /// </summary>
    public static bool CalculateCircleProperties(PointContour A, PointContour B, PointContour C, out PointContour center, out float radius, out float arcLength,out float startAng,out float sweepAngle, out bool IsClockwise)
    {
        // Collinear points, including repeated points, have no circle and take the false branch.
        if (GetCenterOfCircle(A, B, C, out radius, out center))
        {
            IsClockwise = IsPointsArcDirectionClockwise(A, B, C);
            // The sweep runs along the arc from A through B to C: with growing angle when
            // clockwise, else with falling angle. Example: A at 270° and C at 225° clockwise give
            // 315°, and with radius 10 the arc length is about 55.0.
            sweepAngle = (CalculateAngle(C - center) - CalculateAngle(A - center)) * (IsClockwise ? 1 : -1);
            if (sweepAngle < 0)
                sweepAngle += 360;
            // Converts degrees to radians and multiplies by radius: a 90° sweep on radius 10 gives
            // about 15.71.
            arcLength = sweepAngle * (float)(Math.PI / 180) * radius;
            startAng = CalculateAngle((IsClockwise ? A : C) - center);
            return true;
        }
        // GetCenterOfCircle has already set center to null and radius to 0 on this path.
        arcLength = 0f;
        startAng = 0f;
        sweepAngle = 0f;
        IsClockwise = false;
        return false;
    }

    /// <summary>
    /// Angle of the vector from the origin to point, in degrees from the positive X axis and
    /// shifted into [0, 360). For (0, -1), Atan2 gives -90 and 270 is returned; (0, 0) gives 0.
    /// </summary>
    public static float CalculateAngle(PointContour point)
    {
        var angle = Math.Atan2(point.Y, point.X) * 180 / Math.PI;
        // Atan2返回的角度在-π到π之间，需要转换为0到2π  
        if (angle < 0)
        {
            angle += 360;
        }
        return (float)angle;
    }

    /// <summary>
    /// Finds the circle through A, B and C by solving three plane equations in closed form. These
    /// are the plane holding the points (a, b, c, d) and the perpendicular bisector planes of AB
    /// (f, g, h, o) and AC (p, q, r, s). With every z at 0, a, b and d are 0 and c is twice the
    /// signed triangle area, so the shared denominator reduces to c * (f * q - p * g). Example:
    /// A(0,0), B(1,1), C(2,0) give c = -2, denominator 16, center (1, 0) and radius 1.
    /// </summary>
    public static bool GetCenterOfCircle(PointContour A, PointContour B, PointContour C, out float radius, out PointContour center)
    {
        // The collinearity test requires an exact zero, so nearly collinear points pass and give a
        // distant centre with a very large radius.
        if (!ArePointsCollinear(A, B, C, 0))
        {
            var x1 = A.X;
            var y1 = A.Y;
            var z1 = (float)0;

            var x2 = B.X;
            var y2 = B.Y;
            var z2 = (float)0;

            var x3 = C.X;
            var y3 = C.Y;
            var z3 = (float)0;

             
            
            var a = y1 * z2 - y2 * z1 - y1 * z3 + y3 * z1 + y2 * z3 - y3 * z2;
            var b = -(x1 * z2 - x2 * z1 - x1 * z3 + x3 * z1 + x2 * z3 - x3 * z2);
            var c = x1 * y2 - x2 * y1 - x1 * y3 + x3 * y1 + x2 * y3 - x3 * y2;

            var d = -(x1 * y2 * z3 - x1 * y3 * z2 - x2 * y1 * z3 + x2 * y3 * z1 + x3 * y1 * z2 - x3 * y2 * z1);

            var f = 2 * (x2 - x1);
            var g = 2 * (y2 - y1);
            var h = 2 * (z2 - z1);

 

            var o = x1 * x1 + y1 * y1 + z1 * z1 - x2 * x2 - y2 * y2 - z2 * z2;

            var p = 2 * (x3 - x1);
            var q = 2 * (y3 - y1);
            var r = 2 * (z3 - z1);

 

            var s = x1 * x1 + y1 * y1 + z1 * z1 - x3 * x3 - y3 * y3 - z3 * z3;
 

            var x = -(b * h * s - b * r * o - g * c * s + g * r * d + q * c * o - q * h * d) / (a * g * r - a * q * h - f * b * r + f * q * c + p * b * h - p * g * c);
            var y = (a * h * s - a * r * o - f * c * s + f * r * d + p * c * o - p * h * d) / (a * g * r - a * q * h - f * b * r + f * q * c + p * b * h - p * g * c);

            center = new PointContour(x, y, PointContour.PointSymbolType.Cross);
            // Radius is measured from A; B and C lie at the same distance up to rounding.
            radius = (float)(A - center).ToVector3D.Length;
            return true;
        }
        else
        {
            radius = 0f;
            center = null;
            return false;
        }
            
    }

    /// <summary>
    /// The length of AB × AC is twice the triangle's area. With MinCross &lt;= 0 the points count
    /// as collinear only if it is exactly zero; otherwise it must be shorter than MinCross.
    /// Example: (0,0), (1,1), (2,2) give AB (1,1), AC (2,2) and length 0; coincident points also
    /// count as collinear.
    /// </summary>
    public static bool ArePointsCollinear(PointContour A, PointContour B, PointContour C,double MinCross)
    {
        var AB = B - A;
        var AC = C - A;
        var CrossRst = System.Windows.Media.Media3D.Vector3D.CrossProduct(AB.ToVector3D, AC.ToVector3D);
        if (MinCross <= 0)
            return CrossRst.Length == 0;
        else
            return CrossRst.Length < MinCross;
    }
    /// <summary>
    /// Unsigned angle in radians, 0 to π, from the normalized dot product; a zero-length vector
    /// makes the result NaN.
    /// </summary>
    public static float AngleBetweenVectors(PointContour v1, PointContour v2)
    {
        var dotProduct = v1.X * v2.X + v1.Y * v2.Y;
        var magnitudeV1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);
        var magnitudeV2 = Math.Sqrt(v2.X * v2.X + v2.Y * v2.Y);
        return (float)Math.Acos(dotProduct / (magnitudeV1 * magnitudeV2)); // 使用反余弦函数得到角度  

    }

    /// <summary>
    /// True when the Z of AB × BC and of BC × CA are both positive. For any three points these two
    /// Z values are equal, each twice the signed area, so the test is the sign of the turn A → B →
    /// C and collinear or repeated points give false. Example: A(2,0), B(1,1), C(0,0) give 2 for
    /// both, so true; CalculateCircleProperties then sweeps with growing angle from A at 0° through
    /// B at 90° to C at 180°.
    /// </summary>
    public static bool IsPointsArcDirectionClockwise(PointContour A, PointContour B, PointContour C)
    {
        var AB = B - A;
        var BC = C - B;
        System.Windows.Media.Media3D.Vector3D AxB = System.Windows.Media.Media3D.Vector3D.CrossProduct(AB.ToVector3D, BC.ToVector3D);
        var CA = A - C;
        var CxB = System.Windows.Media.Media3D.Vector3D.CrossProduct(BC.ToVector3D, CA.ToVector3D);
        return AxB.Z > 0 && CxB.Z > 0;
    }

    #endregion
}
