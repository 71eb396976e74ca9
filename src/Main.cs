/*
 * Plane-geometry helpers for points, lines, three-point arcs and ellipses inscribed in rectangles,
 * a reader that turns one Mat element into a channel scalar, and a reflection wrapper that stores
 * a method with its parameters so it can be invoked or printed as C# or Visual Basic call text.
 * GetCenter finds an arc's center, then calls Get_Arc_Dir and Angle to fill in direction, radius,
 * angles and length. RenderIntensityForMat reads the raw bytes of one element and reinterprets
 * them for the Mat's depth. Operation keeps generic type arguments at the front of its parameter
 * array, and both InvokeMethod and ToCode split that array at the generic-argument count.
 */
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using System.Reflection;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI;


namespace Emgu.CV.UI
{
    /// <summary>
    /// Has no fields, so every result depends only on the arguments passed in.
    /// </summary>
    public static class Main
    {
        #region 基本运算/坐标变换

        // 获取两点的距离
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double GetDistance(PointContour p1, PointContour p2)
        {
            // Plain Euclidean distance; for example, (0,0) and (3,4) give 5.
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }
        /// <summary>
        /// Same formula as the PointContour overload, for PointF inputs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double GetDistance(PointF p1, PointF p2)
        {
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }
        /// <summary>
        /// Same formula again, for one PointContour and one PointF.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double GetDistance(PointContour p1, PointF p2)
        {
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }

