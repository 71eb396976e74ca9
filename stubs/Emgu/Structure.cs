// Replacement for the parts of Emgu CV that the library calls (Emgu CV is served by no registry
// here): colour types and the four-channel scalar.
namespace Emgu.CV.Structure
{
    /// <summary>A pixel colour whose channels are held in an MCvScalar.</summary>
    public interface IColor
    {
        int Dimension { get; }

        MCvScalar MCvScalar { get; set; }
    }

    public struct MCvScalar : Emgu.Util.ICodeGenerable
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0)
            : this(v0, 0, 0, 0)
        {
        }

        public MCvScalar(double v0, double v1, double v2, double v3)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public override string ToString() => $"[{V0},{V1},{V2},{V3}]";

        /// <summary>The constructor call that makes this scalar, in C# or Visual Basic.</summary>
        public string ToCode(Emgu.Util.TypeEnum.ProgrammingLanguage language) =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} MCvScalar({1}, {2}, {3}, {4})",
                language == Emgu.Util.TypeEnum.ProgrammingLanguage.CSharp ? "new" : "New", V0, V1, V2, V3);
    }

    public struct Bgr : IColor
    {
        public double Blue;
        public double Green;
        public double Red;

        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public int Dimension => 3;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Blue, Green, Red, 0);
            set
            {
                Blue = value.V0;
                Green = value.V1;
                Red = value.V2;
            }
        }
    }

    public struct Gray : IColor
    {
        public double Intensity;

        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public int Dimension => 1;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Intensity);
            set => Intensity = value.V0;
        }
    }
}

namespace Emgu.CV.CvEnum
{
    public enum DepthType
    {
        Cv8U = 0,
        Cv8S = 1,
        Cv16U = 2,
        Cv16S = 3,
        Cv32S = 4,
        Cv32F = 5,
        Cv64F = 6,
    }

    public enum ImreadModes
    {
        Grayscale = 0,
        Color = 1,
    }

    public enum Inter
    {
        Linear = 1,
    }

    public enum LineType
    {
        EightConnected = 8,
    }
}

namespace Emgu.CV.Util
{
    /// <summary>The library imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Emgu.Util
{
    public static class TypeEnum
    {
        public enum ProgrammingLanguage
        {
            CSharp,
            VisualBasic,
        }
    }

    /// <summary>An object that can write itself as source code.</summary>
    public interface ICodeGenerable
    {
        string ToCode(TypeEnum.ProgrammingLanguage language);
    }
}
