/*
 * Defines four editable overlay shapes for an ImageBox: an open curve, a freehand line, a freehand
 * region, and a straight line with start and end points. Each class stores its geometry as
 * PointContour objects and offers a relative Move, an absolute MoveTo and a deep-copy Clone, plus
 * static mouse handlers. A Begin handler appends a new item to picMain.Roi and marks both the item
 * and the collection dirty. Mouse-move handlers then update the first dirty item. For the freehand
 * shapes an End handler clears the flags, and for the line a second click does. A hit check writes
 * a PosType code into EditObj.Index, and the matching edit-point handler later reads that code to
 * move either the whole shape or one point.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
	#region - Contour classes -

	/// <summary>
	///  Contour class
	/// </summary>
	#region - 曲線 Curve -   (高斯线)
	[Serializable()]
	public sealed class CurveContour : OpenContour
	{
		/// <summary>
		/// Hit codes stored in EditObj.Index: 0 means no hit, 1 means the whole curve, and values
		/// from 2 upward address single points, as MoveCurveEditPoint reads them.
		/// </summary>
		public enum PosType
		{
			None,
			Curve
		}

		#region - Constructor -

		/// <summary>
		/// Clears whatever points the base constructor may have placed, so a new curve starts
		/// empty.
		/// </summary>
		public CurveContour() : base()
		{ Points.Clear(); }

		/// <summary>
		/// Adds the given PointContour objects themselves, not copies, so moving this curve later
		/// also moves the caller's array entries. An empty array leaves Points as the base
		/// constructor set it, and a null array throws at Points.Length.
		/// </summary>
		public CurveContour(PointContour[] Points) : base()
		{
			if (Points.Length > 0)
			{
				this.Points.Clear();
				this.Points.AddRange(Points);
			}
		}

		/// <summary>
		/// The copy holds copies of the source's points, so moving one leaves the other in place.
		/// </summary>
		public CurveContour(CurveContour Curve)
		{
			this.Points.Clear();
			this.Points.AddRange(Curve.Points.ConvertAll(p => new PointContour(p)));
		}

		#endregion

		#region - Method -

		/// <summary>
		/// Shifts every point by (dx, dy), so the shape itself is unchanged. Example: points (1,1)
		/// and (4,5) moved by (2,0) become (3,1) and (6,5).
		/// </summary>
		public override void Move(Single dx, Single dy)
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

		/// <summary>
		/// Translates the curve so that point 0 lands on (dx, dy); here dx and dy are absolute
		/// coordinates, not offsets. Every other point keeps its offset from point 0.
		/// </summary>
		public override void MoveTo(Single dx, Single dy)
		{
			int count = this.Points.Count;
			if (count == 0) return;
			if (count == 1)
			{
				Points[0].X = dx;
				Points[0].Y = dy;
				return;
			}

			Single x, y;

			// Point 0's old position must be saved before the loop, because the loop overwrites
			// point 0 first and the other offsets are measured from its old place. Example: points
			// (10,10) and (14,13) moved to (0,0) give (0,0) and (4,3).
			x = Points[0].X;
			y = Points[0].Y;

			for (int i = 0; i < Points.Count; i++)
			{
				if (i == 0)
				{
					Points[i].X = dx;
					Points[i].Y = dy;
				}
				else
				{
					Points[i].X = dx + (Points[i].X - x);
					Points[i].Y = dy + (Points[i].Y - y);
				}
			}
		}

		#endregion

		#region - ICloneable -

		/// <summary>
		/// Returns a deep copy made through the copy constructor.
		/// </summary>
		public override Object Clone()
		{
			return new CurveContour(this);
		}

		#endregion

		#region - ToString -

		public override string ToString()
		{
			return "Curve Contour";
		}
		#endregion

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void BeginCurve(ImageBox picMain)
		{
			// Nothing happens while no image is loaded.
			if (picMain.Image != null)
			{
				if (!picMain.Roi.isDirty)	// 編輯 CurveContour Start
				{
					// 取得游標在圖片中點位置
					System.Drawing.PointF p = picMain.ImagePosition;
					// The first click creates a curve with two points at the cursor. The first
					// stays fixed, and the second is the one MoveLastCurvePoint drags with the
					// mouse.
					CurveContour cur = new CurveContour(new PointContour[] {
						new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross),
						new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross)
					});
					picMain.Roi.Add(cur);
					// Roi.Add appends, so the new item sits at Count - 1. Setting Roi.isDirty
					// sends the next click to the else branch.
					picMain.Roi.Items[picMain.Roi.Count - 1].EditObj.color = picMain.Roi.DefaultColor;
					picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = true;
					picMain.Roi.isDirty = true;
				}
				else
				{
					// 取得游標在圖片中點位置
					System.Drawing.PointF p = picMain.ImagePosition;
					// Later clicks during editing append a point at the cursor to the last Roi
					// item, which is taken to be the curve begun above. The new point becomes the
					// last one, so it is the point the mouse drags next.
					PointContour newContoursPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
					((CurveContour)picMain.Roi.Items[picMain.Roi.Count - 1].EditObj.obj).Points.Add(newContoursPos);
				}
			}
		}

		/// <summary>
		///  滑鼠移動
		/// </summary>
		internal static void MoveLastCurvePoint(ImageBox picMain)
		{
			// Only the first dirty item is considered. If it is not a curve, the loop breaks with
			// no change; otherwise its last point follows the cursor and the method returns after
			// raising one Change event.
			for (int i = 0; i < picMain.Roi.Count; i++)
			{
				if (!picMain.Roi.Items[i].isDirty)
					continue;
				if (picMain.Roi.Items[i].Type != Emgu.CV.UI.ROI.Contour.ContourType.Curve)
					break;
				CurveContour Curve = (CurveContour)picMain.Roi.Items[i].EditObj.obj;
				System.Drawing.PointF p = picMain.ImagePosition;
				Curve.Points[Curve.Points.Count - 1].X = p.X;
				Curve.Points[Curve.Points.Count - 1].Y = p.Y;
				picMain.RaiseRoiChanged(picMain.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
				return;
			}
		}

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void MoveCurveEditPoint(ImageBox picMain, int iIdx)
		{
			System.Drawing.PointF p = picMain.ImagePosition;
			// An EditObj.Index equal to the whole-curve value moves the whole shape. Larger values select
			// single points: EditObj.Index 2 is point 0, 3 is point 1, and so on. That is why the index
			// is EditObj.Index - 2.
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)CurveContour.PosType.Curve)
			{
				// A whole-curve drag uses the absolute MoveTo, so point 0 jumps to the cursor and
				// the other points keep their offsets from it.
				picMain.Roi.Items[iIdx].Shape.MoveTo(p.X, p.Y);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)CurveContour.PosType.Curve)
			{
				((CurveContour)picMain.Roi.Items[iIdx].EditObj.obj).Points[picMain.Roi.Items[iIdx].EditObj.Index - 2] = new PointContour(p);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
		}

		/// <summary>   
		///  滑鼠移動
		/// </summary>
		internal static bool CheckCurveHitAndSetCursor(ImageBox picMain, int iIdx, System.Drawing.PointF p, ref bool bEditor)
		{
			// 判斷座標點屬於 Curve 中的那部分
			picMain.Roi.Items[iIdx].EditObj.Index = picMain.Roi.HitTestContour(iIdx, p);
			// The cursor is SizeAll for the whole curve and Cross for a single point. A None hit
			// leaves both the cursor and bEditor untouched, and bEditor is only ever set to true
			// here, never cleared.
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)CurveContour.PosType.Curve)
			{
				picMain.Cursor = Cursors.SizeAll;
				bEditor = true;
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)CurveContour.PosType.Curve)
			{
				picMain.Cursor = Cursors.Cross;
				bEditor = true;
			}
			// Returns the item's IsEditable result regardless of which part, if any, was hit.
			return picMain.Roi.Items[iIdx].IsEditable();
		}

	}
	#endregion

	#region - 自由線 Freehand Line -
	[Serializable()]
	public sealed class FreehandLineContour : ClosedContour
	{
		/// <summary>
		/// Hit codes: 0 for no hit, 1 for the whole line, 2 and up for single points.
		/// </summary>
		public enum PosType
		{
			None,
			FreehandLine
		}

		#region - Constructor -

		public FreehandLineContour() : base()
		{
			Points.Clear();
		}

		/// <summary>
		/// Follows the same sharing and empty-array rules as the curve's array constructor.
		/// </summary>
		public FreehandLineContour(PointContour[] Points) : base()
		{
			if (Points.Length > 0)
			{
				this.Points.Clear();
				this.Points.AddRange(Points);
			}
		}

		/// <summary>
		/// Makes a deep copy: each point is a new PointContour, so the copy and the source move
		/// independently.
		/// </summary>
		public FreehandLineContour(FreehandLineContour FreehandLine)
		{
			this.Points.Clear();
			this.Points.AddRange(FreehandLine.Points.ConvertAll(p => new PointContour(p)));
		}


		#endregion

		#region - Method -

		public override void Move(Single dx, Single dy)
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

		/// <summary>
		/// Uses the same absolute translation as the curve: point 0 goes to (dx, dy), and the
		/// others keep offsets measured from point 0's old place, which is saved in x and y before
		/// the loop overwrites it.
		/// </summary>
		public override void MoveTo(Single dx, Single dy)
		{
			int count = this.Points.Count;
			if (count == 0) return;
			if (count == 1)
			{
				Points[0].X = dx;
				Points[0].Y = dy;
				return;
			}

			Single x, y;

			x = Points[0].X;
			y = Points[0].Y;

			for (int i = 0; i <= Points.Count - 1; i++)
			{
				if (i == 0)
				{
					Points[i].X = dx;
					Points[i].Y = dy;
				}
				else
				{
					Points[i].X = dx + (Points[i].X - x);
					Points[i].Y = dy + (Points[i].Y - y);
				}
			}
		}

		#endregion

		#region - ICloneable -

		public override Object Clone()
		{
			return new FreehandLineContour(this);
		}

		#endregion

		#region - ToString -

		public override string ToString()
		{
			return "Freehand Line Contour";
		}
		#endregion

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void BeginFreehandLine(ImageBox picMain)
		{
			if (picMain.Image != null)
			{
				if (!picMain.Roi.isDirty)	// 編輯 FreehandLine Start
				{
					// 取得游標在圖片中點位置
					System.Drawing.PointF p = picMain.ImagePosition;
					// Unlike the curve, a freehand line starts with a single point, and further
					// points come from AddFreehandLinePoint as the mouse moves. A click while
					// editing is already under way does nothing here.
					PointContour newContoursPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
					FreehandLineContour line = new FreehandLineContour();
					line.Points.Add(newContoursPos);
					picMain.Roi.Add(line);
					picMain.Roi.Items[picMain.Roi.Count - 1].EditObj.color = picMain.Roi.DefaultColor;
					picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = true;
					picMain.Roi.isDirty = true;
					// Resets the sampling counter so that the first added point waits a full ten
					// moves.
					picMain.freehandMoveCount = 0;
				}
			}
		}

		/// <summary>   
		///  滑鼠左鍵雙擊 ( 結束編輯 )
		/// </summary>
		internal static void EndFreehandLine(ImageBox picMain)
		{
			// Ends editing by clearing the dirty flag on the last Roi item and on the collection,
			// which stops the move handler from adding points.
			if (picMain.Roi.isDirty)	// 編輯 FreehandLine
			{
				picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = false;
				picMain.Roi.isDirty = false;
				picMain.freehandMoveCount = 0;
			}
		}

		/// <summary>
		///  滑鼠移動
		/// </summary>
		internal static void AddFreehandLinePoint(ImageBox picMain)
		{
			// For Free Hand Line,每10次滑鼠移動才繪製一點
			picMain.freehandMoveCount++;
			// The counter rises on every call, even when no freehand line is being drawn. Starting
			// from 0, calls 1 to 9 return early, and call 10 resets the counter and adds one
			// point, so one point is kept for every ten moves.
			if (picMain.freehandMoveCount < 10) return;
			picMain.freehandMoveCount = 0;

			// As with the curve, only the first dirty item counts, and a dirty item of another
			// type stops the search.
			for (int i = 0; i < picMain.Roi.Count; i++)
			{
				if (!picMain.Roi.Items[i].isDirty)
					continue;
				if (picMain.Roi.Items[i].Type != Emgu.CV.UI.ROI.Contour.ContourType.FreehandLine)
					break;
				FreehandLineContour fl = (FreehandLineContour)picMain.Roi.Items[i].EditObj.obj;
				// 取得游標在圖片中點位置
				System.Drawing.PointF p = picMain.ImagePosition;
				PointContour newFlPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
				fl.Points.Add(newFlPos);
				picMain.RaiseRoiChanged(picMain.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
				return;
			}
		}

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void MoveFreehandLineEditPoint(ImageBox picMain, int iIdx)
		{
			System.Drawing.PointF p = picMain.ImagePosition;
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)FreehandLineContour.PosType.FreehandLine)
			{
				// Uses the absolute MoveTo, so point 0 jumps to the cursor and the rest follow at
				// their offsets.
				picMain.Roi.Items[iIdx].Shape.MoveTo(p.X, p.Y);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)FreehandLineContour.PosType.FreehandLine)
			{
				FreehandLineContour fl = (FreehandLineContour)picMain.Roi.Items[iIdx].EditObj.obj;
				// EditObj.Index - 2 maps the hit code to a point index, as for the curve. The dragged
				// point is replaced with a new PointContour at the cursor.
				fl.Points[picMain.Roi.Items[iIdx].EditObj.Index - 2] = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
		}

		/// <summary>   
		///  滑鼠移動
		/// </summary>
		internal static bool CheckFreehandLineHitAndSetCursor(ImageBox picMain, int iIdx, System.Drawing.PointF p, ref bool bEditor)
		{
			// 判斷座標點屬於 FreehandLine 中的那部分
			picMain.Roi.Items[iIdx].EditObj.Index = picMain.Roi.HitTestContour(iIdx, p);
			// The cursor and bEditor follow the same rules as in the curve check.
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)FreehandLineContour.PosType.FreehandLine)
			{
				picMain.Cursor = Cursors.SizeAll;
				bEditor = true;
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)FreehandLineContour.PosType.FreehandLine)
			{
				picMain.Cursor = Cursors.Cross;
				bEditor = true;
			}
			return picMain.Roi.Items[iIdx].IsEditable();
		}
	}
	#endregion

	#region - 自由多邊形區域 Freehand Region -
	[Serializable()]
	public sealed class FreehandRegionContour : ClosedContour
	{
		/// <summary>
		/// Hit codes: 0 for no hit, 1 for the whole region, 2 and up for single points.
		/// </summary>
		public enum PosType
		{
			None,
			FreehandRegion
		}

		#region - Constructor -

		public FreehandRegionContour() : base()
		{
			Points.Clear();
		}

		public FreehandRegionContour(PointContour[] Points) : base()
		{
			if (Points.Length > 0)
			{
				this.Points.Clear();
				this.Points.AddRange(Points);
			}
		}

		/// <summary>
		/// Makes a deep copy, so moving the clone leaves the source's points in place.
		/// </summary>
		public FreehandRegionContour(FreehandRegionContour FreehandRegion)
		{
			this.Points.Clear();
			this.Points.AddRange(FreehandRegion.Points.ConvertAll(p => new PointContour(p)));
		}

		#endregion

		#region - Method -

		public override void Move(Single dx, Single dy)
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

		/// <summary>
		/// Uses the same rule as the other MoveTo methods: point 0 goes to (dx, dy), and every
		/// other point keeps its offset from point 0's old position.
		/// </summary>
		public override void MoveTo(Single dx, Single dy)
		{
			int count = this.Points.Count;
			if (count == 0) return;
			if (count == 1)
			{
				Points[0].X = dx;
				Points[0].Y = dy;
				return;
			}

			Single x, y;

			x = Points[0].X;
			y = Points[0].Y;

			for (int i = 0; i < Points.Count; i++)
			{
				if (i == 0)
				{
					Points[i].X = dx;
					Points[i].Y = dy;
				}
				else
				{
					Points[i].X = dx + (Points[i].X - x);
					Points[i].Y = dy + (Points[i].Y - y);
				}
			}
		}

		#endregion

		#region - ICloneable -

		public override Object Clone()
		{
			return new FreehandRegionContour(this);
		}

		#endregion

		#region - ToString -

		public override string ToString()
		{
			return "FreehandRegion Contour";
		}
		#endregion

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void BeginFreehandRegion(ImageBox picMain)
		{
			if (picMain.Image != null)
			{
				if (!picMain.Roi.isDirty)	// 編輯 FreehandRegion Start
				{
					// 取得游標在圖片中點位置
					System.Drawing.PointF p = picMain.ImagePosition;
					// Starts the region with one point at the cursor. No counter is reset, because
					// region points are not sampled.
					PointContour newContoursPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
					FreehandRegionContour FreehandRegion = new FreehandRegionContour();
					FreehandRegion.Points.Add(newContoursPos);
					picMain.Roi.Add(FreehandRegion);
					picMain.Roi.Items[picMain.Roi.Count - 1].EditObj.color = picMain.Roi.DefaultColor;
					picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = true;
					picMain.Roi.isDirty = true;
				}
			}
		}

		internal static void ResetRegionEdit(ImageBox picMain, int iIdx)
		{
		}

		/// <summary>   
		///  滑鼠左鍵雙擊 ( 結束編輯 )
		/// </summary>
		internal static void EndFreehandRegion(ImageBox picMain)
		{
			// Clears the dirty flags on the last item and the collection, so
			// AddFreehandRegionPoint finds no dirty item and stops adding points.
			if (picMain.Roi.isDirty)	// 編輯 FreehandRegion
			{
				picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = false;
				picMain.Roi.isDirty = false;
			}
		}

		/// <summary>
		///  滑鼠移動
		/// </summary>
		internal static void AddFreehandRegionPoint(ImageBox picMain)
		{
			// Adds a point on every call, without the ten-move sampling the freehand line uses.
			// Only the first dirty item counts, and it must be a freehand region.
			for (int i = 0; i < picMain.Roi.Count; i++)
			{
				if (!picMain.Roi.Items[i].isDirty)
					continue;
				if (picMain.Roi.Items[i].Type != Emgu.CV.UI.ROI.Contour.ContourType.FreehandRegion)
					break;
				FreehandRegionContour FreehandRegion = (FreehandRegionContour)picMain.Roi.Items[i].EditObj.obj;
				// 取得游標在圖片中點位置
				System.Drawing.PointF p = picMain.ImagePosition;
				PointContour newFreehandRegionPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
				FreehandRegion.Points.Add(newFreehandRegionPos);
				picMain.RaiseRoiChanged(picMain.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
				return;
			}
		}

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void MoveFreehandRegionEditPoint(ImageBox picMain, int iIdx)
		{
			System.Drawing.PointF p = picMain.ImagePosition;
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)FreehandRegionContour.PosType.FreehandRegion)
			{
				// Uses the absolute MoveTo, so point 0 of the region jumps to the cursor.
				picMain.Roi.Items[iIdx].Shape.MoveTo(p.X, p.Y);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)FreehandRegionContour.PosType.FreehandRegion)
			{
				FreehandRegionContour FreehandRegion = (FreehandRegionContour)picMain.Roi.Items[iIdx].EditObj.obj;
				// EditObj.Index 2 selects point 0. Values above the whole-region code index single
				// points.
				FreehandRegion.Points[picMain.Roi.Items[iIdx].EditObj.Index - 2] = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
				picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
			}
		}

		/// <summary>   
		///  滑鼠移動
		/// </summary>
		internal static bool CheckFreehandRegionHitAndSetCursor(ImageBox picMain, int iIdx, System.Drawing.PointF p, ref bool bEditor)
		{
			// 判斷座標點屬於 FreehandRegion 中的那部分
			picMain.Roi.Items[iIdx].EditObj.Index = picMain.Roi.HitTestContour(iIdx, p);
			// The cursor and bEditor follow the same rules as in the curve check.
			if (picMain.Roi.Items[iIdx].EditObj.Index == (int)FreehandRegionContour.PosType.FreehandRegion)
			{
				picMain.Cursor = Cursors.SizeAll;
				bEditor = true;
			}
			else if (picMain.Roi.Items[iIdx].EditObj.Index > (int)FreehandRegionContour.PosType.FreehandRegion)
			{
				picMain.Cursor = Cursors.Cross;
				bEditor = true;
			}
			return picMain.Roi.Items[iIdx].IsEditable();
		}
	}
	#endregion

	#region - 線 Line -
	[Serializable()]
	public sealed class LineContour : Shape
	{
		public enum LineType
		{
			None,
			DragStart,
			DragEnd,
			DragStartEnd,
			DragStartArrow,
			DragStartDoubleArrow,
			Arrow,
			DoubleArrow
		}

		/// <summary>
		/// Hit codes: 1 for the Start endpoint, 2 for the End endpoint, 3 for the whole line, and 0
		/// for no hit.
		/// </summary>
		public enum PosType
		{
			None,
			Start,
			End,
			Line
		}

		#region - Constructor -

		/// <summary>
		/// Both endpoints are new objects at (0,0).
		/// </summary>
		public LineContour() : base()
		{
			Start = new PointContour();
			End = new PointContour();
			Start.X = 0;
			Start.Y = 0;
			End.X = 0;
			End.Y = 0;
		}

		/// <summary>
		/// Copies only X and Y into new PointContour objects, so the line never shares the
		/// arguments' points. BeginLine depends on this when it passes the same object for both
		/// ends.
		/// </summary>
		public LineContour(PointContour start, PointContour end)
		{
			Start = new PointContour();
			End = new PointContour();
			Start.X = start.X;
			Start.Y = start.Y;
			End.X = end.X;
			End.Y = end.Y;
		}

		public LineContour(Point start, Point end)
		{
			Start = new PointContour();
			End = new PointContour();
			Start.X = start.X;
			Start.Y = start.Y;
			End.X = end.X;
			End.Y = end.Y;
		}

		public LineContour(PointF start, PointF end)
		{
			Start = new PointContour();
			End = new PointContour();
			Start.X = start.X;
			Start.Y = start.Y;
			End.X = end.X;
			End.Y = end.Y;
		}

		public LineContour(float startX, float startY, float endX, float endY)
		{
			Start = new PointContour();
			End = new PointContour();
			Start.X = startX;
			Start.Y = startY;
			End.X = endX;
			End.Y = endY;
		}

		/// <summary>
		/// Copies only the coordinates of both endpoints into new objects, so the clone moves
		/// independently.
		/// </summary>
		public LineContour(LineContour Line)
		{
			Start = new PointContour();
			End = new PointContour();
			this.Start.X = Line.Start.X;
			this.Start.Y = Line.Start.Y;
			this.End.X = Line.End.X;
			this.End.Y = Line.End.Y;
		}

		#endregion

		#region - Property -

		/// <summary>
		/// These are public fields, changed in place by the move and edit handlers.
		/// </summary>
		public PointContour Start;

		public PointContour End;

		/// <summary>   
		///  用於箭頭結尾端中的「尾巴」
		/// </summary>
		public PointContour ArrowEnd
		{
			// Gives the point 20 units back from End toward Start. When Start and End coincide,
			// LineExtend returns a point at End's position.
			get { return LineExtend(Start, End, -20); }
		}

		/// <summary>
		///  角度
		/// </summary>
		public Single Angle
		{
			// Start.Y - End.Y flips the image's downward y axis, so Atan2 gives degrees in (-180,
			// 180], and subtracting that from 360 yields values in [180, 540). Examples: End
			// directly right of Start gives 360, End directly above it gives 270, and End at
			// (10,10) from Start (0,0) gives 405.
			get { return (Single)(360 - Math.Atan2((Start.Y - End.Y), (End.X - Start.X)) * 180.0D / Math.PI); }
		}

		/// <summary>
		///  長度
		/// </summary>
		public Single Length
		{
			get { return (Single)Main.GetDistance(Start, End); }
		}

		/// <summary>
		/// Converts Angle from degrees to radians; for example, 360 gives 2π.
		/// </summary>
		public double Angle_A
		{
			get { return Angle * Math.PI / 180.0D; }
		}
		#endregion

		#region - Method -

		public override void Move(Single dx, Single dy)
		{
			this.Start.X += dx;
			this.Start.Y += dy;
			this.End.X += dx;
			this.End.Y += dy;
		}

		/// <summary>
		/// End is computed first because its new position uses the old Start. Setting Start first
		/// would make the offset equal to End minus dx and leave End where it was. Example: Start
		/// (5,5) and End (8,9) moved to (0,0) give End (3,4) and Start (0,0).
		/// </summary>
		public override void MoveTo(Single dx, Single dy)
		{
			this.End.X = dx + (End.X - Start.X);
			this.End.Y = dy + (End.Y - Start.Y);
			this.Start.X = dx;
			this.Start.Y = dy;
		}

		#endregion

		#region - ICloneable -

		public override Object Clone()
		{
			return new LineContour(this);
		}

		#endregion

		#region - ToString -

		public override string ToString()
		{
			return "Line Contour";
		}
		#endregion

		#region - Protected methods -

		public static PointContour LineExtend(PointContour p1, PointContour p2, float mDistance)
		{
			// Let d be the distance from p1 to p2. u = 1 + mDistance/d places the result mDistance
			// beyond p2 along the p1→p2 direction, or before p2 if mDistance is negative. Example:
			// p1 (0,0), p2 (100,0), mDistance -20 gives d = 100, u = 0.8, result (80,0). With p1 on
			// p2 there is no direction, and p2 is returned.
			double d = Main.GetDistance(p1, p2);
			double u = d == 0 ? 1 : 1 + (mDistance / d);

			float x = (float)(p1.X + u * (p2.X - p1.X));
			float y = (float)(p1.Y + u * (p2.Y - p1.Y));

			return new PointContour(x, y, PointContour.PointSymbolType.Cross);
		}

		#endregion

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void BeginLine(ImageBox picMain)
		{
			if (picMain.Image != null)
			{
				if (!picMain.Roi.isDirty)	// 編輯 Line Start
				{
					// 取得游標在圖片中點位置
					System.Drawing.PointF p = picMain.ImagePosition;
					PointContour newContoursPos = new PointContour(p.X, p.Y, PointContour.PointSymbolType.Cross);
					// Both ends start at the click. Because the constructor copies the
					// coordinates, Start and End are separate objects and UpdateLineEnd can move
					// End alone.
					LineContour line = new LineContour(newContoursPos, newContoursPos);
					picMain.Roi.Add(line);
					picMain.Roi.Items[picMain.Roi.Count - 1].EditObj.color = picMain.Roi.DefaultColor;
					picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = true;
					picMain.Roi.isDirty = true;
				}
				else
				{
					// A second click during editing finishes the line by clearing the dirty flags
					// on the last item and on the collection.
					picMain.Roi.Items[picMain.Roi.Count - 1].isDirty = false;
					picMain.Roi.isDirty = false;
				}
			}
		}

		/// <summary>
		///  滑鼠移動
		/// </summary>
		internal static void UpdateLineEnd(ImageBox picMain)
		{
			// Drags End of the first dirty item to the cursor if that item is a line; a dirty item
			// of another type ends the search.
			for (int i = 0; i <= picMain.Roi.Count - 1; i++)
			{
				if (!picMain.Roi.Items[i].isDirty)
					continue;
				if (picMain.Roi.Items[i].Type != Emgu.CV.UI.ROI.Contour.ContourType.Line)
					break;
				LineContour line = (LineContour)picMain.Roi.Items[i].EditObj.obj;
				// 取得游標在圖片中點位置
				System.Drawing.PointF p = picMain.ImagePosition;
				line.End.X = p.X;
				line.End.Y = p.Y;
				picMain.RaiseRoiChanged(picMain.Roi.Items[i], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
				return;
			}
		}

		/// <summary>   
		///  滑鼠左鍵
		/// </summary>
		internal static void MoveLineEditPoint(ImageBox picMain, int iIdx)
		{
			System.Drawing.PointF p = picMain.ImagePosition;
			// panStartPosition holds the cursor position from the previous drag step. Each case
			// moves by the difference and then stores the current position, so successive calls
			// apply small incremental offsets. Example: stored (10,10) and cursor (13,15) give a
			// move of (3,5), and (13,15) is stored.
			System.Drawing.PointF p1 = picMain.panStartPosition;
			// Start and End move a single endpoint. Line moves both. Any other EditObj.Index does
			// nothing.
			switch (picMain.Roi.Items[iIdx].EditObj.Index)
			{
				case (int)LineContour.PosType.Start:
					((LineContour)picMain.Roi.Items[iIdx].EditObj.obj).Start.Move(p.X - p1.X, p.Y - p1.Y);
					p1.X = p.X;
					p1.Y = p.Y;
					picMain.panStartPosition = p1;
					picMain.Invalidate();
					picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
					break;
				case (int)LineContour.PosType.End:
					((LineContour)picMain.Roi.Items[iIdx].EditObj.obj).End.Move(p.X - p1.X, p.Y - p1.Y);
					p1.X = p.X;
					p1.Y = p.Y;
					picMain.panStartPosition = p1;
					picMain.Invalidate();
					picMain.Invalidate();
					picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
					break;
				case (int)LineContour.PosType.Line:
					// The whole-line drag uses the relative Move, unlike the freehand shapes'
					// MoveTo, so the line shifts by the mouse offset instead of snapping Start to
					// the cursor.
					picMain.Roi.Items[iIdx].Shape.Move(p.X - p1.X, p.Y - p1.Y);
					p1.X = p.X;
					p1.Y = p.Y;
					picMain.panStartPosition = p1;
					picMain.Invalidate();
					picMain.RaiseRoiChanged(picMain.Roi.Items[iIdx], Emgu.CV.UI.ROI.Contour.ContoursChangedAction.Change);
					break;

			}
		}

		/// <summary>   
		///  滑鼠移動
		/// </summary>
		internal static bool CheckLineHitAndSetCursor(ImageBox picMain, int iIdx, System.Drawing.PointF p, ref bool bEditor)
		{
			// 判斷座標點屬於 Line 中的那部分
			picMain.Roi.Items[iIdx].EditObj.Index = picMain.Roi.HitTestContour(iIdx, p);
			// The cursor is Cross for either endpoint and SizeAll for the whole line. A None hit
			// changes nothing, and bEditor is only ever set to true.
			switch (picMain.Roi.Items[iIdx].EditObj.Index)
			{
				case (int)LineContour.PosType.Start:
					picMain.Cursor = Cursors.Cross;
					bEditor = true;
					break;
				case (int)LineContour.PosType.End:
					picMain.Cursor = Cursors.Cross;
					bEditor = true;
					break;
				case (int)LineContour.PosType.Line:
					picMain.Cursor = Cursors.SizeAll;
					bEditor = true;
					break;
			}
			// Returns the item's IsEditable result, whatever part was hit.
			return picMain.Roi.Items[iIdx].IsEditable();
		}

	}
	#endregion

	#endregion
}