        /// <summary>
        /// 根据3个点(p1、p2、p3）的坐标求出圆弧的圆心、方向、半径、角度和长度。
        /// 三点共线或无法确定圆心时返回false。
        /// 返回计算是否成功，Out为返回的圆弧
        /// </summary>
        /// <param name="p1">起始点</param>
        /// <param name="p2">过渡点</param>
        /// <param name="p3">终点</param>
        /// <param name="Out">输出圆弧结构</param>
        /// <returns>计算是否成功</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetCenter(PointContour p1, PointContour p2, PointContour p3, ref ArcPass Out)
        {
            PointContour C1 = new PointContour();
            PointContour C2 = new PointContour();
            float A1, A2;  //取得2条相交线的斜率
            float chordLength;

            chordLength = (float)GetDistance(p1, p3);
            // Allocates Center only when it is missing; an existing Center object is reused and
            // its coordinates overwritten.
            if (Out.Center == null) Out.Center = new PointContour();
            // C1 and C2 are the midpoints of chords p1p2 and p2p3; the center lies where the
            // perpendicular bisectors through them cross.
            C1.X = (p1.X + p2.X) / 2; //返回中心点C1
            C1.Y = (p1.Y + p2.Y) / 2;
            C2.X = (p2.X + p3.X) / 2;  //返回中心点C2
            C2.Y = (p2.Y + p3.Y) / 2;
            // Scaling by 1e6 and rounding treats Y differences smaller than about 5e-7 as zero.
            // When p1 and p2 share Y, chord p1p2 is horizontal, so its bisector is the vertical
            // line x = C1.X.
            if (Math.Round((p2.Y - p1.Y) * 1000000f) == 0) //处理存在斜率为0的情况下，重置A值，和Xo、Yo。
            {
                //直线平行X轴
                if (Math.Round((p3.Y - p2.Y) * 1000000f) == 0) //判定Y重合,返回false
                    return false;
                // The slope of the bisector is the negative reciprocal of the chord slope: -dx/dy.
                A2 = (-1 * (p3.X - p2.X)) / (p3.Y - p2.Y);
                Out.Center.X = C1.X; //Xo
                // Example: p1(0,0), p2(2,0), p3(2,2) give C1(1,0), C2(2,1) and A2 = 0, so the
                // center is (1, 0*(1-2)+1) = (1,1).
                Out.Center.Y = (A2 * (Out.Center.X - C2.X)) + C2.Y; //Yo
                // Continuing the example, Get_Arc_Dir returns 顺时针 for these points.
                Out.Arc_Dir = Get_Arc_Dir(p1, p2, p3, Out.Center); //获取弧线方向
                // Radius is measured from the center to p1; continuing the example, it is sqrt(2),
                // about 1.414.
                Out.R = (float)Math.Sqrt(Math.Pow(p1.X - Out.Center.X, 2) + Math.Pow(p1.Y - Out.Center.Y, 2));
                // Start and end angles are in degrees in [0,360) because Angle returns [0,2π); in
                // the example, p1 gives 225 and p3 gives 45.
                Out.StartAngle = (float)((Angle(Out.Center, p1)) * 180 / Math.PI);
                Out.EndAngle = (float)((Angle(Out.Center, p3)) * 180 / Math.PI);
                Out.CenterAngle = (float)((Math.Asin(chordLength / 2 / Out.R)) * 2 * 180 / Math.PI);
                // The swept angle comes from the two angles and the direction. 顺时针 sweeps up from
                // start to end, adding 360 when start > end; in the example, 45-225+360 = 180. 逆时针
                // sweeps down and adds 360 when start <= end. Equal angles therefore give 0 for
                // 顺时针 and 360 for 逆时针.
                if (Out.Arc_Dir == Arc_Dir.顺时针)
                {
                    if (Out.StartAngle > Out.EndAngle)
                    {
                        Out.CenterAngle = Out.EndAngle - Out.StartAngle + 360;
                    }
                    else Out.CenterAngle = Out.EndAngle - Out.StartAngle;
                }
                else
                {
                    if (Out.StartAngle > Out.EndAngle)
                        Out.CenterAngle = Out.StartAngle - Out.EndAngle;
                    else Out.CenterAngle = Out.StartAngle - Out.EndAngle + 360;

                }
                //圆弧长度
                Out.ArcLength = (float)((Out.R * 2f * Math.PI * Out.CenterAngle) / 360f);

                return true;
            }
            else
            {
                // A1 is the slope of the bisector of p1p2; this is safe to divide here because
                // p1.Y and p2.Y differ.
                A1 = (-1 * (p2.X - p1.X)) / (p2.Y - p1.Y);  //得到2个样本中心点C1的倒数为斜率
                // If p2 and p3 share Y, the bisector of p2p3 is vertical, so the center X is C2.X
                // and Y comes from the line through C1.
                if (Math.Round((p3.Y - p2.Y) * 1000000f) == 0)  //示教3个样本位置，若有2个Y坐标位置相同，代表是X轴方向圆弧,计算新中心点
                {
                    Out.Center.X = C2.X;
                    Out.Center.Y = (A1 * (Out.Center.X - C1.X)) + C1.Y;//Yo;
                    Out.Arc_Dir = Get_Arc_Dir(p1, p2, p3, Out.Center); //获取弧线方向
                    Out.R = (float)Math.Sqrt(Math.Pow(p1.X - Out.Center.X, 2) + Math.Pow(p1.Y - Out.Center.Y, 2));
                    Out.StartAngle = (float)((Angle(Out.Center, p1)) * 180 / Math.PI);
                    Out.EndAngle = (float)((Angle(Out.Center, p3)) * 180 / Math.PI);
                    Out.CenterAngle = (float)((Math.Asin(chordLength / 2 / Out.R)) * 2 * 180 / Math.PI);
                    if (Out.Arc_Dir == Arc_Dir.顺时针)
                    {
                        if (Out.StartAngle > Out.EndAngle)
                        {
                            Out.CenterAngle = Out.EndAngle - Out.StartAngle + 360;
                        }
                        else Out.CenterAngle = Out.EndAngle - Out.StartAngle;
                    }
                    else
                    {
                        if (Out.StartAngle > Out.EndAngle)
                            Out.CenterAngle = Out.StartAngle - Out.EndAngle;
                        else Out.CenterAngle = Out.StartAngle - Out.EndAngle + 360;

                    }
                    //圆弧长度
                    Out.ArcLength = (float)((Out.R * 2f * Math.PI * Out.CenterAngle) / 360f);
                    return true;
                }
                // General case: both chords are non-horizontal, so both bisector slopes are
                // finite.
                A2 = (-1 * (p3.X - p2.X)) / (p3.Y - p2.Y);
                // Equal bisector slopes mean parallel bisectors, which happens when the points are
                // collinear, for example (0,0),(1,1),(2,2) with A1 = A2 = -1, or nearly collinear.
                // No intersection exists, so the method returns false.
                if (Math.Abs(A1 - A2) < 0.000001)
                    return false; //三点共线

                // Solves A1(x-C1.X)+C1.Y = A2(x-C2.X)+C2.Y for x. Example: p1(0,1), p2(1,0),
                // p3(0,-1) give A1 = 1, A2 = -1, C1(0.5,0.5), C2(0.5,-0.5), so x = (-1+0.5+0.5)/2
                // = 0 and y = 0, with radius 1.
                Out.Center.X = ((C2.Y - C1.Y) + (A1 * C1.X) - (A2 * C2.X)) / (A1 - A2); //返回的圆心点的X位置Xo = (B2 - B1) / (k1 - k2)；
                Out.Center.Y = (A1 * (Out.Center.X - C1.X) + C1.Y); //返回的圆心点的Y位置Yo=k1(Xo-C1.X)+C1.Y
                Out.Arc_Dir = Get_Arc_Dir(p1, p2, p3, Out.Center); //获取圆弧方向
                Out.R = (float)Math.Sqrt(Math.Pow(p1.X - Out.Center.X, 2) + Math.Pow(p1.Y - Out.Center.Y, 2));
                Out.StartAngle = (float)((Angle(Out.Center, p1)) * 180 / Math.PI);
                Out.EndAngle = (float)((Angle(Out.Center, p3)) * 180 / Math.PI);
                Out.CenterAngle = (float)((Math.Asin(chordLength / 2 / Out.R)) * 2 * 180 / Math.PI);
                if (Out.Arc_Dir == Arc_Dir.顺时针)
                {
                    if (Out.StartAngle > Out.EndAngle)
                    {
                        Out.CenterAngle = Out.EndAngle - Out.StartAngle + 360;
                    }
                    else Out.CenterAngle = Out.EndAngle - Out.StartAngle;
                }
                else
                {
                    if (Out.StartAngle > Out.EndAngle)
                        Out.CenterAngle = Out.StartAngle - Out.EndAngle;
                    else Out.CenterAngle = Out.StartAngle - Out.EndAngle + 360;

                }
                //圆弧长度
                Out.ArcLength = (float)((Out.R * 2f * Math.PI * Out.CenterAngle) / 360f);
                return true;
            }
        }

