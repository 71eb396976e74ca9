/*
 * Shows an image through a pipeline and lets the user draw and edit regions of interest on it. A
 * source image comes in through Image, or through an attached VisionImage whose change events feed
 * Image. The source then passes through an ordered list of reflected operations, and
 * DisplayedImage turns the result into the bitmap that the pan-and-zoom base paints. On each
 * refresh the box draws overlays, ROI contours, an optional crosshair and the camera and pixel
 * info panels in image coordinates. Mouse events are sent, by ActiveTool and button, to static
 * methods of the contour classes. A right-click menu offers file open and save, operation menus
 * built per image type, zoom, and a loupe window that is kept in step with the displayed image and
 * the operation list.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Reflection;
using Emgu.CV.Structure;
using Emgu.CV.UI.Overlay;
using Emgu.CV.UI.ROI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BorderStyle = System.Windows.Forms.BorderStyle;
using Branovex.CVWrap;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ImageViewer;
using ViewerControls;

namespace Emgu.CV.UI
{
    /// <summary>
    /// An Image box that is easy to use
    /// </summary>
    public class ImageBox : PanAndZoomPictureBox
    {
        //相机显示时参数
        public CameraBaseInfo myCamera { get; set; }

        internal int freehandMoveCount;

        /// <summary>
        /// Create an ImageBox
        /// </summary>
        public ImageBox()
        {
            // When this check fails the constructor returns at once and Initialize never runs, so
            // the box has no context menu, no operation list, no VisionImage, no ROI and none of
            // the mouse, refresh or image-change handlers below.
            if (!Dog.DogCheck.Init())
            {
                return;
            }
            Initialize();
        }

        /// <summary>
        /// The constructor's statements after the licence check.
        /// </summary>
        internal void Initialize()
        {
            // The menu items must exist before VisionImage is set below, because that setter
            // pushes an image into Image, and Image enables or disables these items.
            InitializeComponent();
            // The list is created before VisionImage is set, because the Image setter reads its
            // Count on that first pass.
            _operations = new List<Operation>();

            // Setting this goes through the VisionImage setter. It subscribes to the image's
            // change and overlay events and, outside design mode, passes its image to Image, which
            // runs the operation pipeline once.
            this.VisionImage = new VisionImage(this);

            regionOfInterest = new ViewerRoi(this);
            // Only an open loupe window is told about zoom changes; with no loupe the handler does
            // nothing.
            this.ImageZoomed += (s, d) =>
            {
                if (loupeForm != null)
                    loupeForm.Canvas().OnBoxImageZoom();
            };
            // Draws in image units on currentGraphics, and only when an image with nonzero width
            // and a graphics object are present. The order sets the stacking: the default overlay
            // first, then the other overlays, the ROI contours, the crosshair, and last the info
            // panels, which therefore cover everything else.
            this.RefreshImage += delegate
            {
                if (this.VisionImage != null && this.VisionImage.Width > 0 && currentGraphics != null)
                {
                    if (this.VisionImage.Overlays.Default.Count > 0)
                        this.VisionImage.Overlays.Default.DrawAllItems(this);
                    foreach (Overlay.Overlay _overlay in this.VisionImage.Overlays.OverlayItems)
                        _overlay.DrawAllItems(this);
                    foreach (Contour roi in Roi.Items)
                        Roi.DrawContour(this, roi);

                    if (ShowCrossLine)
                    {
                        // The crosshair spans the whole image: a vertical line at CrossLinePos.X
                        // from top to bottom and a horizontal line at CrossLinePos.Y from left to
                        // right.
                        Rgb32Value crossLineRgb = new Rgb32Value(CrossLineColor);
                        Overlay.Overlay.DrawLineWithColor(this, new LineContour(CrossLinePos.X, 0, CrossLinePos.X, this.VisionImage.Height), crossLineRgb, false, LineContour.LineType.None);
                        Overlay.Overlay.DrawLineWithColor(this, new LineContour(0, CrossLinePos.Y, this.VisionImage.Width, CrossLinePos.Y), crossLineRgb, false, LineContour.LineType.None);
                    }

                    // Sizes here are divided by ZoomScale, so the drawn size is the same at any
                    // zoom. At ZoomScale 2, pixel is 1 unit and the title font is 15, which the
                    // scaling shows as 2 and 30; at ZoomScale 0.5 they are 4 and 60.
                    float pixel = (float)(2 / ZoomScale);

                    if (ShowCameraInfo && myCamera != null)
                    {
                        // totalSize takes the width of the widest line and the sum of all line
                        // heights, each padded by pixel. The background rectangle is sized from
                        // it, so it fits all five lines.
                        SizeF totalSize = new SizeF(0, 0);
                        using (Font cameraNameFont = new Font("Arial", (float)(30 / ZoomScale), FontStyle.Bold))
                        {
                            string cameraNameText = myCamera.Name;
                            SizeF cameraNameSize = this.currentGraphics.MeasureString(cameraNameText, cameraNameFont);
                            cameraNameSize.Height += pixel;
                            if (totalSize.Width < cameraNameSize.Width)
                                totalSize.Width = cameraNameSize.Width;
                            totalSize.Height += cameraNameSize.Height;
                            using (Font detailFont = new Font("Arial", (float)(12 / ZoomScale)))
                            {
                                string modelNameText = "型号：" + myCamera.ModelName;
                                SizeF modelNameSize = this.currentGraphics.MeasureString(modelNameText, detailFont);
                                modelNameSize.Height += pixel;
                                if (totalSize.Width < modelNameSize.Width)
                                    totalSize.Width = modelNameSize.Width;
                                totalSize.Height += modelNameSize.Height;

                                string serialNumberText = "序列号：" + myCamera.SerialNumber;
                                SizeF serialNumberSize = this.currentGraphics.MeasureString(serialNumberText, detailFont);
                                serialNumberSize.Height += pixel;
                                if (totalSize.Width < serialNumberSize.Width)
                                    totalSize.Width = serialNumberSize.Width;
                                totalSize.Height += serialNumberSize.Height;

                                string frameRateText = string.Format("FPS：{0:F1}", myCamera.FrameRate);
                                SizeF frameRateSize = this.currentGraphics.MeasureString(frameRateText, detailFont);
                                frameRateSize.Height += pixel;
                                if (totalSize.Width < frameRateSize.Width)
                                    totalSize.Width = frameRateSize.Width;
                                totalSize.Height += frameRateSize.Height;

                                // The modulo keeps the shown frame number to at most six digits;
                                // 12345678 is shown as 345678.
                                string frameNumberText = string.Format("FrameNum：{0}", myCamera.nFrameNum % 1000000);
                                SizeF frameNumberSize = this.currentGraphics.MeasureString(frameNumberText, detailFont);
                                frameNumberSize.Height += pixel;
                                if (totalSize.Width < frameNumberSize.Width)
                                    totalSize.Width = frameNumberSize.Width;
                                totalSize.Height += frameNumberSize.Height;

                                using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(80, Color.White)))
                                {
                                    // The panel's top-left corner is the scroll position, which is
                                    // the visible top-left in image units, so the panel stays in
                                    // the corner while panning. The background is white at alpha
                                    // 80 of 255. Each text line's y is the sum of the heights of
                                    // the lines above it.
                                    this.currentGraphics.FillRectangle(solidBrush, horizontalScroll.Value, verticalScroll.Value, totalSize.Width, totalSize.Height);
                                    this.currentGraphics.DrawString(cameraNameText, cameraNameFont, Brushes.DeepSkyBlue, horizontalScroll.Value, verticalScroll.Value + pixel);
                                    this.currentGraphics.DrawString(modelNameText, detailFont, Brushes.Red, horizontalScroll.Value + pixel, verticalScroll.Value + pixel + cameraNameSize.Height);
                                    this.currentGraphics.DrawString(serialNumberText, detailFont, Brushes.Red, horizontalScroll.Value + pixel, verticalScroll.Value + pixel + cameraNameSize.Height + modelNameSize.Height);
                                    this.currentGraphics.DrawString(frameRateText, detailFont, Brushes.Red, horizontalScroll.Value + pixel, verticalScroll.Value + pixel + cameraNameSize.Height + modelNameSize.Height + serialNumberSize.Height);
                                    this.currentGraphics.DrawString(frameNumberText, detailFont, Brushes.Red, horizontalScroll.Value + pixel, verticalScroll.Value + pixel + cameraNameSize.Height + modelNameSize.Height + serialNumberSize.Height + frameRateSize.Height);
                                }
                            }
                        }
                    }

                    if (ShowImageInfo)
                    {
                        using (Font imageInfoFont = new Font("Arial", (float)(12 / ZoomScale)))
                        {
                            string imageInfo;
                            // Colour images show the three channels of the pixel under the mouse,
                            // and grey images show one value. ImagePosition is the mouse position
                            // in image coordinates, as given by the base control.
                            if (this.VisionImage.IsImageColor)
                            {
                                Rgb32Value rgb = this.VisionImage.GetPixel(ImagePosition.X, ImagePosition.Y).Color;
                                imageInfo = string.Format("图像大小：{0}x{1};鼠标坐标：{2},{3};RGB灰度：{4},{5},{6}",
                                    this.VisionImage.Width,
                                    this.VisionImage.Height,
                                    ImagePosition.X,
                                    ImagePosition.Y,
                                    rgb.Red,
                                    rgb.Green,
                                    rgb.Blue);
                            }
                            else
                            {
                                imageInfo = string.Format("图像大小：{0}x{1};鼠标坐标：{2},{3};灰度：{4}",
                                   this.VisionImage.Width,
                                   this.VisionImage.Height,
                                   ImagePosition.X,
                                   ImagePosition.Y,
                                   this.VisionImage.GetPixel(ImagePosition.X, ImagePosition.Y).Grayscale);
                            }
                            // The measured height gets one pixel of padding, so the background
                            // strip is slightly taller than the text.
                            SizeF size = this.currentGraphics.MeasureString(imageInfo, imageInfoFont);
                            size = new SizeF(size.Width, size.Height + pixel);
                            //使用半透明的背景色
                            using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(80, Color.White)))
                            {
                                // verticalScroll.Value + Height / ZoomScale is the bottom edge of
                                // the visible area in image units, and subtracting the strip
                                // height puts the strip right above it. With Height 600, ZoomScale
                                // 2 and a scroll of 100, the bottom is 400 and a 10-unit strip
                                // starts at 390.
                                this.currentGraphics.FillRectangle(solidBrush, horizontalScroll.Value, verticalScroll.Value - size.Height + (float)(Height / ZoomScale), size.Width, size.Height);
                                this.currentGraphics.DrawString(imageInfo, imageInfoFont, Brushes.Red, horizontalScroll.Value + pixel, verticalScroll.Value + pixel - size.Height + (float)(Height / ZoomScale));
                            }
                        }
                    }
                }
            };

            // A change on the VisionImage reaches this handler, which runs the whole Image
            // pipeline again.
            this.ImageChange += new EventHandler(ImageBox_ImageChange);


            // Each mouse event goes to a handler that branches on ActiveTool. Drawing tools start
            // a shape on a press, grow it on a move and end it on a release.
            this.ImageMouseDown += new MouseEventHandler(imageBox_MouseDown);
            this.ImageMouseUp += new MouseEventHandler(imageBox_MouseUp);
            this.ImageMouseMove += new MouseEventHandler(imageBox_MouseMove);
            this.ImageMouseWheel += new MouseEventHandler(imageBox_MouseWheel);
        }

        void imageBox_MouseWheel(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Under the Selection tool, moving with no button pressed hit-tests the ROIs to set the
        /// cursor and highlight, and moving with the left button pressed drags a handle of the
        /// first editable ROI. Under any drawing tool the move updates the shape being drawn.
        /// </summary>
        void imageBox_MouseMove(object sender, MouseEventArgs e)
        {
            switch (ActiveTool)
            {
                case ViewerTools.Selection:
                    switch (e.Button)
                    {
                        case MouseButtons.None:
                            bool isFounded = false;
                            bool isChanged = false;
                            //选中ROI   
                            if (Roi.Items.Count > 0)
                            {
                                PointF start = this.ImagePosition;
                                for (int i = 0; i < Roi.Items.Count; i++)
                                {
                                    // Every item is reset to the default colour and Index 0 before
                                    // testing. An item therefore stays highlighted only if a hit
                                    // test on this move marks it again.
                                    Roi.Items[i].EditObj.color = Roi.DefaultColor;
                                    Roi.Items[i].EditObj.Index = 0;
                                }
                                // First pass: positioning and point contours are tested ahead of
                                // every other kind, and the first hit ends the search. When one of
                                // them is hit, the second pass is skipped.
                                for (int index = 0; index < Roi.Items.Count; index++)
                                {
                                    if (Roi.Items[index].Shape is PositioningContour)
                                    {
                                        if (PositioningContour.UpdatePositioningCursor(this, index, start, ref isChanged))
                                        {
                                            isFounded = true;
                                            break;
                                        }
                                    }
                                    else if (Roi.Items[index].Shape is PointContour)
                                    {
                                        if (PointContour.HitTestPoint(this, index, start, ref isChanged))
                                        {
                                            isFounded = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isFounded)
                                {
                                    // The loop runs Count + 1 times. The extra index is reached
                                    // only when no contour reported a hit, and it then sets the
                                    // default cursor and forces isChanged, so the box repaints
                                    // without any highlight. A hit breaks out early, which leaves
                                    // the cursor that the contour set.
                                    for (int index = 0; index < Roi.Items.Count + 1; index++)
                                    {
                                        if (index == Roi.Items.Count)
                                        {
                                            isChanged = true;
                                            this.Cursor = Cursors.Default;
                                        }
                                        else
                                        {
                                            if (Roi.Items[index].Shape is LineContour)
                                            {
                                                if (LineContour.CheckLineHitAndSetCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is PolylineContour)
                                            {
                                                if (PolylineContour.HitTestPolyline(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is PolygonContour)
                                            {
                                                if (PolygonContour.HitTestPolygon(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is CurveContour)
                                            {
                                                if (CurveContour.CheckCurveHitAndSetCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is ArcContour)
                                            {
                                                if (ArcContour.SetHoverCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is Arc1Contour)
                                            {
                                                if (Arc1Contour.SetHoverCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is OvalContour)
                                            {
                                                if (OvalContour.SetHandleCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is AnnulusContour)
                                            {
                                                if (AnnulusContour.UpdateHoverCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is RectangleContour)
                                            {
                                                if (RectangleContour.UpdateRectangleCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is RotatedRectangleContour)
                                            {
                                                if (RotatedRectangleContour.UpdateHoverCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is FreehandRegionContour)
                                            {
                                                if (FreehandRegionContour.CheckFreehandRegionHitAndSetCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                            else if (Roi.Items[index].Shape is FreehandLineContour)
                                            {
                                                if (FreehandLineContour.CheckFreehandLineHitAndSetCursor(this, index, start, ref isChanged))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The box repaints only when a hit test or the no-hit case
                                // reported a change, which saves a repaint on each idle mouse
                                // move.
                                if (isChanged)
                                {
                                    this.Invalidate();
                                }
                            }
                            break;
                        case MouseButtons.Left:
                            // Only the first editable item is moved. The cursor goes back to
                            // default, the item's Type selects the contour method that applies the
                            // drag, and the break stops the search so one item changes per event.
                            for (int i = 0; i < Roi.Count; i++)
                            {
                                if (Roi.Items[i].IsEditable())
                                {
                                    this.Cursor = Cursors.Default;
                                    switch (Roi.Items[i].Type)
                                    {
                                        case Contour.ContourType.Positioning:
                                            PositioningContour.OnPositioningMove(this, i);
                                            break;
                                        case Contour.ContourType.Point:
                                            PointContour.DragPoint(this, i);
                                            break;
                                        case Contour.ContourType.Line:
                                            LineContour.MoveLineEditPoint(this, i);
                                            break;
                                        case Contour.ContourType.Polyline:
                                            PolylineContour.MoveEditedPolylineVertex(this, i);
                                            break;
                                        case Contour.ContourType.Polygon:
                                            PolygonContour.MoveEditedPolygonVertex(this, i);
                                            break;
                                        case Contour.ContourType.Curve:
                                            CurveContour.MoveCurveEditPoint(this, i);
                                            break;
                                        case Contour.ContourType.Rectangle:
                                            RectangleContour.ResizeRectangleByHandle(this, i);
                                            break;
                                        case Contour.ContourType.RotatedRectangle:
                                            RotatedRectangleContour.DragHandle(this, i);
                                            break;
                                        case Contour.ContourType.Arc:
                                            ArcContour.MoveHandle(this, i);
                                            break;
                                        case Contour.ContourType.Arc1:
                                            Arc1Contour.MoveHandle(this, i);
                                            break;
                                        case Contour.ContourType.Oval:
                                            OvalContour.ResizeOvalByHandle(this, i);
                                            break;
                                        case Contour.ContourType.Annulus:
                                            AnnulusContour.DragHandle(this, i);
                                            break;
                                        case Contour.ContourType.FreehandRegion:
                                            FreehandRegionContour.MoveFreehandRegionEditPoint(this, i);
                                            break;
                                        case Contour.ContourType.FreehandLine:
                                            FreehandLineContour.MoveFreehandLineEditPoint(this, i);
                                            break;
                                    }
                                    break;
                                }
                            }
                            break;
                    }
                    break;
                // Under a drawing tool, a move updates the shape under construction whatever
                // button is held. Each contour class decides for itself whether a shape is in
                // progress.
                case ViewerTools.Line:
                    LineContour.UpdateLineEnd(this);
                    break;

                case ViewerTools.Arc:
                    ArcContour.DragRadius(this);
                    break;

                case ViewerTools.Arc1:
                    Arc1Contour.DragEndPoint(this);
                    break;

                case ViewerTools.Oval:
                    OvalContour.UpdateDrawnOval(this);
                    break;

                case ViewerTools.Polyline:
                    PolylineContour.UpdatePolylinePreview(this);
                    break;

                case ViewerTools.Polygon:
                    PolygonContour.UpdatePolygonPreview(this);
                    break;

                case ViewerTools.Curve:
                    CurveContour.MoveLastCurvePoint(this);
                    break;

                case ViewerTools.Rectangle:
                    RectangleContour.ResizeDrawingRectangle(this);
                    break;

                case ViewerTools.RotatedRectangle:
                    RotatedRectangleContour.ResizeWhileDrawing(this);
                    break;

                case ViewerTools.Annulus:
                    AnnulusContour.ResetInnerRadius(this);
                    break;

                case ViewerTools.Freehand:
                    FreehandRegionContour.AddFreehandRegionPoint(this);
                    break;

                case ViewerTools.FreehandLine:
                    FreehandLineContour.AddFreehandLinePoint(this);
                    break;
            }

        }

        /// <summary>
        /// Releasing any button ends the shapes that are drawn by dragging.
        /// </summary>
        void imageBox_MouseUp(object sender, MouseEventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Polygon, polyline and curve shapes are built click by click, so a release does not end
        /// them; a right click in imageBox_MouseDown closes them. Tools not listed do nothing on
        /// release.
        /// </summary>
        private void Finish()
        {
            switch (ActiveTool)
            {
                case ViewerTools.Arc:
                    ArcContour.EndDrawing(this);
                    break;
                case ViewerTools.Arc1:
                    Arc1Contour.EndDrawing(this);
                    break;

                case ViewerTools.Oval:
                    OvalContour.FinishDrawing(this);
                    break;

                case ViewerTools.Rectangle:
                    RectangleContour.EndRectangleCreation(this);
                    break;

                case ViewerTools.RotatedRectangle:
                    RotatedRectangleContour.EndDrawing(this);
                    break;

                case ViewerTools.Annulus:
                    AnnulusContour.EndDrawing(this);
                    break;

                case ViewerTools.Freehand:
                    FreehandRegionContour.EndFreehandRegion(this);
                    break;

                case ViewerTools.FreehandLine:
                    FreehandLineContour.EndFreehandLine(this);
                    break;

                case ViewerTools.Polygon:
                case ViewerTools.Polyline:
                case ViewerTools.Curve:
                    break;
            }
        }
        /// <summary>
        /// Left and middle buttons act alike. Under Selection, the first editable ROI of a
        /// handle-based kind is synced to its handle before a drag; other kinds need no sync. The
        /// right button only closes click-built shapes.
        /// </summary>
        void imageBox_MouseDown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Middle:
                case MouseButtons.Left:
                    switch (ActiveTool)
                    {
                        case ViewerTools.Selection:
                            for (int i = 0; i < Roi.Items.Count; i++)
                                if (Roi.Items[i].IsEditable())
                                {
                                    switch (Roi.Items[i].Type)
                                    {
                                        case Contour.ContourType.Rectangle:
                                            RectangleContour.SyncRoiPointToEdit(this, i);
                                            break;
                                        case Contour.ContourType.RotatedRectangle:
                                            RotatedRectangleContour.SyncRoiWithShape(this, i);
                                            break;
                                        case Contour.ContourType.Arc:
                                            ArcContour.SetRoiToHandle(this, i);
                                            break;

                                        case Contour.ContourType.Arc1:
                                            Arc1Contour.SetRoiToHandle(this, i);
                                            break;
                                        case Contour.ContourType.Oval:
                                            OvalContour.SyncRoiHandle(this, i);
                                            break;
                                        case Contour.ContourType.Annulus:
                                            AnnulusContour.SyncHandlePosition(this, i);
                                            break;
                                    }
                                    break;
                                }
                            break;
                        case ViewerTools.ZoomIn:
                            // Zoom in multiplies by 1.2 and zoom out by 0.83333, about 1/1.2, so
                            // one click each way brings 1.0 to 1.2 and back to 0.99999.
                            this.ZoomScale = this.ZoomScale * 1.2;
                            break;
                        case ViewerTools.ZoomOut:
                            this.ZoomScale = this.ZoomScale * 0.83333;
                            break;
                        case ViewerTools.Point:
                            PointContour.OnSetCrossHair(this);
                            break;
                        case ViewerTools.Line:
                            LineContour.BeginLine(this);
                            break;
                        case ViewerTools.Rectangle:
                            RectangleContour.BeginRectangleCreation(this);
                            break;

                        case ViewerTools.RotatedRectangle:
                            RotatedRectangleContour.BeginDrawing(this);
                            break;

                        case ViewerTools.Arc:
                            ArcContour.BeginDrawing(this);
                            break;

                        case ViewerTools.Arc1:
                            Arc1Contour.BeginDrawing(this);
                            break;

                        case ViewerTools.Oval:
                            OvalContour.StartDrawing(this);
                            break;

                        case ViewerTools.Annulus:
                            AnnulusContour.BeginDrawing(this);
                            break;

                        case ViewerTools.Polyline:
                            PolylineContour.AddPolylineVertex(this);
                            break;

                        case ViewerTools.Polygon:
                            PolygonContour.AddPolygonVertex(this);
                            break;

                        case ViewerTools.Curve:
                            CurveContour.BeginCurve(this);
                            break;

                        case ViewerTools.Freehand:
                            FreehandRegionContour.BeginFreehandRegion(this);
                            break;

                        case ViewerTools.FreehandLine:
                            FreehandLineContour.BeginFreehandLine(this);
                            break;

                        // Pan needs nothing here; panning is left to the base control.
                        case ViewerTools.Pan:
                            break;
                    }
                    break;
                case MouseButtons.Right:
                    switch (ActiveTool)
                    {
                        case ViewerTools.Polyline:
                            // Roi.isDirty marks a click-built shape still being drawn. Its last
                            // point is removed. If fewer than two points remain, the whole item is
                            // dropped: a polyline with points A, B and C keeps A and B, but one
                            // with only A and B keeps only A and is removed. The flags are cleared
                            // either way, so a second right click does nothing.
                            if (Roi.isDirty)
                            {
                                Roi.Items[Roi.Count - 1].isDirty = false;
                                PolylineContour tmpPolyline = (PolylineContour)Roi.Items[Roi.Count - 1].EditObj.obj;
                                tmpPolyline.Points.RemoveAt(tmpPolyline.Points.Count - 1);
                                if (tmpPolyline.Points.Count < 2)
                                {
                                    Roi.RemoveAt(Roi.Count - 1);
                                }
                                else
                                {
                                    this.Invalidate();
                                }
                                Roi.isDirty = false;
                            }
                            break;
                        case ViewerTools.Polygon:
                            if (Roi.isDirty)
                            {
                                Roi.Items[Roi.Count - 1].isDirty = false;
                                PolygonContour tmpPolygon = (PolygonContour)Roi.Items[Roi.Count - 1].EditObj.obj;
                                tmpPolygon.Points.RemoveAt(tmpPolygon.Points.Count - 1);
                                if (tmpPolygon.Points.Count < 2)
                                {
                                    Roi.RemoveAt(Roi.Count - 1);
                                }
                                else
                                {
                                    // A polygon that stays also switches its drawing mode to
                                    // DrawValue, which the polyline and curve branches do not do.
                                    Roi.Items[Roi.Count - 1].EditObj.Mode = Overlay.Overlay.DrawingMode.DrawValue;
                                    this.Invalidate();
                                }
                                Roi.isDirty = false;
                            }
                            break;
                        case ViewerTools.Curve:
                            if (Roi.isDirty)
                            {
                                Roi.Items[Roi.Count - 1].isDirty = false;
                                CurveContour tmpCurve = (CurveContour)Roi.Items[Roi.Count - 1].EditObj.obj;
                                tmpCurve.Points.RemoveAt(tmpCurve.Points.Count - 1);
                                if (tmpCurve.Points.Count < 2)
                                {
                                    Roi.RemoveAt(Roi.Count - 1);
                                }
                                else
                                {
                                    this.Invalidate();
                                }
                                Roi.isDirty = false;
                            }
                            break;
                    }
                    break;
            }

        }

        /// <summary>
        /// Re-reads the VisionImage's image so every change on it runs through the operations
        /// again.
        /// </summary>
        void ImageBox_ImageChange(object sender, EventArgs e)
        {
            this.Image = _visionImage.Image;
        }

        #region variables

        /// <summary>
        /// Operations are applied in list order to every new source image; the push, pop and clear
        /// methods below change the list and re-run the pipeline.
        /// </summary>
        private List<Operation> _operations;
        #endregion

        #region display image
        private ImageBox.FunctionalModeOption _functionalModeOption = FunctionalModeOption.Everything;

        /// <summary>
        /// The functional mode for this Image box
        /// </summary>
        [Bindable(false)]
        [DefaultValue(FunctionalModeOption.Everything)]
        [Category("Design")]
        public ImageBox.FunctionalModeOption FunctionalMode
        {
            get
            {
                return _functionalModeOption;
            }
            set
            {
                // Setting the same mode again returns at once, so OnFunctionalModeChanged is
                // raised only on a real change.
                if (_functionalModeOption == value)
                {
                    return;
                }
                // The mode is a set of flags. PanAndZoom turns panning and zooming on,
                // RightClickMenu shows the menu items, and the ROI options item, which holds the
                // zoom entries, needs both. With RightClickMenu alone (1), the file, operations
                // and loupe items show and ROI options stays hidden.
                this.PanableAndZoomable = (value & FunctionalModeOption.PanAndZoom) != 0;
                bool showMenu = ((value & FunctionalModeOption.RightClickMenu) != 0);
                foreach (ToolStripMenuItem item in _popupMenu.Items)
                {
                    if (item == setRoiFunctionsToolStripMenuItem)
                    {
                        item.Visible = showMenu && this.PanableAndZoomable;
                    }
                    else
                        item.Visible = showMenu;

                }

                // The field is stored after the menu update and before the event, so handlers read
                // the new mode.
                _functionalModeOption = value;

                if (OnFunctionalModeChanged != null)
                    OnFunctionalModeChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when functional mode is changed
        /// </summary>
        public event EventHandler OnFunctionalModeChanged;

        /// <summary>
        /// Converts the mouse position to image coordinates for the loupe: divide by ZoomScale,
        /// then add the scroll value when that bar is visible. A mouse at (100, 50) with ZoomScale
        /// 2 and a horizontal scroll of 30 gives (80, 25).
        /// </summary>
        private void imageBox_LoupeMouseMove(object sender, MouseEventArgs e)
        {
            int imgX = (int)(e.Location.X / ZoomScale);
            int imgY = (int)(e.Location.Y / ZoomScale);

            if (hasLoupeForm())
            {
                int baseX = HorizontalScrollBar.Visible ? HorizontalScrollBar.Value : 0;
                int baseY = VerticalScrollBar.Visible ? VerticalScrollBar.Value : 0;
                //显示放大镜
                getLoupeControl().Loupe(new Point(imgX + baseX, imgY + baseY));
            }
        }

        private bool hasLoupeForm()
        {
            return loupeForm != null;
        }

        /// <summary>
        /// SetLoupe passes true only when there is no loupe, so true always creates and shows a
        /// fresh form. That form is told when it closes and is given the current operation list.
        /// False brings the open form to the front instead of closing it.
        /// </summary>
        private void setHasLoupeForm(bool value)
        {
            if (value)
            {
                if (loupeForm == null)
                {
                    loupeForm = new ImageViewerForm(this);

                }
                loupeForm.Show();
                loupeForm.FormClosed += LoupeForm_Closed;
                getLoupeControl().UpdateImageInfo(_operations);

                // Assigning Image to itself runs the setter again, so the new loupe receives the
                // current displayed image through the loupe branch there.
                this.Image = this.Image;
            }
            else
            {
                if (loupeForm != null)
                    loupeForm.Focus();
            }
        }

        /// <summary>
        /// Returns null when no loupe is open; the callers here check hasLoupeForm or loupeForm
        /// first.
        /// </summary>
        private ImageCanvas getLoupeControl()
        {
            if (!hasLoupeForm())
                return null;
            return loupeForm.Canvas();
        }


        /// <summary>
        /// The getter returns the unprocessed source; DisplayedImage holds what is actually shown.
        /// The setter runs the operation pipeline and hands the result to DisplayedImage.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IInputArray Image
        {
            get
            {
                return sourceImage;
            }
            set
            {
                // Assignments during or after disposal are ignored, so late frames from another
                // thread do not touch released resources.
                if (this.Disposing || this.IsDisposed)
                {
                    return;
                }

                // Invoke waits for the UI thread to run the assignment, so the caller returns only
                // after the image has been processed and shown.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => this.Image = value));
                    return;
                }

                // The null states before and after decide the menu changes: items are enabled on a
                // change from no image to an image, and disabled whenever the new image is null.
                bool imageWasNull = (sourceImage == null);
                bool newImageIsNull = (value == null);
                // An image shown that is not the source was made by the operations, and belongs
                // to the box, which releases it once this run has replaced it.
                IInputArray ownImage = currentImageDisplayed != sourceImage ? currentImageDisplayed : null;
                // sourceImage is replaced before the operations run, so Image returns the new
                // source while img carries the working result.
                IInputArray img = sourceImage = value;
                if (!newImageIsNull)
                {
                    if (imageWasNull)
                    {
                        imageOperationsToolStripMenuItem.Enabled = true;
                        setRoiFunctionsToolStripMenuItem.Enabled = true;
                        saveImageToolStripMenuItem.Enabled = true;
                        loupeToolStripMenuItem.Enabled = true;

                    }
                    // Operations that return void change the image in place, so the first one
                    // works on a clone and the source stays as it was. Operations that return an
                    // image replace img, and the image they replace is disposed only when the
                    // pipeline itself made it. With the list [in-place A, returning B]: clone C, A
                    // changes C, B makes D from C, C is disposed, and D is shown.
                    if (_operations.Count > 0)
                    {
                        bool imageChanged = false;
                        foreach (Operation operation in _operations)
                        {
                            if (operation.Method.ReturnType == typeof(void))
                            {
                                if (!imageChanged)
                                {
                                    // The first in-place operation works on a copy of the source's
                                    // own type, so the source stays as it was for the next run.
                                    img = (IInputArray)img.GetType().GetMethod("Clone", Type.EmptyTypes).Invoke(img, null);
                                    imageChanged = true;
                                }
                                operation.InvokeMethod(img);
                            }
                            else
                            {
                                // The return type is matched by the interface name IInputArray.
                                // Any other non-void return throws, and PushOperation then removes
                                // that operation and rethrows.
                                if (operation.Method.ReturnType.GetInterface(typeof(IInputArray).Name) != null)
                                {
                                    IInputArray oldImage = null;
                                    if (imageChanged)
                                    {
                                        oldImage = img;
                                    }
                                    imageChanged = true;
                                    img = operation.InvokeMethod(img) as IInputArray;
                                    if (oldImage != null)
                                    {
                                        oldImage.Dispose(); //release the intermediate images
                                    }
                                }
                                else
                                {
                                    throw new NotImplementedException("Unknown return type from drawing function");
                                }
                            }
                        }

                    }
                    // The loupe gets the final image, and a synthetic mouse move at the cursor's
                    // current position redraws its magnified area without waiting for the user to
                    // move the mouse.
                    if (hasLoupeForm())
                    {

                        getLoupeControl().UpdateImageInfo(img);
                        Point p = PointToClient(Cursor.Position);
                        imageBox_LoupeMouseMove(this, new MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, p.X, p.Y, 0));

                    }
                }
                else
                {
                    imageOperationsToolStripMenuItem.Enabled = false;
                    setRoiFunctionsToolStripMenuItem.Enabled = false;
                    saveImageToolStripMenuItem.Enabled = false;
                    loupeToolStripMenuItem.Enabled = false;
                }

                // DisplayedImage is set before the old pipeline result is released, so nothing
                // still shows a disposed image. With no operations img is the source itself, so
                // only results made by operations are ever disposed here.
                DisplayedImage = img;
                if (ownImage != null && ownImage != img)
                {
                    ownImage.Dispose();
                }
            }
        }

        /// <summary>
        /// The image that is actually displayed (after the operation been applied)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IInputArray DisplayedImage
        {
            // Each assignment replaces the base control's bitmap with a new conversion of the
            // image, rebuilds the operations menu for the image's type unless the mode is Minimum,
            // feeds the loupe, and resets the scroll bars.
            get
            {
                return currentImageDisplayed;
            }
            set
            {
                // The previous bitmap was created by this setter, so it is disposed before being
                // replaced.
                if (base.Image != null)
                {
                    base.Image.Dispose();
                }
                currentImageDisplayed = value;

                if (currentImageDisplayed != null)
                {
                    if (_functionalModeOption != FunctionalModeOption.Minimum)
                    {
                        CreateImageOperationsMenuItem(currentImageDisplayed);
                    }

                    using (InputArray iaImage = currentImageDisplayed.GetInputArray())
                        using (Mat matImage = iaImage.GetMat())
                        {
                            // The Mat is converted to a new bitmap, so the base control draws its
                            // own copy, which the next assignment disposes.
                            base.Image = matImage.ToBitmap(false);
                        }

                    // Displays are counted between loupe reports. Once more than one second has
                    // passed since the last report, the count is sent and reset. At 25 frames a
                    // second, each report shows about 25.
                    if (hasLoupeForm())
                    {
                        getLoupeControl().UpdateImageInfo(currentImageDisplayed);
                        TimeSpan elapsed = DateTime.Now.Subtract(fetchStartTime);
                        if (elapsed.TotalSeconds > 1)
                        {
                            getLoupeControl().UpdateFrameInfo(numImageDisplayed);
                            fetchStartTime = DateTime.Now;
                            numImageDisplayed = 0;
                        }
                        else
                        {
                            numImageDisplayed++;
                        }
                    }
                }
                else
                {
                    base.Image = null;

                }
                // The scroll ranges follow the new image's size, which centres a small image.
                setScrollBars();
            }
        }

        #endregion
        #region ViewerImage
        /// <summary>
        /// Get or set the visual image
        /// </summary>
        [Browsable(true)]
        [Category("外观")]
        [Description("图像")]
        public VisionImage VisionImage
        {
            // Assigning the same instance does nothing. Otherwise the handlers move from the old
            // image to the new one, and the old VisionImage is disposed, so a caller must not keep
            // using an image once another has replaced it.
            get
            {
                return _visionImage;
            }
            set
            {
                if (this._visionImage == value)
                    return;
                VisionImage tmpImg = this._visionImage;
                //Detact old control
                if (this._visionImage != null)
                {
                    this._visionImage.ImageChanged -= new VisionImage.ImageChangedEventHandler(NewVisionImage_ImageChanged);
                    this._visionImage.Overlays.OverlaysChanged -= new Overlays.OverlaysChangedEventHandler(Overlays_OverlaysChanged);
                }
                //set value
                this._visionImage = value;
                //Attach new control
                if (this._visionImage != null)
                {
                    this._visionImage.ImageChanged += new VisionImage.ImageChangedEventHandler(NewVisionImage_ImageChanged);
                    this._visionImage.Overlays.OverlaysChanged += new Overlays.OverlaysChangedEventHandler(Overlays_OverlaysChanged);
                }
                if (tmpImg != null)
                    tmpImg.Dispose();
                // In design mode the image is not pushed, so the designer does not run the
                // pipeline.
                if (!IsDesignMode)
                {
                    if (this._visionImage != null)
                        this.Image = this._visionImage.Image;
                    else
                        this.Image = null;
                }
            }
        }

        void Overlays_OverlaysChanged(Overlay.Overlay c)
        {
            // Invoke runs Refresh on the UI thread and waits for it. Before the control's handle
            // is created there is nothing to refresh, and its first paint draws the overlays.
            if (this.IsHandleCreated)
                this.Invoke(new Action(Refresh));
        }

        void NewVisionImage_ImageChanged(object sender)
        {
            // ImageChange's first listener, ImageBox_ImageChange, shows the new image.
            if (!IsDesignMode)
                HandleImageChanged(sender);
        }

        /// <summary>
        /// 判断是否是设计模式
        /// </summary>
        public static bool IsDesignMode
        {
            // Static, so it describes the running process rather than this instance. It reports
            // design mode when LicenseManager says design time, or when the host process is named
            // devenv.
            get
            {
                if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
                {
                    return true;
                }
                if (Process.GetCurrentProcess().ProcessName == "devenv")
                {
                    return true;
                }
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Set a visionImage as the source for the viewer
        /// </summary>
        /// <param name="image"></param>
        public void Attach(VisionImage image)
        {
            // Replacing the attached image disposes the one attached before, because the
            // VisionImage setter disposes it.
            this.VisionImage = image;
        }



        /// <summary>
        /// Push a new operation into the pipeline
        /// </summary>
        /// <param name="operation">The operation</param> 
        public void PushOperation(Operation operation)
        {
            // The operation is added, the loupe's list is updated, and the image is re-run at
            // once, so the effect shows as soon as the operation is pushed.
            _operations.Add(operation);

            if (loupeForm != null)
            {
                getLoupeControl().UpdateImageInfo(_operations);
            };
            try
            {
                //refresh image
                this.Image = this.Image;
            }
            catch
            {
                // If the pipeline throws with the new operation, PopOperation removes it and
                // re-runs without it before the exception is rethrown, so the list and the display
                // go back to their earlier state.
                PopOperation();
                throw;
            }
        }

        /// <summary>
        /// Clear all operations
        /// </summary>
        public void ClearOperation()
        {
            // Clearing shows the plain source again, because the self-assignment re-runs the
            // pipeline with an empty list.
            _operations.Clear();
            if (loupeForm != null)
                getLoupeControl().UpdateImageInfo(_operations);
            this.Image = this.Image;
        }

        /// <summary>
        /// Pop the last operation
        /// </summary>
        public void PopOperation()
        {
            // Popping an empty list does nothing and does not refresh the image.
            if (_operations.Count > 0)
            {
                _operations.RemoveAt(_operations.Count - 1);
                if (loupeForm != null)
                    getLoupeControl().UpdateImageInfo(_operations);
                this.Image = this.Image;
            }
        }

        /// <summary>
        /// Builds nested menus from '|'-separated keys. The text before the first bar becomes a
        /// submenu, and the rest is handled by a recursive call, which turns an empty key into
        /// clickable method items. Keys "Filter|Blur" and "Filter|Edge" give Filter &gt; Blur &gt;
        /// method and Filter &gt; Edge &gt; method. Submenus and leaves are sorted by name, and
        /// submenus are listed first.
        /// </summary>
        private ToolStripMenuItem[] ToolStripMenuItemsFromPairs(IEnumerable<KeyValuePair<string, MethodInfo>> source)
        {
            List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();
            SortedDictionary<string, List<KeyValuePair<string, MethodInfo>>> subMenuItems = new SortedDictionary<string, List<KeyValuePair<string, MethodInfo>>>();
            SortedDictionary<string, MethodInfo> menuItemsWithoutKeys = new SortedDictionary<string, MethodInfo>();
            foreach (KeyValuePair<string, MethodInfo> pair in source)
            {
                if (String.IsNullOrEmpty(pair.Key))
                {
                    // Leaf items are keyed by the method's signature string, which sorts them and
                    // tells overloads apart.
                    menuItemsWithoutKeys.Add(pair.Value.ToString(), pair.Value);
                }
                else
                {
                    int firstBarIndex = pair.Key.IndexOf('|');
                    string mainKey;
                    string subKey;
                    if (firstBarIndex == -1)
                    {
                        mainKey = pair.Key;
                        subKey = String.Empty;
                    }
                    else
                    {
                        mainKey = pair.Key.Substring(0, firstBarIndex);
                        subKey = pair.Key.Substring(firstBarIndex + 1, pair.Key.Length - firstBarIndex - 1);
                    }

                    if (!subMenuItems.ContainsKey(mainKey))
                    {
                        subMenuItems.Add(mainKey, new List<KeyValuePair<string, MethodInfo>>());
                    }

                    subMenuItems[mainKey].Add(new KeyValuePair<string, MethodInfo>(subKey, pair.Value));
                }
            }

            //add all key started sub items
            foreach (string key in subMenuItems.Keys)
            {
                ToolStripMenuItem item = new ToolStripMenuItem() { Text = key };
                item.DropDownItems.AddRange(ToolStripMenuItemsFromPairs(subMenuItems[key]));
                items.Add(item);
            }

            //add all non key items
            foreach (MethodInfo m in menuItemsWithoutKeys.Values)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Size = new Size(152, 22);
                Type[] genericArgs = m.GetGenericArguments();
                string typeName = genericArgs.Length == 0 ? String.Empty : String.Format("<{0}>", string.Join(",", Array.ConvertAll<Type, string>(m.GetGenericArguments(), Convert.ToString)));
                // The label is the method name with one leading underscore removed, then any
                // generic arguments in angle brackets, then the parameter names. A method _Scale
                // with parameters x and y shows as "Scale (x, y)".
                item.Text = String.Format("{0}{1} ({2})", (m.Name.Substring(0, 1).Equals("_") ? m.Name.Substring(1, m.Name.Length - 1) : m.Name), typeName, String.Join(", ", Array.ConvertAll<ParameterInfo, string>(m.GetParameters(), delegate (ParameterInfo info) { return info.Name; })));
                // Each handler keeps its own copy of the method, so a click runs the method of the
                // item that was clicked.
                MethodInfo capture_m = m;
                item.Click += delegate (Object o, EventArgs e)
                {
                    // The user is prompted for arguments, and null means cancel. If the operation
                    // fails, the message is shown, using the inner exception when there is one,
                    // and the prompt opens again with the previous arguments. For a method with no
                    // parameters a retry would fail the same way, so the loop ends.
                    object[] parameters = null;
                    while (true)
                    {
                        parameters = ParameterPrompter.PromptForParameters(capture_m, parameters);
                        if (parameters == null)
                            break;
                        Operation operation = new Operation(capture_m, parameters);
                        try
                        {
                            this.PushOperation(operation);
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show((exception.InnerException ?? exception).Message);
                            if (capture_m.GetParameters().Length == 0)
                                break;
                            continue;
                        }
                        break;
                    }
                };
                items.Add(item);
            }

            return items.ToArray();
        }

        //先保存成员变量
        private System.DateTime fetchStartTime = System.DateTime.Now;
        private int numImageDisplayed = 0;
        private VisionImage _visionImage;
        /// <summary>
        /// Null whenever no loupe window is open; the form's close handler clears it, so the next
        /// toggle creates a new form.
        /// </summary>
        private ImageViewerForm loupeForm;

        /// <summary>
        /// Load errors, such as an unreadable file, are shown in a message box and leave the
        /// current image unchanged.
        /// </summary>
        private void openFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string fileName = openFileDialog2.FileName;
                    // Files are loaded as 3-channel 8-bit BGR whatever their format on disk, and
                    // replace the VisionImage's image, which shows them like an attached image.
                    this.VisionImage.Image = new Image<Bgr, Byte>(fileName);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                }
            }
        }

        /// <summary>
        /// Saves DisplayedImage, the result of the operations, not the source. The file format
        /// follows the chosen extension. Called off the UI thread, the save is run there through
        /// Invoke.
        /// </summary>
        private void saveImageTSMItem(object sender, EventArgs e)
        {
            if (_saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if (this.InvokeRequired)
                        this.Invoke(new Action(SaveDisplayedImage));
                    else
                        using (InputArray ia = DisplayedImage.GetInputArray())
                            using (Mat mat = ia.GetMat())
                                mat.Save(_saveFileDialog.FileName);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                }
            }
        }

        private ContextMenuStrip _popupMenu;
        private IContainer components;
        private IInputArray sourceImage;
        /// <summary>
        /// Menu items per image type, so reflection over an image type's methods happens only once
        /// and later images of that type reuse the same items.
        /// </summary>
        private Dictionary<Type, ToolStripMenuItem[]> _imgOperationItemCache = new Dictionary<Type, ToolStripMenuItem[]>();
        private ToolStripMenuItem loupeToolStripMenuItem;

        /// <summary>
        /// Called on every displayed image. The dropdown is cleared and refilled from the cache,
        /// building the items with reflection only for a type not seen before.
        /// </summary>
        private void CreateImageOperationsMenuItem(IInputArray img)
        {
            Type imageType = img.GetType();
            imageOperationsToolStripMenuItem.DropDownItems.Clear();
            if (!_imgOperationItemCache.ContainsKey(imageType))
            {
                _imgOperationItemCache.Add(imageType, ToolStripMenuItemsFromPairs(ReflectIImage.GetImageMethods(img)));
            }

            imageOperationsToolStripMenuItem.DropDownItems.AddRange(_imgOperationItemCache[imageType]);
        }

        /// <summary>
        /// The image the pipeline produced. It is the source itself when there are no operations,
        /// and otherwise an image the box owns and releases when it is replaced.
        /// </summary>
        private IInputArray currentImageDisplayed;
        private ToolStripMenuItem zoomInToolStripMenuItem;
        private ToolStripMenuItem zoomOutToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;

        /// <summary>
        /// Opens a loupe when there is none; otherwise brings the open one to the front.
        /// </summary>
        private void SetLoupe(object sender, EventArgs e)
        {
            setHasLoupeForm(!hasLoupeForm());
        }
        /// <summary>
        /// The loupe form is disposed together with the components, and both only when disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    if (hasLoupeForm())
                        loupeForm.Dispose();
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu: File with open and save, an operations item that DisplayedImage
        /// fills, ROI options with zoom in, zoom out and 100%, and the loupe toggle. The box's
        /// MouseMove event drives the loupe position.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            _popupMenu = new System.Windows.Forms.ContextMenuStrip(components);
            fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            openFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            saveImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            imageOperationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            setRoiFunctionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            zoom100ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            loupeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            _saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            _popupMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // _popupMenu
            // 
            _popupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                fileToolStripMenuItem,
                imageOperationsToolStripMenuItem,
                setRoiFunctionsToolStripMenuItem,
                loupeToolStripMenuItem
            });
            _popupMenu.Name = "_popupMenu";
            _popupMenu.Size = new System.Drawing.Size(117, 92);
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
              {
                   openFileToolStripMenuItem,
                   saveImageToolStripMenuItem
              });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            fileToolStripMenuItem.Text = "文件";
            // 
            // openFileToolStripMenuItem
            //
            openFileToolStripMenuItem.Name = "setupImageOperationsTSMItem";
            openFileToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
            openFileToolStripMenuItem.Text = "打开文件";
            openFileToolStripMenuItem.Click += new EventHandler(openFile_Click);
            // 
            // saveImageToolStripMenuItem
            //
            saveImageToolStripMenuItem.Name = "saveImageToolStripMenuItem";
            saveImageToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
            saveImageToolStripMenuItem.Text = "图像保存";
            saveImageToolStripMenuItem.Click += new EventHandler(saveImageTSMItem);
            // 
            // imageOperationsToolStripMenuItem
            // 
            imageOperationsToolStripMenuItem.Name = "imageOperationsToolStripMenuItem";
            imageOperationsToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            imageOperationsToolStripMenuItem.Text = "图像操作";
            // 
            // setRoiFunctionsToolStripMenuItem
            // 
            setRoiFunctionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
              {
                   zoomInToolStripMenuItem,
                  zoomOutToolStripMenuItem,
                  zoom100ToolStripMenuItem
              });
            setRoiFunctionsToolStripMenuItem.Name = "setRoiFunctionsToolStripMenuItem";
            setRoiFunctionsToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            setRoiFunctionsToolStripMenuItem.Text = "Roi选项";
            // 
            // zoomInToolStripMenuItem
            //
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            this.zoomInToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
            zoomInToolStripMenuItem.Text = "放大";
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripMenuItem_Click);

            //
            // zoomOutToolStripMenuItem
            //

            this.zoomOutToolStripMenuItem.Name = "delToolStripMenuItem";
            this.zoomOutToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
            this.zoomOutToolStripMenuItem.Text = "缩小";
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripMenuItem_Click);

            // 
            // zoom100ToolStripMenuItem
            //

            this.zoom100ToolStripMenuItem.Name = "zoom100ToolStripMenuItem";
            this.zoom100ToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
            this.zoom100ToolStripMenuItem.Text = "放大倍数100";
            this.zoom100ToolStripMenuItem.Click += new System.EventHandler(this.zoom100ToolStripMenuItem_Click);

            // 
            // loupeToolStripMenuItem
            //
            loupeToolStripMenuItem.Name = "brightnessToolStripMenuItem";
            loupeToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            loupeToolStripMenuItem.Text = "放大镜";
            loupeToolStripMenuItem.Click += new System.EventHandler(SetLoupe);

            // 
            // openFileDialog2
            //
            openFileDialog2.Filter = "All Image Files (*.bmp,*.jpg,*.png,*.tif)|*.bmp;*.jpg;*.png;*.tif";
            openFileDialog2.Title = "打开文件";
            // 
            // _saveFileDialog
            //   
            _saveFileDialog.Filter = "All Image Files (*.bmp,*.jpg,*.png,*.tif)|*.bmp;*.jpg;*.png;*.tif";
            _saveFileDialog.Title = "保存图像";

            // 
            this.ContextMenuStrip = this._popupMenu;
            this.Size = new System.Drawing.Size(0, 0);
            this.TabIndex = 2;
            // 
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(imageBox_LoupeMouseMove);

            _popupMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }
        private System.Windows.Forms.ToolStripMenuItem zoom100ToolStripMenuItem;
        private ToolStripMenuItem imageOperationsToolStripMenuItem;
        private ToolStripMenuItem openFileToolStripMenuItem;
        private ToolStripMenuItem saveImageToolStripMenuItem;
        private ToolStripMenuItem setRoiFunctionsToolStripMenuItem;
        private OpenFileDialog openFileDialog2;
        private SaveFileDialog _saveFileDialog;

        /// <summary>
        /// Zooms only when an image is set. Zoom in multiplies by 1.2 and zoom out divides by 1.2,
        /// anchored at the point (0, 0).
        /// </summary>
        private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Image != null)
                this.SetZoomScale(this.ZoomScale * 1.2, new Point());
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Image != null)
                this.SetZoomScale(this.ZoomScale / 1.2, new Point());
        }

        /// <summary>
        /// Resets to ZoomScale 1, where one image pixel takes one screen pixel.
        /// </summary>
        private void zoom100ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Image != null)
            {
                this.SetZoomScale(1d, new Point());
            }
        }

        /// <summary>
        /// Clearing the reference makes hasLoupeForm false, so the menu toggle opens a new loupe
        /// instead of focusing the closed one.
        /// </summary>
        private void LoupeForm_Closed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            loupeForm = null;
        }
        /// <summary>
        /// Saves the operations' result. Overlays, ROI contours and info panels are drawn only on
        /// the screen graphics, so the file holds none of them.
        /// </summary>
        private void SaveDisplayedImage()
        {
            using (InputArray ia = DisplayedImage.GetInputArray())
            using (Mat mat = ia.GetMat())
                mat.Save(_saveFileDialog.FileName);
        }

        /// <summary>
        /// The functional mode of the image box
        /// </summary>
        [Flags]
        public enum FunctionalModeOption
        {
            /// <summary>
            /// No menu and no pan or zoom
            /// </summary>
            Minimum = 0,
            /// <summary>
            /// The right click menu is shown
            /// </summary>
            RightClickMenu = 1,
            /// <summary>
            /// Pan and zoom are enabled
            /// </summary>
            PanAndZoom = 2,
            /// <summary>
            /// All functions are enabled
            /// </summary>
            Everything = 3
        }
    }
}
