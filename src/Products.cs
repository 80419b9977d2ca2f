using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace eDownloadManager
{
    /// <summary>
    /// The products installed on this machine, as Windows Installer records them in the registry
    /// </summary>
    public static class Products
    {
        #region members

        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// read through the 64-bit view, so this path is the literal WOW6432Node key.
        /// </summary>
        private const string UNINSTALL_KEY_WIN32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// shaped like 'ProductCode|Version', so callers split it like a found product.
        /// </summary>
        internal const string NO_PRODUCT = "{00000000-0000-0000-0000-000000000000}|0.0.0.0";

        /// <summary>
        /// one installed product
        /// </summary>
        internal class Product
        {
            public string ProductCode;
            public string Name;
            public string Version;
            public string Publisher;
            public string Language;
            public string TargetSystem;

            /// <summary>
            /// a product of QUADATO
            /// </summary>
            public bool IsQuadato
            {
                // a case- and culture-sensitive match; absent registry values are read as empty
                // strings, never null.
                get { return Publisher.StartsWith("QUADATO"); }
            }

            /// <summary>
            /// a QUADATO platform
            /// </summary>
            public bool IsPlatform
            {
                // "Platform" must appear with that case.
                get { return IsQuadato && Name.Contains("Platform"); }
            }

            /// <summary>
            /// the first three parts of the version (x.y.z)
            /// </summary>
            public string MainVersion
            {
                get
                {
                    string[] saVersion = Version.Split('.');
                    // "3.1.4.1234" gives "3.1.4"; a version of three parts or fewer comes back as
                    // it is, "3.1" stays "3.1".
                    return saVersion.Length > 3 ? String.Join(".", saVersion, 0, 3) : Version;
                }
            }
        }

        #endregion // members

        #region public

        /// <summary>
        /// the installed QUADATO platforms
        /// </summary>
        /// <returns>'x.y.z|TargetSystem' of each platform</returns>
        public static StringCollection GetInstalledInfos()
        {
            StringCollection scInfos = new StringCollection();
            foreach (Product product in ReadInstalledProducts())
            {
                // x64 and Win32 of one version give two entries.
                string sInfo = String.Format("{0}|{1}", product.MainVersion, product.TargetSystem);
                if (product.IsPlatform && !scInfos.Contains(sInfo))
                    scInfos.Add(sInfo);
            }
            return scInfos;
        }

        /// <summary>
        /// the main versions of the installed QUADATO platforms
        /// </summary>
        /// <returns>'x.y.z' of each platform</returns>
        public static StringCollection GetInstalledVersions()
        {
            StringCollection scVersions = new StringCollection();
            foreach (string sInfo in GetInstalledInfos())
            {
                string sVersion = sInfo.Split('|')[0];
                // drops the target system, so those two entries give one version.
                if (!scVersions.Contains(sVersion))
                    scVersions.Add(sVersion);
            }
            return scVersions;
        }

        /// <summary>
        /// the languages and platforms of the installed QUADATO products
        /// </summary>
        /// <param name="installedLanguages">version and language id of each QUADATO product</param>
        /// <param name="installedPlatforms">main version and build of each QUADATO platform</param>
        public static void GetInstalledLanguagesAndPlatforms(out List<InstalledLanguage> installedLanguages, out List<InstalledPlatform> installedPlatforms)
        {
            installedLanguages = new List<InstalledLanguage>();
            installedPlatforms = new List<InstalledPlatform>();

            foreach (Product product in ReadInstalledProducts())
            {
                if (!product.IsQuadato)
                    continue;

                // one entry per product, duplicates kept; Language is empty when the key lacks it.
                installedLanguages.Add(new InstalledLanguage { m_sVersion = product.MainVersion, m_sLanguageId = product.Language });

                if (product.IsPlatform)
                {
                    string[] saVersion = product.Version.Split('.');
                    ulong uiBuild = 0;
                    // the fourth part is the build; missing or not a number gives 0, "3.1.4.1234"
                    // gives 1234.
                    if (saVersion.Length > 3)
                        ulong.TryParse(saVersion[3], out uiBuild);
                    installedPlatforms.Add(new InstalledPlatform { m_sMainVersion = product.MainVersion, m_uiBuild = uiBuild });
                }
            }
        }

        /// <summary>
        /// the two versions agree on every part that both have
        /// </summary>
        public static bool IsEqual(string sVersion1, string sVersion2)
        {
            // only common parts count: "3.1" equals both "3.1.4" and "3.1.5", which are unequal to
            // each other.
            return Compare(sVersion1, sVersion2) == 0;
        }

        /// <summary>
        /// the first version is lower than the second, part by part
        /// </summary>
        public static bool IsLess(string sVersion1, string sVersion2)
        {
            // "3.1" is not less than "3.1.4".
            return Compare(sVersion1, sVersion2) < 0;
        }

        /// <summary>
        /// the installed product of that name in that target system
        /// </summary>
        /// <returns>'ProductCode|Version'</returns>
        public static string Installed(string sName, string sTargetSystem)
        {
            // the registry is read on every call. The first match wins, x64 products before Win32
            // ones; names compare case-sensitively.
            foreach (Product product in ReadInstalledProducts())
            {
                if (product.Name.Equals(sName) && product.TargetSystem.Equals(sTargetSystem))
                    return String.Format("{0}|{1}", product.ProductCode, product.Version);
            }
            return NO_PRODUCT;
        }

        /// <summary>
        /// the installed product of that name
        /// </summary>
        /// <returns>'ProductCode|Version|TargetSystem'</returns>
        public static string Installed(string sName)
        {
            foreach (Product product in ReadInstalledProducts())
            {
                if (product.Name.Equals(sName))
                    return String.Format("{0}|{1}|{2}", product.ProductCode, product.Version, product.TargetSystem);
            }
            // an empty target system after the last '|' keeps the three-part shape.
            return NO_PRODUCT + "|";
        }

        /// <summary>
        /// the installed product of that product code
        /// </summary>
        /// <returns>'ProductCode|Version'</returns>
        public static string InstalledProductCode(string sProductCode)
        {
            foreach (Product product in ReadInstalledProducts())
            {
                // product codes are stored upper-case, so the one returned may differ in case from
                // sProductCode.
                if (product.ProductCode.Equals(sProductCode, StringComparison.OrdinalIgnoreCase))
                    return String.Format("{0}|{1}", product.ProductCode, product.Version);
            }
            return NO_PRODUCT;
        }

        #endregion // public

        #region internal

        /// <summary>
        /// reads every installed product: on 64-bit Windows the x64 products from the 64-bit
        /// uninstall key and the Win32 ones from WOW6432Node, on 32-bit Windows the Win32 ones
        /// </summary>
        internal static List<Product> ReadInstalledProducts()
        {
            List<Product> products = new List<Product>();
            // the 64-bit view keeps a 32-bit process from being redirected to WOW6432Node.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    ReadUninstallKey(hklm, UNINSTALL_KEY, DownloadItem.TARGET_SYSTEM_X64, products);
                    ReadUninstallKey(hklm, UNINSTALL_KEY_WIN32, DownloadItem.TARGET_SYSTEM_WIN32, products);
                }
                else
                    ReadUninstallKey(hklm, UNINSTALL_KEY, DownloadItem.TARGET_SYSTEM_WIN32, products);
            }
            return products;
        }

        private static void ReadUninstallKey(RegistryKey hklm, string sKeyName, string sTargetSystem, List<Product> products)
        {
            using (RegistryKey uninstallKey = hklm.OpenSubKey(sKeyName))
            {
                // a missing key adds nothing.
                if (uninstallKey == null)
                    return;

                foreach (string sSubKeyName in uninstallKey.GetSubKeyNames())
                {
                    // Windows Installer keeps its products under their product code
                    if (!sSubKeyName.StartsWith("{"))
                        continue;

                    using (RegistryKey productKey = uninstallKey.OpenSubKey(sSubKeyName))
                    {
                        products.Add(new Product
                        {
                            ProductCode = sSubKeyName.ToUpperInvariant(),
                            Name = Convert.ToString(productKey.GetValue("DisplayName", String.Empty)),
                            Version = Convert.ToString(productKey.GetValue("DisplayVersion", String.Empty)),
                            Publisher = Convert.ToString(productKey.GetValue("Publisher", String.Empty)),
                            Language = Convert.ToString(productKey.GetValue("Language", String.Empty)),
                            TargetSystem = sTargetSystem
                        });
                    }
                }
            }
        }

        /// <summary>
        /// compares two versions numerically, part by part, on the parts that both have
        /// </summary>
        private static int Compare(string sVersion1, string sVersion2)
        {
            // Split always yields at least one part, "" included.
            string[] saVersion1 = sVersion1.Split('.');
            string[] saVersion2 = sVersion2.Split('.');

            for (int i = 0; i < Math.Min(saVersion1.Length, saVersion2.Length); i++)
            {
                long lPart1, lPart2;
                // numeric when both parts parse, so "10" is above "9"; otherwise ordinal, "3a"
                // below "3b".
                int iResult = long.TryParse(saVersion1[i], out lPart1) && long.TryParse(saVersion2[i], out lPart2)
                    ? lPart1.CompareTo(lPart2)
                    : String.CompareOrdinal(saVersion1[i], saVersion2[i]);
                if (iResult != 0)
                    return iResult;
            }
            // equal once the shorter version runs out of parts.
            return 0;
        }

        #endregion // internal
    }
}