        /// <summary>
        /// 获取圆弧方向
        /// </summary>
        /// <param name="StartDot">起始点</param>
        /// <param name="PassDot">过渡点</param>
        /// <param name="EndDot">终点</param>
        /// <param name="CenPos">中心点</param>
        /// <returns>圆弧方向</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Arc_Dir Get_Arc_Dir(PointContour StartDot, PointContour PassDot, PointContour EndDot, PointContour CenPos)
        {
            // Moves all three points so the center is the origin, then decides which side of the
            // chord Start–End the pass point lies on, taking the chord's direction into account.
            PointContour Start = new PointContour(); PointContour Pass = new PointContour(); PointContour End = new PointContour();
            double y;
            //y=kx+b求出Startpoint和Endpoint直线方程
            Start.X = StartDot.X - CenPos.X;
            Start.Y = StartDot.Y - CenPos.Y;
            Pass.X = PassDot.X - CenPos.X;
            Pass.Y = PassDot.Y - CenPos.Y;
            End.X = EndDot.X - CenPos.X;
            End.Y = EndDot.Y - CenPos.Y;

            // y is the chord line's value at Pass.X; comparing it with Pass.Y gives the pass
            // point's side. The value is used only when Start.X and End.X differ, because the last
            // branch handles a vertical chord.
            y = (End.Y - Start.Y) / (End.X - Start.X) * Pass.X + (End.X * Start.Y - Start.X * End.Y) / (End.X - Start.X);
            // The same side gives the opposite direction when the chord runs right-to-left rather
            // than left-to-right. Example: Start(-1,-1), Pass(1,-1), End(1,1) gives y = 1 > -1
            // with Start.X < End.X, so the result is 顺时针.
            if (Start.X > End.X)
            {
                if (y > Pass.Y)
                    return Arc_Dir.逆时针;
                else                       
                    return Arc_Dir.顺时针;
            }
            else if (Start.X < End.X)
            {
                if (y > Pass.Y)
                    return Arc_Dir.顺时针;
                else
                    return Arc_Dir.逆时针;
            }
            else
            {
                // For a vertical chord, the answer depends on whether Pass is right or left of the
                // chord, flipped by whether the chord runs toward smaller or larger Y.
                if (Start.Y > End.Y)  //X重合,Start.X==End.X
                {
                    if (Pass.X > Start.X)
                        return Arc_Dir.逆时针;
                    else return Arc_Dir.顺时针;
                }
                else
                {
                    if (Pass.X > Start.X)
                        return Arc_Dir.顺时针;
                    else return Arc_Dir.逆时针;
                }
            }
        }

