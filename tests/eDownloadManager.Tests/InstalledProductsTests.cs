/*
 * Checks how installation state reaches DownloadItem and Products. Each test starts without the
 * sample entries and asserts that the answers change once they are written, so the registry must
 * be read afresh. The last two tests need no registry and cover version comparison and
 * IllegalPath. Writing under HKEY_LOCAL_MACHINE needs administrator rights.
 */
using System;
using System.Collections.Generic;
using eDownloadManager;
using Microsoft.Win32;
using Xunit;

namespace eDownloadManager.Tests
{
    /// <summary>
    /// Writes Windows Installer entries of the sample platform and its hotfix, and removes them after each test
    /// </summary>
    public class InstalledProductsTests : IDisposable
    {
        /// <summary>
        /// The packed code in PLATFORM_PATCHES_KEY follows from this GUID as Tools.PackGuid builds
        /// it: 3F2B1C4D reversed gives D4C1B2F3, 5E6F gives F6E5, 4A7B gives B7A4, and 8C9D with
        /// each byte's digits swapped gives C8D9.
        /// </summary>
        private const string PLATFORM_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3F2B1C4D-5E6F-4A7B-8C9D-0E1F2A3B4C5D}";
        // the packed codes of the platform and its hotfix
        private const string PLATFORM_PATCHES_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D4C1B2F3F6E5B7A4C8D9E0F1A2B3C4D5";
        /// <summary>
        /// The hotfix is a subkey of Patches under the platform's packed product key, which is
        /// where Tools.getAllPatches lists subkey names.
        /// </summary>
        private const string HOTFIX_KEY = PLATFORM_PATCHES_KEY + @"\Patches\D0C9B8A7F2E145345A6B7C8D9E0F1A2B";

        /// <summary>
        /// This is the same 64-bit view that Tools opens, so the entries land where it reads them.
        /// </summary>
        private readonly RegistryKey m_hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        private readonly string m_sTarget = Packages.NewTargetFolder();

        private void InstallPlatform()
        {
            using (RegistryKey key = m_hklm.CreateSubKey(PLATFORM_KEY))
            {
                key.SetValue("DisplayName", "QUADATO Platform");
                key.SetValue("DisplayVersion", "2.6.3009.0");
                key.SetValue("Publisher", "QUADATO Software & Service GmbH & Co. KG");
                // The DWord 1031 is found later as the installed language id.
                key.SetValue("Language", 1031, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            // Passing false makes deleting a key that a test never created do nothing.
            m_hklm.DeleteSubKeyTree(PLATFORM_KEY, false);
            m_hklm.DeleteSubKeyTree(PLATFORM_PATCHES_KEY, false);
        }

        [Fact]
        public void InstalledProductAnswersIsInstalledAndInstalledVersion()
        {
            DownloadItem dItem = Packages.FromFolder("Platform", m_sTarget, DownloadItemActions.INSTALL);
            // Passing true asks for a fresh read of the registry.
            Assert.False(dItem.IsInstalled(true));
            // A product that is not installed reports " - " as its version.
            Assert.Equal(" - ", dItem.InstalledVersion);

            InstallPlatform();

            // reads the registry afresh, as after an installation
            Assert.True(dItem.IsInstalled(true));
            Assert.Equal("2.6.3009.0", dItem.InstalledVersion);
            Assert.Equal("Installed", Packages.FromFolder("Platform", m_sTarget, DownloadItemActions.INSTALL).Status);
        }

        [Fact]
        public void PatchIsInstalledThroughItsPatchCode()
        {
            InstallPlatform();
            DownloadItem dItem = Packages.FromFolder("PlatformHotfix", m_sTarget, DownloadItemActions.INSTALL);
            // The platform is installed but the patch key is absent, so the hotfix counts as not
            // installed.
            Assert.False(dItem.IsInstalled(false));

            // An empty key is enough, because only the subkey name is read as the patch code.
            m_hklm.CreateSubKey(HOTFIX_KEY).Close();

            Assert.True(dItem.IsInstalled(false));
            Assert.Equal("Installed", Packages.FromFolder("PlatformHotfix", m_sTarget, DownloadItemActions.INSTALL).Status);
        }

        [Fact]
        public void PackageOfAPlatformIsUsableOnlyWithThePlatform()
        {
            List<InstalledLanguage> installedLanguages;
            List<InstalledPlatform> installedPlatforms;

            Products.GetInstalledLanguagesAndPlatforms(out installedLanguages, out installedPlatforms);
            // Without its platform, the language package is not usable.
            Assert.False(Packages.FromFolder("PlatformLanguage1031", m_sTarget, DownloadItemActions.INSTALL, null, installedPlatforms).IsUsable);

            InstallPlatform();

            // as the start hands them to the window
            Products.GetInstalledLanguagesAndPlatforms(out installedLanguages, out installedPlatforms);
            InstalledPlatform platform = Assert.Single(installedPlatforms);
            // The main version keeps the first three parts of 2.6.3009.0.
            Assert.Equal("2.6.3009", platform.m_sMainVersion);
            Assert.Equal("1031", Assert.Single(installedLanguages).m_sLanguageId);
            Assert.True(Products.GetInstalledInfos().Contains("2.6.3009|x64"));
            Assert.True(Packages.FromFolder("PlatformLanguage1031", m_sTarget, DownloadItemActions.INSTALL, null, installedPlatforms).IsUsable);
        }

        [Fact]
        public void VersionsCompareOnTheirCommonParts()
        {
            // Only the parts both versions have are compared, so the shorter one equals any longer
            // one that starts with it.
            Assert.True(Products.IsEqual("2.6.3009", "2.6.3009.4"));
            Assert.False(Products.IsEqual("2.6.3009.4", "2.6.3009.5"));
            // Parts compare as numbers: 999 is less than 3009, although as text it sorts after it.
            Assert.True(Products.IsLess("2.6.999", "2.6.3009"));
            // Equal common parts mean not less, even though the second version has a fourth part.
            Assert.False(Products.IsLess("2.6.3009", "2.6.3009.5"));
        }

        [Fact]
        public void IllegalPathTellsPathsFromDescriptions()
        {
            // Colons, backslashes and slashes are allowed, while quotes, angle brackets, the bar
            // and control characters such as CR LF are not; this separates a description path from
            // description text.
            Assert.False(Tools.IllegalPath(@"C:\Packages\Platform.xml"));
            Assert.False(Tools.IllegalPath("/tmp/packages/Platform.xml"));
            Assert.True(Tools.IllegalPath("<Package><Info Name=\"ProductName\">Viewer</Info></Package>"));
            Assert.True(Tools.IllegalPath("Platform|x64"));
            Assert.True(Tools.IllegalPath("Platform\r\n.xml"));
        }
    }
}
