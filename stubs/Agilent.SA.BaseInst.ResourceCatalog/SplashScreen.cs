// Stand-in for the maker's base instrument resource catalog: the splash screen's
// message keys; their texts are the string resource BaseInstrument.
namespace Agilent.SA.BaseInst.ResourceCatalog
{
    public enum SplashScreenMessageEnum
    {
        InitializingLicenses,
        LicenseSystemsFound,
        LoadingTestSuite,
        PageFileNotConfigured,
        AttentionRequiredHeading,
        Exiting,
        LoadingCalibration,
        LoadingApplication,
        LoadingFrontPanel,
        LoadingControls,
        LoadingNoiseFloor
    }

    public static class SplashScreenKeys
    {
        public static string GetKey(SplashScreenMessageEnum message, string suffix)
        {
            return "SplashScreen" + message + suffix;
        }
    }
}