        /// <summary>
        /// 以p1为原点时p2的旋转角,返回值为(0-2*Math.PI,即0-2π)
		/// </summary>
        /// <param name="p1">原点</param>
        /// <param name="p2">目标点</param>
        /// <returns>弧度</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double Angle(PointContour p1, PointContour p2)
        {
            // Translates p2 so p1 is the origin, then reuses the single-point overload.
            return Angle(new PointContour { X = p2.X - p1.X, Y = p2.Y - p1.Y });
        }

        /// <summary>
        /// 返回旋转角位置（中心点为原点的(x,y)）,返回值为(0-2*Math.PI,即0-2π)
        /// </summary>
        /// <param name="p">旋转角位置 中心点为原点的(x,y)</param>
        /// <returns>弧度</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double Angle(PointContour p)
        {
            // Coincident points have no direction and are given angle 0.
            if (p.X == 0 && p.Y == 0)
                return 0;

            double angle;
            // Atan2 returns (-π, π]. Negative results are shifted up by 2π so the result falls in
            // [0, 2π); for example, (0,-1) gives -π/2, which becomes 3π/2.
            angle = Math.Atan2(p.Y, p.X);//[-Math.PI,Math.PI]
            if (angle > Math.PI * 2)
                angle -= (Math.PI * 2);
            else if (angle < 0)
                angle += (Math.PI * 2);
            return angle;
        }



        //计算点到直线的垂直距离
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double GetVerticalDistance(PointContour p, LineContour line)
        {
            // Treats the line as infinite through Start and End, so the foot point may fall
            // outside the segment. The vertical and horizontal cases are handled separately
            // because the general formula divides by the slope and by its reciprocal.
            PointContour pLine = new PointContour();
            if (line.Start.X == line.End.X) //X坐标相同,垂直线
            {
                pLine.X = line.Start.X;  //垂点
                pLine.Y = p.Y;
            }
            else if (line.Start.Y == line.End.Y) //Y坐标相同，水平线
            {
                pLine.X = p.X;  //垂点
                pLine.Y = line.Start.Y;
            }
            else
            {
                // The foot point solves y = k(x-x1)+y1 together with the perpendicular through p,
                // y - p.Y = -(x - p.X)/k, giving x = (p.Y - y1 + k*x1 + p.X/k)/(k + 1/k). Example:
                // line (0,0)-(2,2) and p(0,2) give k = 1 and foot (1,1), so the distance is
                // sqrt(2).
                float lineSlope = (line.End.Y - line.Start.Y) / (line.End.X - line.Start.X);//斜截式
                //求出垂点
                pLine.X = (p.Y - line.Start.Y + lineSlope * line.Start.X + 1 / lineSlope * p.X) / (1 / lineSlope + lineSlope);//垂点的x坐标
                pLine.Y = lineSlope * pLine.X - line.Start.X * lineSlope + line.Start.Y;//垂点的y坐标
            }

            return GetDistance(p, pLine); //求点与点的距离
        }
        //获取点到直线的垂点
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static PointContour GetVerticalPoint(PointContour p, LineContour line)
        {
            // Computes the same foot point that GetVerticalDistance measures to; the two copies of
            // the formula must be changed together.
            PointContour pLine = new PointContour();
            if (line.Start.X == line.End.X) //X坐标相同,垂直线
            {
                pLine.X = line.Start.X;  //垂点
                pLine.Y = p.Y;
            }
            else if (line.Start.Y == line.End.Y) //Y坐标相同，水平线
            {
                pLine.X = p.X;  //垂点
                pLine.Y = line.Start.Y;
            }
            else
            {
                float lineSlope = (line.End.Y - line.Start.Y) / (line.End.X - line.Start.X);
                //y = kx + b;k = (p2.Y - p1.Y) / (p2.X - p1.X); b = p1.Y - p1.X * k;
                pLine.X = (p.Y - line.Start.Y + lineSlope * line.Start.X + 1 / lineSlope * p.X) / (1 / lineSlope + lineSlope);//垂点的x坐标
                pLine.Y = lineSlope * pLine.X - line.Start.X * lineSlope + line.Start.Y;
            }

            return pLine;
        }

