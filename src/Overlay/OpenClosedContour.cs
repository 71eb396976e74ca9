/*
 * Holds an ordered list of PointContour vertices as a Shape base for contours built from points.
 * Each constructor creates its own list, then either leaves it empty or fills it from an array or
 * from another contour's list.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    [Serializable()]
    public abstract class OpenClosedContour : Shape
    {
        private readonly List<PointContour> points;

        /// <summary>
        /// Returns the live list rather than a copy, so callers add, remove and reorder vertices
        /// directly.
        /// </summary>
        public List<PointContour> Points
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.points;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OpenClosedContour() : base()
        {
            this.points = new List<Emgu.CV.UI.Overlay.PointContour>();
            this.Points.Clear();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OpenClosedContour(Emgu.CV.UI.Overlay.PointContour[] Points) : base()
        {
            this.points = new List<Emgu.CV.UI.Overlay.PointContour>();
            if (Points.Length <= 0)
            {
                return;
            }
            this.Points.Clear();
            this.Points.AddRange(Points);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OpenClosedContour(OpenClosedContour OpenClosedContour) : base()
        {
            this.points = new List<Emgu.CV.UI.Overlay.PointContour>();
            if (OpenClosedContour.Points.Count <= 0)
            {
                return;
            }
            this.Points.Clear();
            // The new contour gets its own list holding the source's elements, so later adds or
            // removes on either list don't reach the other.
            this.Points.AddRange(OpenClosedContour.Points.ToArray());
        }
    }
}
