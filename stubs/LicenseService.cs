// Stand-in for the fingerprint SDK's licence service, which can't be had here. It grants no
// licence: every obtain is refused, so the control stops at its licence check.
namespace Neurotec.Licensing
{
    public static class LicenseService
    {
        public static bool Obtain(string components)
        {
            return false;
        }

        public static void Release(string components) { }
    }
}