        //判断目标点相对直线的状态
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int SideForPointToLine(PointContour point, LineContour line)
        {
            //若该函数返回大于0，则它位于线段的右侧；若返回0，则位于直线上；若返回小于0，则位于左侧。
            //一般用于区分两个图形的左右位置。			
            return (int)((line.End.Y - line.Start.Y) * point.X + (line.Start.X - line.End.X) * point.Y + (line.End.X * line.Start.Y - line.Start.X * line.End.Y));
        }
        //根据矩形和角度返回圆弧上的点
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static PointContour GetArcPoint(RectangleContour lpRect, double angle)
        {
            // Returns the point where a ray at the given angle from the rectangle's center meets
            // the ellipse inscribed in that rectangle.
            PointContour point = new PointContour();
            double radiusX = lpRect.Width / 2f;//半径
            double radiusY = lpRect.Height / 2f;//半径

            // A zero width or height leaves no ellipse, so the top-left corner is returned with a
            // Cross symbol.
            if (radiusX == 0 || radiusY == 0)//无半径
                return new PointContour(lpRect.Left, lpRect.Top, PointContour.PointSymbolType.Cross);

            // The input angle is in degrees.
            double radian = angle * Math.PI / 180;//弧度
            double sinRadian = Math.Sin(radian);
            double cosRadian = Math.Cos(radian);

            // Polar radius of an ellipse, ab/sqrt((a·sin)²+(b·cos)²). Example: width 200, height
            // 100 and angle 90 give a = 100, b = 50 and r = 50, so the point is (Left+100,
            // Top+100).
            double radius = radiusX * radiusY / Math.Sqrt(Math.Pow(sinRadian * radiusX, 2) + Math.Pow(cosRadian * radiusY, 2));//求得该角度方向上椭圆的半径
            double x = radius * cosRadian;
            double y = radius * sinRadian;
            // X = radius(半径) * cos(radian)(弧度) + XPos
            // Y = radius(半径) * sin(radian)(弧度) + YPos
            point.X = Convert.ToInt32(lpRect.Left + radiusX + x);
            // Both coordinates are offset to the rectangle's center and rounded by
            // Convert.ToInt32, which rounds halves to even.
            point.Y = Convert.ToInt32(lpRect.Top + radiusY + y);
            return point;
        }

        #endregion

        #region Mat数据转换
        /// <summary>
        /// Returns the channel values of one Mat element as a scalar. Only the first four channels
        /// are copied; extra channels are dropped, and unused scalar slots keep their defaults.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static PixelValue RenderIntensityForMat(Mat mat, PointContour location)
        {
            Rgb32Value retVal = new Rgb32Value();
            // Mat indices are row then column, so Y comes first; fractional coordinates are
            // truncated by the int casts.
            byte[] data = mat.GetRawData(new int[] { (int)location.Y, (int)location.X }); //行列与X，Y交换顺序

            //8位无符号整数
            if (mat.Depth == DepthType.Cv8U)
            {
                // Channel i goes to slot Vi; 8-bit unsigned bytes map one-to-one with no
                // reinterpretation.
                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = data[0]; break;
                        case 1: retVal.Scalar.V1 = data[1]; break;
                        case 2: retVal.Scalar.V2 = data[2]; break;
                        case 3: retVal.Scalar.V3 = data[3]; break;
                    }
                }

                return new PixelValue(retVal);
            }

