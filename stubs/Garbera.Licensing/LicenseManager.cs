// Stand-in for the maker's licensing library (namespace Garbera.Licensing), which can't be had.
// As the stand-in of a licence server it always refuses: no key is valid, and every answer is
// Trial, whatever the key, date or setting.
using System;

namespace Garbera.Licensing
{
    public enum LicenseType
    {
        Unlicensed,
        Trial,
        Free,
        Lite,
        Basic,
        Pro
    }

    public class LicenseManager
    {
        private static string m_ProductName;
        private static string m_CompanyName;

        public static void Initialize(string productName, string companyName)
        {
            m_ProductName = productName;
            m_CompanyName = companyName;
        }

        /// <summary>
        /// No key is accepted: the answer is always Trial.
        /// </summary>
        public static LicenseType CheckLicense(string key, int trialDays)
        {
            return LicenseType.Trial;
        }
    }
}
