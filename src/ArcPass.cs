/*
 * Stores an arc's center point, radius, length, start, end and center angles, and direction as a
 * plain value type with no behavior.
 */
using System;
using Emgu.CV.Structure;
using System.Drawing.Imaging;

namespace Emgu.CV.UI
{
    [Serializable]
    public struct ArcPass
    {
        public Overlay.PointContour Center;
        public float CenterAngle;
        public float ArcLength;
        public float StartAngle;
        public float EndAngle;
        public float R;
        public Arc_Dir Arc_Dir;
    }
    /// <summary>
    /// The explicit values 0 and 1 keep stored or serialized directions stable.
    /// </summary>
    public enum Arc_Dir
    {
        顺时针 = 0,
        逆时针 = 1,
    }
}