            //8位有符号整数
            else if (mat.Depth == DepthType.Cv8S)
            {
                sbyte[] destination1 = new sbyte[mat.NumberOfChannels];

                // The destination array is pinned so Marshal.Copy can write ElementSize bytes into
                // it, which is one signed byte per channel.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(destination1, System.Runtime.InteropServices.GCHandleType.Pinned);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), mat.ElementSize);
                handle.Free();

                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }

                return new PixelValue(retVal);
            }

            //16位有符号整数
            else if (mat.Depth == DepthType.Cv16S)
            {
                // For 16-bit signed data the source bytes are pinned instead, and NumberOfChannels
                // Int16 values are copied out of them.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                Int16[] destination1 = new Int16[mat.NumberOfChannels];
                System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), destination1, 0, destination1.Length);
                handle.Free();

                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }

                return new PixelValue(retVal);
            }

            //16位无符号整数
            else if (mat.Depth == DepthType.Cv16U)
            {
                UInt16[] destination1 = new UInt16[mat.NumberOfChannels];

                // ElementSize bytes fill exactly NumberOfChannels UInt16 values, two bytes each.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(destination1, System.Runtime.InteropServices.GCHandleType.Pinned);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), mat.ElementSize);
                handle.Free();

                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }

                return new PixelValue(retVal);
            }

            //32位浮点数
            else if (mat.Depth == DepthType.Cv32F)
            {
                // Reinterprets the element's bytes as one float per channel.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                float[] destination1 = new float[mat.NumberOfChannels];
                System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), destination1, 0, destination1.Length);
                handle.Free();
                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }
                return new PixelValue(retVal);
            }

            //32位有符号整数
            else if (mat.Depth == DepthType.Cv32S)
            {
                Int32[] destination1 = new Int32[mat.NumberOfChannels];
                // Pins the Int32 destination and copies the element's bytes into it, four bytes
                // per channel.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(destination1, System.Runtime.InteropServices.GCHandleType.Pinned);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), mat.ElementSize);
                handle.Free();

                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }

                return new PixelValue(retVal);
            }

            //64位浮点数
            else if (mat.Depth == DepthType.Cv64F)
            {
                // Reinterprets the element's bytes as one double per channel.
                System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                double[] destination1 = new double[mat.NumberOfChannels];
                System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), destination1, 0, destination1.Length);
                handle.Free();

                for (int i = 0; i < mat.NumberOfChannels; i++)
                {
                    switch (i)
                    {
                        case 0: retVal.Scalar.V0 = destination1[0]; break;
                        case 1: retVal.Scalar.V1 = destination1[1]; break;
                        case 2: retVal.Scalar.V2 = destination1[2]; break;
                        case 3: retVal.Scalar.V3 = destination1[3]; break;
                    }
                }
                return new PixelValue(retVal);
            }

            // Any depth not listed above yields a default PixelValue.
            return new PixelValue();
        }
        #endregion


    }


    /// <summary>
    /// Pairs a MethodInfo with the argument list it is called with, so the call can be run later or
    /// rendered as text.
    /// </summary>
    public class Operation : Emgu.Util.ICodeGenerable
    {
        #region private fields

        /// <summary>
        /// Layout: one GenericParameter entry per generic type argument of the method comes first,
        /// followed by the call arguments in order.
        /// </summary>
        private object[] _parameters;
        private System.Reflection.MethodInfo _method;

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the OperationMethod
        /// </summary>
        public System.Reflection.MethodInfo Method
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _method;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Get or set the OperationParameters
        /// </summary>
        public object[] Parameters
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _parameters;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                _parameters = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Creat a new instance of the Operation class
        /// </summary>
        /// <param name="mi">The method of the operation</param>
        /// <param name="parameters">the parameters</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Operation(System.Reflection.MethodInfo mi, object[] parameters)
        {
            // Both references are stored as given, with no checks or copying, so later changes to
            // the caller's array show up here.
            _method = mi;
            _parameters = parameters;
        }

        #endregion

        #region InvokeMethod

        /// <summary>
        /// Invokes the method of the operation with its parameters.
        /// </summary>
        /// <param name="instance">the instance for the method</param>
        /// <returns>The return value</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object InvokeMethod(object instance)
        {
            // A non-generic method is called by name through its declaring type, so the runtime
            // binder chooses the overload that matches the runtime types in _parameters. Pass null
            // as instance for static methods.
            if (!_method.ContainsGenericParameters)
                return _method.DeclaringType.InvokeMember(_method.Name, BindingFlags.InvokeMethod, null, instance, _parameters);

            // The type arguments are read from the leading entries; an entry that is not a
            // GenericParameter makes the as-cast null and throws NullReferenceException.
            System.Type[] genericArgTypes = new Type[_method.GetGenericArguments().Length];
            for (int i = 0; i < genericArgTypes.Length; i++)
                genericArgTypes[i] = (_parameters[i] as Emgu.CV.Reflection.GenericParameter).SelectedType;
            // Example: for Foo<T>(int a, int b) with parameters [GenericParameter(Byte), 3, 4],
            // the type arguments are [Byte] and the call arguments are [3, 4].
            object[] args = new object[_parameters.Length - genericArgTypes.Length];
            System.Array.Copy(_parameters, genericArgTypes.Length, args, 0, args.Length);

            return _method.MakeGenericMethod(genericArgTypes).Invoke(instance, args);
        }

        #endregion

        #region Method override to describe the operation

        /// <summary>
        /// Returns the string that describes the operation
        /// </summary>
        /// <returns>the string that describes the operation</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Produces text such as "Foo(…, 3, 4)" using current-culture conversion, including the
            // leading generic entries.
            return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "{0}({1})", Method.Name, String.Join(", ", Array.ConvertAll(Parameters, Convert.ToString)));
        }

        #endregion

        #region ICodeGenerable部分
        /// <summary>
        /// Convert the current operation to code
        /// </summary>
        /// <param name="language">the programming language of the code</param>
        /// <returns>the code of the operation</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ToCode(Emgu.Util.TypeEnum.ProgrammingLanguage language)
        {
            //get the inputType
            Type[] genericArgTypes = Method.GetGenericArguments();
            // Splits _parameters the same way InvokeMethod does, using the method's
            // generic-argument count.
            object[] genericParameters = new object[genericArgTypes.Length];
            object[] args = new object[_parameters.Length - genericParameters.Length];
            Array.Copy(_parameters, genericParameters, genericParameters.Length);
            Array.Copy(_parameters, genericParameters.Length, args, 0, args.Length);

            // Only the short type names are used, without their namespaces.
            String generic = genericArgTypes.Length == 0 ? String.Empty :
                String.Join(", ", Array.ConvertAll(genericParameters, delegate(object param) { return (param as Emgu.CV.Reflection.GenericParameter).SelectedType.Name; }));

            string result = String.Empty;
            // Continuing the Foo example with declaring type Ops, C# output is "Ops.Foo<Byte>(3,
            // 4)" and Visual Basic output is "Ops.Foo(Of Byte)(3, 4)"; any other language returns
            // an empty string.
            switch (language)
            {
                case Emgu.Util.TypeEnum.ProgrammingLanguage.CSharp:
                    if (genericArgTypes.Length != 0)
                    {
                        generic = String.Format("<{0}>", generic);
                    }
                    // A null DeclaringType leaves only the dot in front of the method name.
                    result = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}{2}({3})", (Method.DeclaringType == null) ? String.Empty : Method.DeclaringType.Name, Method.Name, generic, String.Join(", ", Array.ConvertAll(args, param => ToCode(param, language))));
                    break;
                case Emgu.Util.TypeEnum.ProgrammingLanguage.VisualBasic:
                    if (genericArgTypes.Length != 0)
                    {
                        generic = String.Format("(Of {0})", generic);
                    }
                    result = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}{2}({3})", (Method.DeclaringType == null) ? String.Empty : Method.DeclaringType.Name, Method.Name, generic, String.Join(", ", Array.ConvertAll(args, param => ToCode(param, language))));
                    break;
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static String ToCode(Object obj, Emgu.Util.TypeEnum.ProgrammingLanguage language)
        {
            Emgu.Util.ICodeGenerable iCodeGenerable = obj as Emgu.Util.ICodeGenerable;
            // Arguments that can generate code are rendered recursively; others use
            // Convert.ToString, which turns null into an empty string.
            return iCodeGenerable == null ? Convert.ToString(obj) : iCodeGenerable.ToCode(language);
        }
        #endregion
    }
}
