/*
 * Shows the picture box's Image at an adjustable zoom, scrolled by two child scroll bars whose
 * Value is counted in image pixels. OnPaint builds a transform that shifts by the scroll values
 * and then scales by zoomFactor, so everything drawn in the base paint and in RefreshImage
 * handlers uses image coordinates. The mouse handlers pan by left or middle drag, zoom around the
 * cursor with the wheel, and zoom into a right-drag box. MouseDown records lastButton and
 * lastMouseDrag, which MouseMove and MouseUp read. setScrollBars must run after every zoom or size
 * change and before scroll values are set, because the valid ranges depend on zoomFactor and the
 * client size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Emgu.CV.UI.ROI;

namespace Emgu.CV.UI
{
    public class PanAndZoomPictureBox : PictureBox
    {
        // 标签类型
        public enum ViewerTools
        {
            None,
            Selection,
            ZoomIn,
            ZoomOut,
            Pan,
            Point,
            Line,
            Rectangle,
            RotatedRectangle,
            Arc,
            Arc1,
            Oval,
            Polygon,
            Annulus,
            Polyline,
            Curve,
            Freehand,
            FreehandLine
        }

        // 缩放等级范围
        public static double[] ZoomLevels = new double[] { 0.125, 0.25, 0.5, 1, 2, 4, 8 };

        /// <summary>
        /// Set only through PanableAndZoomable, whose setter adds or removes the mouse and resize
        /// handlers when this value changes.
        /// </summary>
        bool panableAndZoomable;    // 可平移可缩放
        /// <summary>
        /// Screen pixels per image pixel; 2 means each image pixel covers 2×2 screen pixels.
        /// </summary>
        double zoomFactor = 1;      // 缩放因子
        /// <summary>
        /// Corner of the last XOR box drawn during a right drag; Point.Empty means no box is on
        /// screen and nothing needs erasing.
        /// </summary>
        Point lastMouse;            // 上一次鼠标位置
        /// <summary>
        /// Button held since MouseDown; MouseUp resets it to None, which ends panning in MouseMove.
        /// </summary>
        MouseButtons lastButton;    // 上一次鼠标的按键
        /// <summary>
        /// Press point, in client coordinates. While panning it moves forward on each axis only
        /// after that axis has moved a whole image pixel.
        /// </summary>
        Point lastMouseDrag;        // 鼠标按下位置
        /// <summary>
        /// Scroll bar Values are image-pixel offsets of the view's top-left corner. A negative
        /// Value shifts a smaller-than-view image right or down so it sits centred.
        /// </summary>
        internal HScrollBar horizontalScroll;
        internal VScrollBar verticalScroll;

        /// <summary>
        /// True when the zoomed image is wider than the client area; set by setScrollBars and
        /// checked before a drag pans.
        /// </summary>
        bool hSBEnable;
        bool vSBEnable;
        /// <summary>
        /// Applied to the Graphics at each paint; nearest neighbour keeps zoomed pixels as
        /// hard-edged squares.
        /// </summary>
        InterpolationMode interpolationMode = InterpolationMode.NearestNeighbor;
        /// <summary>
        /// Cursor shown while a right-drag zoom box is being drawn.
        /// </summary>
        static readonly Cursor MeasureCursor = System.Windows.Forms.Cursors.Cross; 

        // 标签数据拷贝
        public PointF ImagePosition;
        /// <summary>
        /// Copy of ImagePosition taken at MouseDown, the image point where the current press began.
        /// </summary>
        internal PointF panStartPosition;

        /// <summary>
        /// Holds the paint Graphics, with the zoom and scroll transform applied, only while OnPaint
        /// runs base painting and RefreshImage; it is reset to null afterwards.
        /// </summary>
        internal Graphics currentGraphics;
        ViewerTools viewerTools = ViewerTools.Pan;
        internal ViewerRoi regionOfInterest;
        bool limitMinZoom;
        bool overlayAutoDel;

        /// <summary>
        /// Backing fields, public as well as wrapped by properties; writing a field directly skips
        /// the repaint and the ShowImageInfoChange event the property raises.
        /// </summary>
        public bool _ShowImageInfo;
        public bool _ShowCameraInfo;
        public bool _ShowCrossLine;
        public Color _CrossLineColor = Color.Yellow;
        public PointF CrossLinePos;

        #region 自定义事件
        // 区域改变事件
        public delegate void RoiChangedEventHandler(object sender, Contour Shape, Contour.ContoursChangedAction e);
        /// <summary>
        /// Raised by RaiseRoiChanged, which repaints after notifying.
        /// </summary>
        public event RoiChangedEventHandler RoiChanged;

        // 图片缩放事件
        public delegate void ImageZoomedEventHandler(object sender, double zoom);
        /// <summary>
        /// Raised by SetZoomScale with the new zoom. Not raised by a right-drag box zoom or by
        /// ZoomToFit applying its zoom during paint.
        /// </summary>
        public event ImageZoomedEventHandler ImageZoomed;

        // 图片自动缩放事件
        public delegate void ZoomToFitChangeEventHandler(object sender, double zoom);
        /// <summary>
        /// Raised when ZoomToFit changes, carrying the zoom in effect at that moment, before the
        /// fit zoom is applied on the next paint.
        /// </summary>
        public event ZoomToFitChangeEventHandler ZoomToFitChange;

        /// <summary>
        /// Shared by the ShowImageInfo, ShowCameraInfo, ShowCrossLine and CrossLineColor setters.
        /// </summary>
        public event EventHandler ShowImageInfoChange;   
        /// <summary>
        /// 扩展鼠标消息.MouseDown
        /// </summary>
        public event MouseEventHandler ImageMouseDown;
        /// <summary>
        /// 扩展鼠标消息.MouseUp
        /// </summary>
        public event MouseEventHandler ImageMouseUp;
        /// <summary>
        /// 扩展鼠标消息.MouseMove
        /// </summary>
        public event MouseEventHandler ImageMouseMove;
        /// <summary>
        /// 扩展鼠标消息.MouseWheel
        /// </summary>
        public event MouseEventHandler ImageMouseWheel;
        public event EventHandler ToolsShownChanged;   // 标签类型变化事件
        public event EventHandler ImageChange;  // 图片改变事件
        /// <summary>
        /// Raised from OnPaint after the image is drawn, while currentGraphics still holds the
        /// transformed Graphics.
        /// </summary>
        public event EventHandler RefreshImage; // 刷新图片事件
        #endregion
        public bool ScrollBar
        {
            // The bars are shown exactly when they are children of this control;
            // initializeComponent does not add them, so a new control starts without visible bars.
            get { return this.Controls.Contains(this.horizontalScroll); }
            set
            {
                if (this.ScrollBar != value)
                {
                    if (value)
                    {
                        this.Controls.Add(horizontalScroll);
                        this.Controls.Add(verticalScroll);
                    }
                    else
                    {
                        this.Controls.Remove(horizontalScroll);
                        this.Controls.Remove(verticalScroll);
                    }
                    // The visible width and height shrink by a bar's thickness when bars are
                    // shown, so the ranges are recomputed.
                    this.setScrollBars();
                    this.Invalidate();
                }
            }
        }

        public PanAndZoomPictureBox()
        {
            // The scroll bars must exist before setScrollBars and OnPaint read them. Setting
            // PanableAndZoomable last wires the mouse handlers exactly once, since the setter acts
            // only on a change from false.
            this.initializeComponent();
            this.setScrollBars();
            this.ResizeRedraw = false;
            this.DoubleBuffered = true;
            this.PanableAndZoomable = true;
        }

        protected bool PanableAndZoomable
        {
            get { return panableAndZoomable; }
            set
            {
                // Acting only on a change keeps each handler from being added twice. Removing with
                // a new delegate works because delegates compare equal by target and method.
                if (panableAndZoomable != value)
                {
                    panableAndZoomable = value;
                    if (panableAndZoomable)
                    {
                        this.MouseEnter += new EventHandler(PanAndZoomPictureBox_MouseEnter);
                        this.MouseWheel += new MouseEventHandler(PanAndZoomPictureBox_MouseWheel);
                        this.MouseMove += new MouseEventHandler(PanAndZoomPictureBox_MouseMove);
                        this.Resize += new EventHandler(PanAndZoomPictureBox_Resize);
                        this.MouseDown += new MouseEventHandler(PanAndZoomPictureBox_MouseDown);
                        this.MouseUp += new MouseEventHandler(PanAndZoomPictureBox_MouseUp);
                    }
                    else
                    {
                        this.MouseEnter -= new EventHandler(PanAndZoomPictureBox_MouseEnter);
                        this.MouseWheel -= new MouseEventHandler(PanAndZoomPictureBox_MouseWheel);
                        this.MouseMove -= new MouseEventHandler(PanAndZoomPictureBox_MouseMove);
                        this.Resize -= new EventHandler(PanAndZoomPictureBox_Resize);
                        this.MouseDown -= new MouseEventHandler(PanAndZoomPictureBox_MouseDown);
                        this.MouseUp -= new MouseEventHandler(PanAndZoomPictureBox_MouseUp);
                    }
                }
            }
        }

        protected override void  OnPaint(PaintEventArgs pe)
        {
            if(this.IsDisposed)
            {
                return;
            }

            // Without an image currentGraphics is not cleared here; it is set to null only after
            // the image branch.
            currentGraphics = pe.Graphics;

            if (this.Image != null)
            {
                if(pe.Graphics.InterpolationMode != interpolationMode)
                {
                    pe.Graphics.InterpolationMode = interpolationMode;
                }

                // 像素偏移
                if (pe.Graphics.PixelOffsetMode != (System.Drawing.Drawing2D.PixelOffsetMode.Half))
                {
                    // Half offset lines pixel centres up, so the first row and column are not cut
                    // by half a zoomed pixel.
                    pe.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                }
                // Graphics.Transform returns a copy. Changes to it take effect only when it is
                // assigned back below, and the using block disposes the copy.
                using (System.Drawing.Drawing2D.Matrix matrix = pe.Graphics.Transform)
                {
                    // 自动缩放
                    if (this.ZoomToFit && zoomFactor != this.ZoomToFitZoom)
                        {
                            // While ZoomToFit is on, each paint snaps the zoom to the current fit
                            // value, so a resize or a new image re-fits without an explicit zoom
                            // call.
                            zoomFactor = this.ZoomToFitZoom;
                            setScrollBars();
                        }
                    // 缩放坐标
                    if (zoomFactor != 1)
                    {
                        // Append applies the scale after whatever the transform already holds.
                        matrix.Scale((float)zoomFactor, (float)zoomFactor, System.Drawing.Drawing2D.MatrixOrder.Append);
                    }
                    
                    // 滑动坐标
                    int offsetX = -horizontalScroll.Value;
                    int offsetY = -verticalScroll.Value;
                    if (offsetX != 0 || offsetY != 0)
                    {
                        // Translate prepends by default, so the shift happens in image units
                        // before scaling. A Value of 100 at zoom 2 moves the image 200 screen
                        // pixels left.
                        matrix.Translate(offsetX, offsetY);
                    }
                    pe.Graphics.Transform = matrix;

                    base.OnPaint(pe);
                    // Raised while the transform is still set, so handlers draw overlays in image
                    // coordinates.
                    RaiseRefreshImage();
                    currentGraphics = null;
                }
            }
            else
            {
                base.OnPaint(pe);
            }
        }

        internal void setScrollBars()
        {
            // Visible is forced on every call; whether the bars show depends on ScrollBar adding
            // them to Controls.
            horizontalScroll.Visible = true;
            verticalScroll.Visible = true;

            if (this.Image == null)
            {
                return;
            }

            // 确定滑动条是否可用
            this.hSBEnable = ((int)(this.Image.Size.Width * this.zoomFactor) > this.ClientSize.Width);
            // A bar is enabled when the zoomed image overflows the client area along that axis.
            this.vSBEnable = ((int)(this.Image.Size.Height * this.zoomFactor) > this.ClientSize.Height);

            // 确定滑动条的范围
            if (this.hSBEnable)
            {
                // The range covers image pixels hidden past the view. For example, a 1000-wide
                // image in an 800-wide client with a 17-wide vertical bar at zoom 1 gives Maximum
                // 1000 - 783 = 217.
                horizontalScroll.Maximum = this.Image.Size.Width
                    - (int)((Math.Max(0, this.ClientSize.Width
                    - (this.ScrollBar ? this.verticalScroll.Width : 0))) / this.zoomFactor);
                horizontalScroll.Minimum = 0;
            }
            else
            {
                // When the image fits, Minimum and Maximum are pinned to half the (negative) gap,
                // which centres it. A 400-wide image in a 783-wide view at zoom 1 gives dif -383
                // and a Value of -191, drawing the image 191 pixels from the left.
                int dif = this.Image.Size.Width
                    - (int)((this.ClientSize.Width
                    - (this.ScrollBar ? this.verticalScroll.Width : 0)) / this.zoomFactor);
                int min = dif / 2;
                horizontalScroll.Maximum = min;
                horizontalScroll.Minimum = min;
            }

            //大动作滚动单位默认为滚动条长度的 1/10
            horizontalScroll.LargeChange = Math.Max(horizontalScroll.Maximum / 10, 1);
            // Uses at least 1 so a small range still steps; a negative pinned Maximum also gives
            // 1.
            horizontalScroll.SmallChange = Math.Max(horizontalScroll.Maximum / 20, 1);

            if (this.vSBEnable)
            {
                verticalScroll.Maximum = this.Image.Size.Height
                    - (int)((Math.Max(0, this.ClientSize.Height
                    - (this.ScrollBar ? this.horizontalScroll.Height : 0))) / this.zoomFactor);
                verticalScroll.Minimum = 0;
            }
            else
            {
                int dif = this.Image.Size.Height
                    - (int)((this.ClientSize.Height
                    - (this.ScrollBar ? this.horizontalScroll.Height : 0)) / this.zoomFactor);
                int min = dif / 2;
                verticalScroll.Maximum = min;
                verticalScroll.Minimum = min;
            }
            verticalScroll.LargeChange = Math.Max(verticalScroll.Maximum / 10, 1);
            verticalScroll.SmallChange = Math.Max(verticalScroll.Maximum / 20, 1);
        }

        #region 图像缩放
        private void PanAndZoomPictureBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // 滚轮向前
            if (e.Delta > 0)
            {
                // Each forward notch multiplies the zoom by 1.2, keeping the image point under the
                // cursor fixed.
                this.SetZoomScale(this.ZoomScale * 1.2, e.Location);
            }
            // 滚轮向后
            else if (e.Delta < 0)
            {
                // 0.83333 is about 1/1.2, so a wheel step in followed by one out returns close to
                // the starting zoom. While LimitMinZoom is set, zooming out stops at the fit zoom,
                // or stays where it is when already below it.
                double zoomScale = this.ZoomScale * 0.83333;

                // 缩放等级低于最小值
                if (!this.LimitMinZoom || zoomScale >= this.ZoomToFitZoom)
                {
                    SetZoomScale(zoomScale, e.Location);
                }
                else
                {
                    SetZoomScale(Math.Min(this.ZoomScale, this.ZoomToFitZoom), e.Location);   // 自动缩放
                }
            }
            // The forwarded event carries Control.MousePosition, which is in screen coordinates,
            // not the client coordinates in e.
            if (this.Image != null)
            {
                this.ImageMouseWheel?.Invoke(this, new MouseEventArgs(e.Button, e.Clicks, MousePosition.X, MousePosition.Y, e.Delta));
            }
        }

        /// <summary>
        /// 控件大小改变时重新计算滑动条
        /// </summary>
        private void PanAndZoomPictureBox_Resize(object sender, EventArgs e)
        {
            // GetViewSize excludes the scroll bars, so a control too small to show any image area
            // skips the recalculation.
            Size viewSize = GetViewSize();
            if (this.Image != null && viewSize.Width > 0 && viewSize.Height > 0)
            {
                if (this.ZoomToFit && zoomFactor != this.ZoomToFitZoom)
                {
                    zoomFactor = this.ZoomToFitZoom;
                }
                setScrollBars();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Handles a drag pan, the rubber-band box for a right-drag zoom, and the image coordinate
        /// under the cursor, in that order.
        /// </summary>
        private void PanAndZoomPictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // 拖动平移图片
            if ((this.ActiveTool == ViewerTools.Pan && lastButton == MouseButtons.Left)
                || lastButton == MouseButtons.Middle)
            {
                // Panning does nothing when the image fits on both axes, because the ranges are
                // pinned for centring.
                if (hSBEnable || vSBEnable)
                {
                    // Screen movement is turned into whole image pixels. At zoom 4 a 3-pixel move
                    // gives 0 and returns without moving lastMouseDrag; a move that reaches 5
                    // pixels gives 1.
                    int offsetX = (int)((e.X - lastMouseDrag.X) / zoomFactor);
                    int offsetY = (int)((e.Y - lastMouseDrag.Y) / zoomFactor);
                    if (offsetX == 0 && offsetY == 0)
                    {
                        // This early return also skips updating ImagePosition and forwarding
                        // ImageMouseMove for this move.
                        return;
                    }
                    // Dragging right lowers the scroll value so the image follows the cursor.
                    // Clamping keeps Value inside the range, which ScrollBar.Value requires.
                    horizontalScroll.Value = Math.Max(Math.Min(horizontalScroll.Value - offsetX, horizontalScroll.Maximum), horizontalScroll.Minimum);
                    verticalScroll.Value = Math.Max(Math.Min(verticalScroll.Value - offsetY, verticalScroll.Maximum), verticalScroll.Minimum);
                    // The anchor moves only on an axis that produced a step, so the leftover
                    // sub-pixel motion on the other axis keeps adding up.
                    if (offsetX != 0)
                    {
                        lastMouseDrag.X = e.Location.X;
                    }
                    if (offsetY != 0)
                    {
                        lastMouseDrag.Y = e.Location.Y;
                    }
                    this.Invalidate();
                }
            }
            // 右键框选放大区域
            else if (this.ActiveTool == ViewerTools.Pan && lastButton == MouseButtons.Right)
            {
                // DrawReversibleFrame inverts the screen, so drawing the previous box a second
                // time erases it before the new one is drawn.
                if (!lastMouse.IsEmpty)
                {
                    this.DrawReversibleRectangle(GetFixedRectangle(lastMouse, lastMouseDrag));
                }
                this.DrawReversibleRectangle(GetFixedRectangle(e.Location, lastMouseDrag));
                lastMouse = e.Location;
            }
            // Maps the cursor to image coordinates; at zoom 2 with a horizontal Value of 100, e.X
            // = 50 gives X = 125.
            ImagePosition.X = (float)(e.X / zoomFactor) + horizontalScroll.Value;
            ImagePosition.Y = (float)(e.Y / zoomFactor) + verticalScroll.Value;
            // The info overlay follows the cursor, so it repaints on every move while it is shown.
            if (this.ShowImageInfo)
            {
                this.Invalidate();
            }
            if (this.Image != null)
            {
                this.ImageMouseMove?.Invoke(this, new MouseEventArgs(e.Button, e.Clicks, MousePosition.X, MousePosition.Y, e.Delta));
            }
        }

        [System.ComponentModel.DefaultValue(InterpolationMode.NearestNeighbor),
        System.ComponentModel.Bindable(false),
        System.ComponentModel.Category("Design")]
        public InterpolationMode InterpolationMode { get => interpolationMode; set => interpolationMode = value; }

        /// <summary>
        /// 滚动事件
        /// </summary>
        private void scrollBar_Scroll(object sender, ScrollEventArgs e)
        {           
            // OnPaint reads the scroll values directly, so a repaint is all a scroll needs.
            this.Invalidate();
        }
        #endregion
        #region 滑动条和图片大小
        /// <summary>
        /// 水平滑动条的引用
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public HScrollBar HorizontalScrollBar
        {
            get
            {
                return this.horizontalScroll;
            }
        }

        /// <summary>
        /// 垂直滑动条的引用
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public VScrollBar VerticalScrollBar
        {
            get
            {
                return this.verticalScroll;
            }
        }

        /// <summary>
        /// 图像区域的大小，不包括滑动条
        /// </summary>
        protected internal Size GetViewSize()
        {
            // Uses Visible, whereas ZoomToFitZoom and setScrollBars use ScrollBar (membership in
            // Controls) to decide whether to subtract a bar.
            return new Size(this.ClientSize.Width - (this.verticalScroll.Visible ? this.verticalScroll.Width : 0),
                this.ClientSize.Height - (this.horizontalScroll.Visible ? this.horizontalScroll.Height : 0));
        }

        /// <summary>
        /// 当前图像缩放显示后的大小
        /// </summary>
        protected internal Size GetImageSize()
        {
            // Without an image the size is 0×0. Rounding, not truncation, gives the nearest whole
            // screen size.
            if (this.Image == null) return new Size();
            Size imageSize = this.Image.Size;
            return new Size((int)Math.Round(imageSize.Width * this.zoomFactor),
                (int)Math.Round(imageSize.Height * this.zoomFactor));
        }
        #endregion
        #region 图片平移
        /// <summary>
        /// ClientSize和图像大小比较小的一个
        /// </summary>
        protected internal static Size Min(Size s1, Size s2)
        {
            // Takes each dimension separately; with the view size and the zoomed image size it
            // gives the screen area the image actually covers.
            return new Size(s1.Width < s2.Width ? s1.Width : s2.Width,
                s1.Height < s2.Height ? s1.Height : s2.Height);
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        public void DrawReversibleRectangle(Rectangle rect)
        {
            // DrawReversibleFrame works in screen coordinates, so the client-space corner is
            // converted first.
            rect.Location = this.PointToScreen(rect.Location);
            ControlPaint.DrawReversibleFrame(rect, Color.White, FrameStyle.Dashed);
        }

        /// <summary>
        /// 按视图比例绘制矩形
        /// </summary>
        private Rectangle GetFixedRectangle(Point fixPoint, Point movePoint)
        {
            // The second argument is the corner that stays put; the first is trimmed so the box
            // takes the aspect of the visible image area, matching what a zoom into it will fill.
            Rectangle rect = GetRectangle(fixPoint, movePoint);
            Size viewSize = Min(GetViewSize(), GetImageSize());
            //保持选择的矩形视图区一致
            if ((double)rect.Width / rect.Height > (double)viewSize.Width / viewSize.Height)
            {
                // Too wide: width is cut to height × view aspect. With an 800×600 view and a box
                // from (100,100) to (500,200), 400×100 becomes 133×100.
                rect.Width = (int)((double)viewSize.Width / viewSize.Height * rect.Height);
            }
            else if ((double)rect.Width / rect.Height < (double)viewSize.Width / viewSize.Height)
            {
                rect.Height = (int)((double)rect.Width / viewSize.Width * viewSize.Height);
            }
            // If the fixed corner was the bottom or right edge, the trimmed box is moved back so
            // that edge stays on the fixed corner.
            if (rect.Y != movePoint.Y)
            {
                rect.Y = movePoint.Y - rect.Height;
            }
            if (rect.X != movePoint.X)
            {
                rect.X = movePoint.X - rect.Width;
            }
            return rect;
        }

        /// <summary>
        /// 确定矩形绘制范围
        /// </summary>
        public Rectangle GetRectangle(Point p1, Point p2)
        {
            // Orders the two corners into a top-left origin and positive size, whichever way the
            // drag went.
            int startY, stopY;
            if (p1.Y < p2.Y) { startY = p1.Y; stopY = p2.Y; }
            else { startY = p2.Y; stopY = p1.Y; }
            int startX, stopX;
            if (p1.X < p2.X) { startX = p1.X; stopX = p2.X; }
            else { startX = p2.X; stopX = p1.X; }

            // The box is then clipped to the area where the image is drawn.
            Size viewSize = Min(GetViewSize(), GetImageSize());

            Rectangle rect = new Rectangle(startX, startY, stopX - startX, stopY - startY);

            Point offsetPoint = new Point();

            // 控制范围，滚动条在左边或上边是负数
            if (horizontalScroll.Value < 0)
            {
                // A negative Value means the image is centred, and the scroll range is pinned to
                // that Value, so -Maximum × zoom is the screen offset of the image's left edge.
                offsetPoint.X = -(int)(horizontalScroll.Maximum * this.zoomFactor);
            }
            if (verticalScroll.Value < 0)
            {
                offsetPoint.Y = -(int)(verticalScroll.Maximum * this.zoomFactor);
            }

            // Intersect leaves an empty rectangle when the box lies wholly outside the image.
            rect.Intersect(new Rectangle(offsetPoint, viewSize));
            return rect;
        }
        #endregion
        
        #region 缩放动作
        /// <summary>
        /// 缩放比例，某些情况下，缩放比例为2时不能均匀显示，因为原图大小不是2的倍数
        /// </summary>
        [
        System.ComponentModel.Description("图像缩放值"),
        System.ComponentModel.Category("行为"),
        System.ComponentModel.Browsable(true)]
        public double ZoomScale
        {
            get
            {
                return zoomFactor;
            }
            set
            {
                if (zoomFactor != value)
                {
                    // Point.Empty anchors the zoom at the top-left, so the scroll values stay
                    // unchanged there. With no image SetZoomScale does nothing, so this assignment
                    // has no effect.
                    this.SetZoomScale(value, Point.Empty);
                }
            }
        }

       /// <summary>
        /// 设置视图影像放大或缩小系数
        /// </summary>
        /// <param name="zoomScale">
        /// 缩放因子小于1代表缩小图像; 
        /// 缩放因子大于1代表放大图像; 
        /// 缩放因子等于1代表原图显示
        /// </param>
        /// <param name="fixPoint">动态固定点</param>
        public void SetZoomScale(double zoomScale, Point fixPoint)
        {
            // A zoom equal to the current one, or a missing image, changes nothing and raises no
            // event.
            if (this.Image != null && zoomFactor != zoomScale)
            {
                // Zooming out is refused if the image would become narrower or shorter than 2
                // screen pixels.
                if (zoomScale < zoomFactor)
                {
                    //图像缩小后的大小限制
                    {
                        Size imageSize = this.Image.Size;
                        if (imageSize.Width * zoomScale < 2) return;
                    }
                    {
                        Size imageSize = this.Image.Size;
                        if (imageSize.Height * zoomScale < 2) return;
                    }
                }
                // Zooming in is refused once the view is less than two zoomed pixels wide or tall.
                if (zoomScale > zoomFactor)
                {
                    //图像放大后的大小限制
                    {
                        Size viewSize = GetViewSize();
                        if (viewSize.Width < zoomScale * 2) return;
                    }
                    {
                        Size viewSize = GetViewSize();
                        if (viewSize.Height < zoomScale * 2) return;
                    }
                }
                {
                    Size imageSize = this.Image.Size;
                    // The anchor is clamped to the image's current screen extent, so a point past
                    // the image's right or bottom edge acts like that edge.
                    fixPoint.X = Math.Min(fixPoint.X, (int)(imageSize.Width * zoomFactor));
                }
                {
                    Size imageSize = this.Image.Size;
                    fixPoint.Y = Math.Min(fixPoint.Y, (int)(imageSize.Height * zoomFactor));
                }
                // The image point under the anchor is V + f/z1 before and must equal V' + f/z2
                // after, so the shift is f(z2 - z1)/(z1·z2). With f = 100, z1 = 1 and z2 = 2 the
                // shift is 50, and V + 100 stays under the cursor.
                int offsetX = (int)(fixPoint.X * (zoomScale - zoomFactor) / zoomScale / zoomFactor);
                int offsetY = (int)(fixPoint.Y * (zoomScale - zoomFactor) / zoomScale / zoomFactor);
                this.zoomFactor = zoomScale;
                int valueX = horizontalScroll.Value + offsetX;
                int valueY = verticalScroll.Value + offsetY;
                // The new zoom must be stored before the ranges are rebuilt; the saved targets are
                // then clamped into them.
                setScrollBars();
                horizontalScroll.Value = Math.Min(Math.Max(horizontalScroll.Minimum, valueX), horizontalScroll.Maximum);
                verticalScroll.Value = Math.Min(Math.Max(verticalScroll.Minimum, valueY), verticalScroll.Maximum);
                // A manual zoom away from the fit value turns ZoomToFit off, so the next paint
                // does not snap it back.
                if (this.ZoomToFit && zoomFactor != this.ZoomToFitZoom)
                {
                    this.ZoomToFit = false;
                }
                this.Invalidate();
                if (ImageZoomed != null) { ImageZoomed(this, ZoomScale); }
            }
        }

        #region VS自动生成
        /// <summary>
        /// 初始化滚动条
        /// </summary>
        private void initializeComponent()
        {
            // The bars are created and docked here but not added to Controls; ScrollBar adds them.
            // Both Scroll events go to the same repaint handler.
            this.horizontalScroll = new System.Windows.Forms.HScrollBar();
            this.verticalScroll = new System.Windows.Forms.VScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // hScrollBar
            // 
            this.horizontalScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.horizontalScroll.Location = new System.Drawing.Point(0, 0);
            this.horizontalScroll.Name = "hScrollBar";
            this.horizontalScroll.Size = new System.Drawing.Size(80, 17);
            this.horizontalScroll.TabIndex = 2;
            this.horizontalScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollBar_Scroll);
            // 
            // vScrollBar
            // 
            this.verticalScroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.verticalScroll.Location = new System.Drawing.Point(0, 0);
            this.verticalScroll.Name = "vScrollBar";
            this.verticalScroll.Size = new System.Drawing.Size(17, 80);
            this.verticalScroll.TabIndex = 1;
            this.verticalScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollBar_Scroll);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// 鼠标进入控件时设为窗体的活动控件，以便接收滚轮消息
        /// </summary>
        private void PanAndZoomPictureBox_MouseEnter(object sender, EventArgs e)
        {
            // Only a Form can take the active control; a control hosted any other way keeps
            // whatever focus it had.
            Form form = this.TopLevelControl as Form;
            if (form != null)
            {
                form.ActiveControl = this;
            }
        }

        private void PanAndZoomPictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            // These three values are the state MouseMove and MouseUp read for the current press.
            lastMouseDrag = e.Location;
            lastButton = e.Button;
            panStartPosition = this.ImagePosition;

            // 移动坐标记录
            lastMouse = Point.Empty;

            // The right button starts a zoom box and shows the cross cursor; the left button in
            // Pan mode, or the middle button in any tool, starts a drag.
            if (this.ActiveTool == ViewerTools.Pan && (e.Button == MouseButtons.Right))
            {
                this.Cursor = MeasureCursor;
            }
            else if ((this.ActiveTool == ViewerTools.Pan && e.Button == MouseButtons.Left)
                || (e.Button == MouseButtons.Middle))
            {
                this.Cursor = Cursors.Hand;
            }
            // A middle double-click in Selection or Pan turns ZoomToFit on; the next paint applies
            // the fit zoom.
            if (this.ActiveTool == ViewerTools.Selection || this.ActiveTool == ViewerTools.Pan)
            {
                if (e.Button == MouseButtons.Middle && e.Clicks == 2)
                {
                    this.ZoomToFit = true;      // 自动缩放
                }
            }
            if (this.Image != null)
            {
                this.ImageMouseDown?.Invoke(this, new MouseEventArgs(e.Button, e.Clicks, MousePosition.X, MousePosition.Y, e.Delta));
            }
        }

        private void PanAndZoomPictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            // 移动图片
            if (((
                this.ActiveTool == ViewerTools.Pan)  //因为平移状态下随鼠标移动会清空lastMouse
                && e.Button == System.Windows.Forms.MouseButtons.Right
                && lastButton == System.Windows.Forms.MouseButtons.Right))
            {
                //清除已绘制矩形
                if (!lastMouse.IsEmpty)
                {
                    this.DrawReversibleRectangle(GetFixedRectangle(lastMouse, this.lastMouseDrag));
                    lastMouse = Point.Empty;
                }
                // Rebuilds the screen rectangle of the drawn image, shifted right and down when it
                // is centred, so a box that starts outside the image is ignored.
                Size viewSize = Min(GetViewSize(), GetImageSize());
                Point imageStart = new Point();
                if (horizontalScroll.Value < 0)
                {
                    imageStart.X = -(int)(horizontalScroll.Value * zoomFactor);
                }
                if (verticalScroll.Value < 0)
                {
                    imageStart.Y = -(int)(verticalScroll.Value * zoomFactor);
                }
                Rectangle imageRect = new Rectangle(imageStart, viewSize);

                // 确保点击位置在图像内
                if (!imageRect.Contains(lastMouseDrag))
                {
                    return;
                }
                // The box is fixed at the press point and trimmed to the view aspect, matching the
                // last XOR box drawn.
                Rectangle rect = GetFixedRectangle(e.Location, lastMouseDrag);
                // Boxes of 2 image pixels or less on a side are ignored. Scroll targets are
                // computed with the old zoom, before the zoom and scroll ranges change, and
                // clamped to the new ranges, as ScrollBar.Value throws outside them.
                if (rect.Width / zoomFactor > 2 && rect.Height / zoomFactor > 2)
                {
                    // The box's top-left in image coordinates becomes the new scroll origin.
                    int valueX = horizontalScroll.Value + (int)(rect.Location.X / zoomFactor);
                    int valueY = verticalScroll.Value + (int)(rect.Location.Y / zoomFactor);
                    // Both axes scale by view width over box width, valid because the box has the
                    // view's aspect. A 783-wide view and a 261-wide box at zoom 1 give zoom 3.
                    this.zoomFactor *= ((double)viewSize.Width) / rect.Width;
                    setScrollBars();
                    horizontalScroll.Value = Math.Min(Math.Max(horizontalScroll.Minimum, valueX), horizontalScroll.Maximum);
                    verticalScroll.Value = Math.Min(Math.Max(verticalScroll.Minimum, valueY), verticalScroll.Maximum);
                    // Sets the field, not ZoomToFit, so ZoomToFitChange is not raised and
                    // ImageZoomed is not raised either.
                    zoomToFit = false;
                    this.Invalidate();
                }
            }
            // Clearing the button ends any drag or box in MouseMove until the next press.
            lastButton = System.Windows.Forms.MouseButtons.None;
            if (this.ActiveTool == ViewerTools.Pan)
            {
                this.Cursor = System.Windows.Forms.Cursors.Hand;
            }
            if (this.Image != null)
            {
                this.ImageMouseUp?.Invoke(this, new MouseEventArgs(e.Button, e.Clicks, MousePosition.X, MousePosition.Y, e.Delta));
            }
        }
        #endregion

        /// <summary>
        /// 自适应缩放值
        /// </summary>
        public double ZoomToFitZoom
        {
            get
            {
                if (this.Image != null)
                {
                    double wr, hr;
                    // Uses the client area beside the scroll bars when they are shown, as
                    // setScrollBars does, and the smaller ratio so the whole image fits. For
                    // example, an 800×600 view and a 1600×1000 image give 0.5. Without an image
                    // the result is 1.0.
                    wr = (this.ClientSize.Width - (this.ScrollBar ? this.verticalScroll.Width : 0)) / (double)this.Image.Width;
                    hr = (this.ClientSize.Height - (this.ScrollBar ? this.horizontalScroll.Height : 0)) / (double)this.Image.Height;
                    if (wr > hr)
                    {
                        return hr;
                    }
                    return wr;
                }
                return 1.0;
            }
        }

        [
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("活动工具"),
        System.ComponentModel.Category("行为")]
        public ViewerTools ActiveTool
        {
            get => viewerTools;
            set
            {
                // On a tool change, every ROI item's dirty and highlight flags and the ROI's dirty
                // flag are cleared before the cursor is switched and the control repainted.
                if (value != viewerTools)
                {
                    viewerTools = value;
                    for(int i = 0;i < Roi.Count;i++)
                    {
                        Roi.Items[i].isDirty = false;
                        Roi.Items[i].isHighlighted = false;
                        Roi.isDirty = false;
                    }
                    if (viewerTools == ViewerTools.Pan)
                    {
                        this.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                    this.Invalidate();
                    if(ToolsShownChanged != null) this.ToolsShownChanged(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Exposes regionOfInterest directly; ActiveTool walks its items by Count and Items.
        /// </summary>
        public ViewerRoi Roi => regionOfInterest;

        [
        System.ComponentModel.Description("限制最小缩放值为自适应大小"),
        System.ComponentModel.Category("行为"),
        System.ComponentModel.Browsable(true)]
        public bool LimitMinZoom { get => limitMinZoom; set => limitMinZoom = value;}

        [
        System.ComponentModel.Description("自动删除覆盖层"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Category("行为")]
        public bool OverlayAutoDel { get => overlayAutoDel; set => overlayAutoDel = value; }

        [
        System.ComponentModel.Category("行为"),
        System.ComponentModel.Description("显示图像信息"),
        System.ComponentModel.Browsable(true)]
        public bool ShowImageInfo
        {
            get => _ShowImageInfo;
            set
            {
                if (_ShowImageInfo != value)
                {
                    _ShowImageInfo = value;
                    this.Invalidate();
                    ShowImageInfoChange?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }
        [
       System.ComponentModel.Category("行为"),
       System.ComponentModel.Description("显示相机信息"),
       System.ComponentModel.Browsable(true)]
        public bool ShowCameraInfo
        {
            get => _ShowCameraInfo;
            set
            {
                if (_ShowCameraInfo != value)
                {
                    _ShowCameraInfo = value;
                    this.Invalidate();
                    ShowImageInfoChange?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        [
        System.ComponentModel.Category("外观"),
        System.ComponentModel.Description("显示十字线"),
        System.ComponentModel.Browsable(true)]
        public bool ShowCrossLine
        {
            get => _ShowCrossLine;
            set
            {
                if (_ShowCrossLine != value)
                {
                    _ShowCrossLine = value;
                    this.Invalidate();
                    ShowImageInfoChange?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        [
        System.ComponentModel.Category("外观"),
        System.ComponentModel.Description("十字线颜色"),
        System.ComponentModel.Browsable(true)]
        public Color CrossLineColor
        {
            get => _CrossLineColor;
            set
            {
                if (_CrossLineColor != value)
                {
                    _CrossLineColor = value;
                    this.Invalidate();
                    ShowImageInfoChange?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        bool zoomToFit;

        [
        System.ComponentModel.Category("行为"),
        System.ComponentModel.Description("图像自适应"),
        System.ComponentModel.Browsable(true)]
        public bool ZoomToFit
        {
            get => zoomToFit;
            set
            {
                if (zoomToFit != value)
                {
                    // Setting this alone does not change the zoom; OnPaint applies ZoomToFitZoom
                    // on the next paint.
                    zoomToFit = value;
                    this.Invalidate();
                    this.ZoomToFitChange?.Invoke(this, ZoomScale);
                }
            }
        }

        internal void RaiseRoiChanged(Contour Shape, Contour.ContoursChangedAction e)       // 区域改变事件广播
        {
            // Listeners run before the repaint is queued, so a change they make to the shapes is
            // included in that paint.
            if (RoiChanged != null) { RoiChanged(this, Shape, e); }
            this.Invalidate();
        }

        /// <summary>
        /// 图像改变事件广播
        /// </summary>
        internal void HandleImageChanged(object sender)
        {
            if (ImageChange != null) { ImageChange(sender, System.EventArgs.Empty); }
            // Setting ZoomScale goes through SetZoomScale anchored at the top-left; because the
            // new zoom equals the fit value, ZoomToFit stays on.
            if (this.ZoomToFit)
            {
                // Re-fits once the listeners have shown the new image, so the fit is its own.
                this.ZoomScale = ZoomToFitZoom;
            }
        }

        internal void RaiseRefreshImage()
        {
            // Called only from OnPaint, after the image is drawn.
            RefreshImage?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
