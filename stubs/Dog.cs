// Stand-in for the licence dongle check. No dongle can be had here, so Init always refuses.
namespace Dog
{
    public static class DogCheck
    {
        public static bool Init()
        {
            return false;
        }
    }
}
