/*
 * Marks point contours as open; it adds no members and builds only through the parameterless base
 * constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Emgu.CV.UI.Overlay
{
    [Serializable()]
    public abstract class OpenContour : Emgu.CV.UI.Overlay.OpenClosedContour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected OpenContour() : base()
        {
        }
    }
}
