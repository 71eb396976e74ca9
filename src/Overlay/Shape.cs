/*
 * Serializable abstract base for overlay shapes, declaring movement and cloning that each subclass
 * must implement.
 */
using System.Drawing.Drawing2D;


namespace Emgu.CV.UI.Overlay
{
    [System.Serializable]
    public abstract class Shape
    {
        public abstract void Move(float dx, float dy);
        public abstract void MoveTo(float dx, float dy);

        public abstract object Clone();
        public ROI.Roi ConvertToRoi()
        {
            // Passes this shape itself to a new Roi, so each call creates a separate instance.
            return new ROI.Roi(this);
        }
    }
}
