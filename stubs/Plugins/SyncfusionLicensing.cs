// Stand-in for Syncfusion.Licensing (written from this app's calls): takes the placeholder key, unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
