/*
 * Models an arc as a centre, a radius, and a start and sweep angle in degrees, and lets an
 * ImageBox draw and edit it. BeginDrawing adds a zero-radius half circle at the press position,
 * and DragRadius sets the radius from the mouse on the first dirty item. EndDrawing clears the
 * dirty flags and removes the arc if its radius or sweep is still 0. Editing uses the handle index
 * SetHoverCursor stores in EditObj.Index: SetRoiToHandle turns it into a point in pointBuffer, and
 * MoveHandle moves the centre or an end. Moving an end changes the radius and sweep while the
 * opposite end keeps its angle.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Emgu.CV.UI.ROI;

namespace Emgu.CV.UI.Overlay;

[Serializable]
public sealed class ArcContour : Shape
{
    #region 枚举

    /// <summary>
    /// The integer values are the handle indices held in EditObj.Index: None 0, Center 1, Start 2,
    /// End 3. They differ from Arc1Contour's handle numbering.
    /// </summary>
    public enum PosType
    {
        None,
        Center,
        Start,
        End
    }

    #endregion

    //构造方法
    public ArcContour()
    {
        Center = new PointContour();
        SweepAngle = 0;
        StartAngle = 0;
        Radius = 0;
        Center.X = 0;
        Center.Y = 0;
    }

    //Constructor with angles in degrees
    public ArcContour(PointContour center, float radius, float startAngle, float sweepAngle)
    {
        // Copies the centre by coordinates into a new point, so the caller's object, such as the
        // shared pointBuffer, is not kept.
        Center = new PointContour();
        SweepAngle = sweepAngle;
        StartAngle = startAngle;
        Radius = radius;
        Center.X = center.X;
        Center.Y = center.Y;
    }

    //Copy Constructor
    public ArcContour(ArcContour Arc)
    {
        Center = new PointContour();
        SweepAngle = Arc.SweepAngle;
        StartAngle = Arc.StartAngle;
        Radius = Arc.Radius;
        Center.X = Arc.Center.X;
        Center.Y = Arc.Center.Y;
    }

    #region 属性

    /// <summary>
    /// In degrees; it can become negative through MoveHandle, putting the end at a smaller angle
    /// than StartAngle.
    /// </summary>
    public float SweepAngle;
    public float StartAngle;
    public float Radius;
    public PointContour Center;

    #endregion

    #region 信息属性

    /// <summary>
    /// Circumference times the swept fraction: radius 10 and sweep 90 give about 15.71; a negative
    /// sweep gives a negative length.
    /// </summary>
    public float Length
    {
        get => (float)(Radius * 2 * Math.PI * SweepAngle / 360);
    }

    #endregion

    #region 方法

    public override void Move(float dx, float dy)
    {
        Center.X += dx;
        Center.Y += dy;
    }

    /// <summary>
    /// Places the centre at (dx, dy) directly: the arguments are a position, not an offset.
    /// </summary>
    public override void MoveTo(float dx, float dy)
    {
        Center.X = dx;
        Center.Y = dy;
    }

    public override object Clone()
    {
        return new ArcContour(this);
    }

    public override string ToString()
    {
        return "圆弧";
    }

    #endregion

    #region 帮助方法

    /// <summary>
    /// Starts a new arc only when an image is shown and no drawing is in progress. The arc starts
    /// with radius 0 and a 180° sweep from angle 0, so dragging the radius alone shapes a half
    /// circle.
    /// </summary>
    internal static void BeginDrawing(ImageBox imageBox)
    {
        if (imageBox.Image != null)
            if (!imageBox.Roi.isDirty)
            {
                var m = imageBox.ImagePosition;
                imageBox.Roi.pointBuffer.X = m.X;
                imageBox.Roi.pointBuffer.Y = m.Y;
                var r = new ArcContour(imageBox.Roi.pointBuffer, 0, 0, 180);
                imageBox.Roi.Add(r);
                imageBox.Roi.Items[imageBox.Roi.Count - 1].EditObj.color = imageBox.Roi.DefaultColor;
                imageBox.Roi.Items[imageBox.Roi.Count - 1].isDirty = true;
                imageBox.Roi.isDirty = true;
            }
    }

    /// <summary>
    /// Start and End lie on the circle at StartAngle and StartAngle + SweepAngle, converted to
    /// radians by dividing by 180/π. Example: centre (0,0), radius 10, start 0 and sweep 90 put
    /// Start at (10,0) and End at about (0,10). Center, None and any other index give the centre.
    /// </summary>
    internal static void SetRoiToHandle(ImageBox imageBox, int Index)
    {
        var draw = (ArcContour)imageBox.Roi.Items[Index].EditObj.obj;
        switch ((PosType)(imageBox.Roi.Items[Index].EditObj.Index))
        {
            case PosType.Start:
                {
                    imageBox.Roi.pointBuffer.X = draw.Center.X + draw.Radius * (float)Math.Cos(draw.StartAngle / (180 / Math.PI));
                    imageBox.Roi.pointBuffer.Y = draw.Center.Y + draw.Radius * (float)Math.Sin(draw.StartAngle / (180 / Math.PI));
                }
                break;
            case PosType.End:
                {
                    imageBox.Roi.pointBuffer.X = draw.Center.X + draw.Radius * (float)Math.Cos((draw.StartAngle + draw.SweepAngle) / (180 / Math.PI));
                    imageBox.Roi.pointBuffer.Y = draw.Center.Y + draw.Radius * (float)Math.Sin((draw.StartAngle + draw.SweepAngle) / (180 / Math.PI));
                }
                break;
            default:
                {
                    imageBox.Roi.pointBuffer.X = draw.Center.X;
                    imageBox.Roi.pointBuffer.Y = draw.Center.Y;
                }
                break;
        }
    }

    /// <summary>
    /// Removes the arc just drawn if its radius never left 0 or its sweep is 0.
    /// </summary>
    internal static void EndDrawing(ImageBox imageBox)
    {
        if (imageBox.Image != null)
            if (imageBox.Roi.isDirty)
            {
                imageBox.Roi.Items[imageBox.Roi.Count - 1].isDirty = false;
                var arc = (ArcContour)imageBox.Roi.Items[imageBox.Roi.Count - 1].Shape;
                if (arc.Radius == 0 || arc.SweepAngle == 0)
                    imageBox.Roi.Items.RemoveAt(imageBox.Roi.Count - 1);
                imageBox.Roi.isDirty = false;
            }
    }

    /// <summary>
    /// Handles only the first dirty item and stops there whatever its type; the radius is the
    /// distance from the centre to the mouse.
    /// </summary>
    internal static void DragRadius(ImageBox imageBox)
    {
        for (var i = 0; i < imageBox.Roi.Count; i++)
            if (imageBox.Roi.Items[i].isDirty)
            {
                if (imageBox.Roi.Items[i].Type == Contour.ContourType.Arc)
                {
                    var arccontour = (ArcContour)imageBox.Roi.Items[i].EditObj.obj;
                    var pt = imageBox.ImagePosition;
                    var drp = new PointContour(pt.X, pt.Y, PointContour.PointSymbolType.Cross);
                    arccontour.Radius = (float)Main.GetDistance(drp, arccontour.Center);
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[i], Contour.ContoursChangedAction.Change);
                }
                break;
            }
    }

    internal static void MoveHandle(ImageBox imageBox,int Index)
    {
        
            var shape = (ArcContour)imageBox.Roi.Items[Index].EditObj.obj;
            var pt = imageBox.ImagePosition;
            var mousePoint = new PointContour(pt.X, pt.Y, PointContour.PointSymbolType.Cross);
            var handle = (PosType)imageBox.Roi.Items[Index].EditObj.Index;
            switch (handle)
            {
                case PosType.Center:
                    shape.Center.X = mousePoint.X;
                    shape.Center.Y = mousePoint.Y;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                case PosType.Start:
                    shape.Radius = (float)Main.GetDistance(shape.Center, mousePoint);
                    var Start_angle = Main.Angle(new PointContour{X = mousePoint.X - shape.Center.X,Y = mousePoint.Y - shape.Center.Y}) * 180/Math.PI;
                    // The sweep loses whatever the start angle gains, so the end stays at the same
                    // angle. A change of 180° or more is wrapped by 360 to take the short way.
                    // Example: StartAngle 350 and a new angle of 10 give -340, wrapped to 20, so
                    // the sweep drops by 20.
                    if (Math.Abs(Start_angle - shape.StartAngle) < 180)
                        shape.SweepAngle -= (float)(Start_angle - shape.StartAngle);
                    else
                        shape.SweepAngle -= (float)(Start_angle - shape.StartAngle - Math.Sign(Start_angle - shape.StartAngle) * 360);
                    // C# % keeps the sign of the left operand, so the sweep stays between -360 and
                    // 360 without changing sign.
                    shape.SweepAngle = shape.SweepAngle % 360;
                    shape.StartAngle = (float)Start_angle;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                case PosType.End:
                    shape.Radius = (float)Main.GetDistance(shape.Center, mousePoint);
                    var End_angle = Main.Angle(new PointContour{X = mousePoint.X - shape.Center.X, Y = mousePoint.Y - shape.Center.Y}) * 180 / Math.PI;
                    // The difference between the mouse angle and the current end angle is wrapped
                    // below to the short way and added to the sweep; StartAngle is left unchanged.
                    // Example: start 0 and sweep 90 with the mouse at 100° add 10. Start 0 and
                    // sweep 10 with the mouse at 350° give 340, wrapped to -20, for a sweep of
                    // -10.
                    End_angle -= (shape.StartAngle + shape.SweepAngle) % 360;
                    if (Math.Abs(End_angle) < 180)
                        shape.SweepAngle += (float)End_angle;
                    else if (End_angle > 0)
                        shape.SweepAngle += (float)(End_angle - 360);
                    else
                        shape.SweepAngle += (float)(End_angle + 360);
                    shape.SweepAngle = shape.SweepAngle % 360;
                    imageBox.RaiseRoiChanged(imageBox.Roi.Items[Index], Contour.ContoursChangedAction.Change);
                    break;
                default:
                    break;
            }
        
    }

    /// <summary>
    /// Stores the hit handle in EditObj.Index for MoveHandle and SetRoiToHandle. isChanged is only
    /// ever set to true, and the return value is just the item's editability.
    /// </summary>
    internal static bool SetHoverCursor(ImageBox imageBox, int Index, PointF mousePos, ref bool isChanged)
    {
        imageBox.Roi.Items[Index].EditObj.Index = imageBox.Roi.HitTestContour(Index, mousePos);
        switch ((PosType)(imageBox.Roi.Items[Index].EditObj.Index))
        {
            case PosType.Center:
                imageBox.Cursor = Cursors.SizeAll;
                isChanged = true;
                break;
            case PosType.Start:
            case PosType.End:
                imageBox.Cursor = Cursors.Cross;
                isChanged = true;
                break;
            default:
                break;
        }
        return imageBox.Roi.Items[Index].IsEditable();
    }

    #endregion
}
