/*
 * Declares an abstract serializable subtype of OpenClosedContour with no members of its own.
 */
using System;

namespace Emgu.CV.UI.Overlay;

[Serializable]
public abstract class ClosedContour : OpenClosedContour
{
}
