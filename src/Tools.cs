using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace eDownloadManager
{
    /// <summary>
    /// Paths, patches and the products installed on this machine
    /// </summary>
    public class Tools
    {
        #region members

        private const string INSTALLER_PRODUCTS_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        private static readonly Tools s_Instance = new Tools();
        private List<string> m_slInstalledProducts = null;

        #endregion // members

        #region properties

        /// <summary>
        /// the one object shared by the application
        /// </summary>
        public static Tools Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// '{ProductCode}|Version' of every installed product, read once
        /// </summary>
        public List<string> InstalledProducts
        {
            get
            {
                if (m_slInstalledProducts == null)
                    m_slInstalledProducts = ReadInstalledProducts();
                return m_slInstalledProducts;
            }
        }

        #endregion // properties

        #region public

        /// <summary>
        /// reads the installed products afresh and checks for the product in that version
        /// </summary>
        /// <param name="bInstalled">true if the product is installed in that version</param>
        /// <param name="sProductCode">the product code</param>
        /// <param name="sVersion">the version</param>
        public void CheckInstalledProducts(ref bool bInstalled, string sProductCode, string sVersion)
        {
            m_slInstalledProducts = ReadInstalledProducts();
            string sProduct = String.Format("{0}|{1}", sProductCode, sVersion);
            bInstalled = m_slInstalledProducts.Any(s => s.Equals(sProduct, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// checks for characters that Windows forbids in a path
        /// </summary>
        /// <param name="sPath">a path, or any other text</param>
        /// <returns>true if the text can't be a path</returns>
        public static bool IllegalPath(string sPath)
        {
            return sPath.Any(c => c == '"' || c == '<' || c == '>' || c == '|' || c < ' ');
        }

        /// <summary>
        /// the patches applied to an installed product
        /// </summary>
        /// <param name="sProductCode">the product code</param>
        /// <returns>the patch codes</returns>
        public static StringCollection getAllPatches(string sProductCode)
        {
            StringCollection scPatches = new StringCollection();
            string sPackedCode = PackGuid(sProductCode);
            if (sPackedCode.Equals(String.Empty))
                return scPatches;

            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey patchesKey = hklm.OpenSubKey(String.Format(@"{0}\{1}\Patches", INSTALLER_PRODUCTS_KEY, sPackedCode)))
            {
                if (patchesKey != null)
                    foreach (string sPackedPatch in patchesKey.GetSubKeyNames())
                    {
                        string sPatch = PackGuid(sPackedPatch);
                        if (!sPatch.Equals(String.Empty))
                            scPatches.Add(new Guid(sPatch).ToString("B").ToUpperInvariant());
                    }
            }
            return scPatches;
        }

        #endregion // public

        #region private

        private static List<string> ReadInstalledProducts()
        {
            return Products.ReadInstalledProducts().Select(p => String.Format("{0}|{1}", p.ProductCode, p.Version)).ToList();
        }

        /// <summary>
        /// packs a GUID as Windows Installer keys it in the registry, or unpacks it (the same steps):
        /// the first three groups reversed, the two digits of each following byte swapped
        /// </summary>
        /// <param name="sGuid">a GUID, in braces or packed</param>
        /// <returns>the 32 hex digits, or empty if sGuid holds no GUID</returns>
        private static string PackGuid(string sGuid)
        {
            string sDigits = sGuid.Replace("{", "").Replace("}", "").Replace("-", "").ToUpperInvariant();
            if (sDigits.Length != 32 || !sDigits.All(Uri.IsHexDigit))
                return String.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append(sDigits.Substring(0, 8).Reverse().ToArray());
            sb.Append(sDigits.Substring(8, 4).Reverse().ToArray());
            sb.Append(sDigits.Substring(12, 4).Reverse().ToArray());
            for (int i = 16; i < 32; i += 2)
                sb.Append(sDigits[i + 1]).Append(sDigits[i]);
            return sb.ToString();
        }

        #endregion // private
    }
}
