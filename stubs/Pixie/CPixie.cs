// Stand-in for CPixie, the licence library behind PixieHandler, the OEM restrictions of the asset
// watchers and the help tools. It holds no licence: it answers unlicensed and not activated (no
// product ID, no serial, no key, no registration, no feature, no OEM mode), and every purchase,
// key, registration or unlock call fails. Nothing here lets a licence check pass.
using System.Collections.Generic;
using System.Reflection;

namespace Braveren.Pixie
{
    /// <summary>
    /// The beta state of the installed build, as GetBetaPeriod reports it.
    /// </summary>
    public enum BetaState
    {
        Release,
        Beta,
        WarnBeta,
        eBetaExpired,
        // The same states under the names PixieHandler reads
        eBetaNoneDate = Release,
        eBetaWillExpired = WarnBeta
    }

    public class CPixie
    {
        /// <summary>
        /// The library loads; it holds no licence.
        /// </summary>
        public bool PixieInit()
        {
            return true;
        }

        public void PixieFree()
        {
        }

        public bool GetProductID(ref string productId)
        {
            return false;
        }

        public bool GetProductName(ref string productName)
        {
            return false;
        }

        public bool GetSerialNumber(ref string serial)
        {
            return false;
        }

        public bool GetUpgradedID(ref string upgradedId)
        {
            return false;
        }

        public bool GetPassPort(ref string passPort)
        {
            return false;
        }

        public bool GetTrialPeriod(ref string days)
        {
            return false;
        }

        /// <summary>
        /// A build without a beta date.
        /// </summary>
        public BetaState GetBetaPeriod(ref string betaDate)
        {
            return BetaState.Release;
        }

        public bool IsRegistered()
        {
            return false;
        }

        public bool IsStudioTrial()
        {
            return false;
        }

        public bool IsStudioOEM()
        {
            return false;
        }

        public bool IsFeatureMPEG2(bool showUI) { return false; }
        public bool IsFeatureMPEG4(bool showUI) { return false; }
        public bool IsFeatureH264(bool showUI) { return false; }
        public bool IsFeatureH264MVC(bool showUI) { return false; }
        public bool IsFeatureDolby51(bool showUI) { return false; }
        public bool IsFeatureDolby2(bool showUI) { return false; }
        public bool IsFeatureMP3(bool showUI) { return false; }
        public bool IsFeatureAMR(bool showUI) { return false; }
        public bool IsFeatureAAC(bool showUI) { return false; }

        /// <summary>
        /// Leaves the wave file as it is.
        /// </summary>
        public void CheckWav(string fileName)
        {
        }

        public bool Register() { return false; }
        public void UnlockFreeWithRegFeature() { }
        public bool UnlockCreativeElementWithUI(string engineGuid, string uiGuid) { return false; }
        public bool UnlockCreativeElementListWithUI(List<string> engineGuids, List<string> uiGuids) { return false; }
        public bool PurchaseCategory(string category) { return false; }
        public bool PurchaseKeys(string parentWindow) { return false; }
        public bool EnterKeys(string parentWindow) { return false; }
        public bool ViewKeys(string parentWindow) { return false; }
        public bool RegenerateKeys(string parentWindow) { return false; }
        public bool Upgrade() { return false; }

        /// <summary>
        /// The version of the running program (of this library when there is no entry assembly).
        /// </summary>
        public static bool GetBuildNumber(ref string buildNumber)
        {
            buildNumber = (Assembly.GetEntryAssembly() ?? typeof(CPixie).Assembly).GetName().Version.ToString();
            return true;
        }

        public static void FlushCache() { }

        /// <summary>
        /// Grants nothing: the product ID stays unknown.
        /// </summary>
        public static void OverridePID(string productId) { }

        public static void RegisterFeatureMatrixCreativeElement(string engineGuid, string uiGuid, bool enabled) { }
    }
}
