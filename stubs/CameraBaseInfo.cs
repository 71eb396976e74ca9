// Stand-in for the camera wrapper's info record that a caller hands to ImageBox.myCamera.
namespace Branovex.CVWrap
{
    public class CameraBaseInfo
    {
        public string Name { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public double FrameRate { get; set; }
        public long nFrameNum { get; set; }
    }
}
