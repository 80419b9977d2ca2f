/*
 * Builds DownloadItems from the sample package descriptions through Packages and checks what the
 * constructor derives: paths, sizes, versions, status, the download check, copying, renaming the
 * target and cutting variables. Local items come from a description file that sits beside its
 * package. Remote items come from text fetched from a PackageServer. Each test takes its own fresh
 * target folder, so no earlier download decides the status.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using eDownloadManager;
using Xunit;

namespace eDownloadManager.Tests
{
    public class DownloadItemTests
    {
        [Fact]
        public void FolderDescriptionBecomesItemToDownload()
        {
            // A new empty folder holds no Platform.msi, so the item starts as not downloaded.
            string sTarget = Packages.NewTargetFolder();

            // the empty version filter (the setting's default) lists every version
            DownloadItem dItem = Packages.FromFolder("Platform", sTarget, DownloadItemActions.DOWNLOAD);

            // The package is looked for beside its description, in the same folder.
            Assert.Equal(Path.Combine(Packages.Folder, "Platform.msi"), dItem.FullPath);
            Assert.Equal(Path.Combine(sTarget, "Platform.msi"), dItem.TargetFile);
            // FileLength matches the size of the package file itself.
            Assert.Equal(new FileInfo(dItem.FullPath).Length, dItem.FileLength);
            Assert.Equal("2.6.3009.0", dItem.Version);
            Assert.Equal("x64", dItem.TargetSystem);
            // a download-mode item shows its download status
            Assert.Equal("Not downloaded", dItem.Status);

            // an Info named twice, or a version of two parts, still makes the package
            string sDescription = Path.Combine(Packages.Folder, "Platform.xml");
            string sContent = File.ReadAllText(sDescription);
            // The description text itself is passed here, with the file path only as its source;
            // the extra LanguageId Info goes just before the closing Package tag, so LanguageId is
            // named twice.
            DownloadItem dTwice = Packages.Item(sDescription, sContent.Replace("</Package>", "<Info Name=\"LanguageId\">1033</Info></Package>"), sTarget, DownloadItemActions.DOWNLOAD);
            Assert.Equal(dItem.FullPath, dTwice.FullPath);
            // Replacing the four-part version leaves two parts, which the item keeps as written.
            DownloadItem dShort = Packages.Item(sDescription, sContent.Replace("2.6.3009.0", "2.6"), sTarget, DownloadItemActions.DOWNLOAD);
            Assert.Equal("2.6", dShort.Version);
        }

        [Fact]
        public void DownloadedPackageIsCheckedBySizeAndMd5()
        {
            string sTarget = Packages.NewTargetFolder();
            string sPackage = Path.Combine(Packages.Folder, "Platform.msi");
            string sTargetFile = Path.Combine(sTarget, "Platform.msi");

            // another package of the same size
            File.WriteAllText(sTargetFile, new string('x', (int)new FileInfo(sPackage).Length), Encoding.ASCII);
            DownloadItem dOther = Packages.FromFolder("Platform", sTarget, DownloadItemActions.DOWNLOAD);
            // The target is not taken as downloaded, so the item still points at its source
            // package.
            Assert.False(dOther.IsDownloaded);
            Assert.Equal(new System.Uri(sPackage), dOther.URI);

            File.Copy(sPackage, sTargetFile, true);
            DownloadItem dItem = Packages.FromFolder("Platform", sTarget, DownloadItemActions.DOWNLOAD);
            // Once the target holds the genuine bytes, the item needs no action and its URI moves
            // to the local copy.
            Assert.True(dItem.IsDownloaded);
            Assert.Equal("Downloaded", dItem.Status);
            Assert.Equal(DownloadItemActions.NONE, dItem.Actions);
            Assert.Equal(new System.Uri(sTargetFile), dItem.URI);

            // a description without checksum is checked by size alone
            string sDescription = Path.Combine(Packages.Folder, "Platform.xml");
            // Dropping the checksum text from the description leaves size as the only test, and
            // the copied package passes it.
            string sNoCheckSum = File.ReadAllText(sDescription).Replace(dItem.Checksum, string.Empty);
            Assert.True(Packages.Item(sDescription, sNoCheckSum, sTarget, DownloadItemActions.DOWNLOAD).IsDownloaded);
        }

        [Fact]
        public void HttpDescriptionBecomesItem()
        {
            using (PackageServer server = new PackageServer())
            {
                // the server's packages go to the download folder, as the window's init hands it
                string sTarget = DownloadHelper.GetDownloadFolder();
                string sUrl = server.Address + "Viewer.xml";
                // The description is fetched as UTF-8 text over HTTP; that text is handed in, with
                // its URL as the source.
                string sDescription = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(sUrl);

                DownloadItem dItem = Packages.Item(sUrl, sDescription, sTarget, DownloadItemActions.DOWNLOAD_INSTALL);

                // With a URL as the source, the package's address is resolved next to the
                // description on the server.
                Assert.Equal(server.Address + "Viewer.msi", dItem.FullPath);
                Assert.Equal(Path.Combine(sTarget, "Viewer.msi"), dItem.TargetFile);
                // The size is read through the server and must equal the local file it serves.
                Assert.Equal(new FileInfo(Path.Combine(Packages.Folder, "Viewer.msi")).Length, dItem.FileLength);
                Assert.Equal("Win32", dItem.TargetSystem);
                // In DOWNLOAD_INSTALL mode the status reports installation rather than download.
                Assert.Equal("Not installed", dItem.Status);
                // When text is passed in, DescriptionFile keeps that text.
                Assert.Equal(sDescription, dItem.DescriptionFile);
            }
        }

        [Fact]
        public void FileSizeAndMd5OfFileAndAddress()
        {
            string sPackage = Path.Combine(Packages.Folder, "Viewer.msi");
            DownloadItem dItem = Packages.FromFolder("Viewer", Packages.NewTargetFolder(), DownloadItemActions.DOWNLOAD);

            // The MD5 of the package equals the checksum its description declares.
            Assert.Equal(dItem.Checksum, DownloadHelper.MD5(sPackage));
            Assert.Equal(dItem.FileLength, DownloadHelper.FileSize(sPackage, null));
            // A file that does not exist yields size 0 rather than an exception.
            Assert.Equal(0, DownloadHelper.FileSize(Path.Combine(Packages.Folder, "Missing.msi"), null));

            using (PackageServer server = new PackageServer())
            {
                // The same helper accepts an address, which the server answers for the package.
                Assert.Equal(dItem.FileLength, DownloadHelper.FileSize(server.Address + "Viewer.msi", null));
                // The server answers 404 for an unknown file, and FileSize reports that as 0.
                Assert.Equal(0, DownloadHelper.FileSize(server.Address + "Missing.msi", null));
            }
        }

        [Fact]
        public void VersionFilterOfTheConstructor()
        {
            string sTarget = Packages.NewTargetFolder();

            // The filter entry 2.6.3009 covers the package version 2.6.3009.0, so the item is
            // filled and has a size.
            DownloadItem dMainVersion = Packages.FromFolder("Platform", sTarget, DownloadItemActions.DOWNLOAD, new StringCollection { "2.6.3009" });
            Assert.NotEqual(0, dMainVersion.FileLength);

            DownloadItem dOtherVersion = Packages.FromFolder("Platform", sTarget, DownloadItemActions.DOWNLOAD, new StringCollection { "2.7.1000" });
            // A filter for another version rejects the package, which leaves FileLength at 0.
            Assert.Equal(0, dOtherVersion.FileLength);
        }

        [Fact]
        public void DescriptionInItsOnlyLanguage()
        {
            // the German language package is described in German only
            DownloadItem dItem = Packages.FromFolder("PlatformLanguage1031", Packages.NewTargetFolder(), DownloadItemActions.DOWNLOAD);

            // With only German text in the description, that text is used even though the item's
            // culture is en-US.
            Assert.Equal("Deutsche Sprachdateien der QUADATO-Plattform", dItem.Description);
            Assert.Equal(Path.Combine(Packages.Folder, "PlatformLanguage1031.msi"), dItem.FullPath);
            Assert.True(dItem.IsLanguagePackage);
        }

        [Fact]
        public void CopyKeepsWhatTheInstallationNeeds()
        {
            DownloadItem dItem = Packages.FromFolder("Platform", Packages.NewTargetFolder(), DownloadItemActions.DOWNLOAD_INSTALL);
            // This constructor makes an empty item for CopyTo to fill.
            DownloadItem dCopy = new DownloadItem(CultureInfo.GetCultureInfo("en-US"), Logging.Instance);

            dItem.CopyTo(dCopy);

            Assert.Equal(dItem.InstallationCall, dCopy.InstallationCall);
            Assert.Equal(dItem.TargetFile, dCopy.TargetFile);
            // The copy also carries the list checked for running products, here a single entry.
            Assert.Equal(new[] { "QUADATO:yes" }, dCopy.CheckForRunning);
        }

        [Fact]
        public void InstallationCallFollowsTheRenamedTarget()
        {
            string sTarget = Packages.NewTargetFolder();
            DownloadItem dItem = Packages.FromFolder("PlatformHotfix", sTarget, DownloadItemActions.DOWNLOAD);
            // The call runs msiexec with /p on the quoted patch path in the target folder, with
            // /qb.
            Assert.Equal(new[] { "msiexec", string.Format("/p \"{0}\\PlatformHotfix.msp\" /qb", sTarget) }, dItem.InstallationCall);

            // the target holds another package
            File.WriteAllText(dItem.TargetFile, "another package");
            // The existing file differs from the package, so RenameTargetFile picks a free name
            // and returns true.
            Assert.True(dItem.RenameTargetFile());

            // The new name puts a space and the package version before the extension, and
            // InstallationCall follows the new name.
            Assert.Equal(Path.Combine(sTarget, "PlatformHotfix 2.6.3009.1.msp"), dItem.TargetFile);
            Assert.Equal(new[] { "msiexec", string.Format("/p \"{0}\\PlatformHotfix 2.6.3009.1.msp\" /qb", sTarget) }, dItem.InstallationCall);

            // the versioned name is taken too: the count goes before the extension
            DownloadItem dSecond = Packages.FromFolder("PlatformHotfix", sTarget, DownloadItemActions.DOWNLOAD);
            // Filling the versioned name leaves both the plain name and the versioned name taken
            // for the second item.
            File.WriteAllText(dItem.TargetFile, "another package");
            Assert.True(dSecond.RenameTargetFile());
            // With both names taken, the count (1) comes after the version.
            Assert.Equal(Path.Combine(sTarget, "PlatformHotfix 2.6.3009.1 (1).msp"), dSecond.TargetFile);
        }

        [Fact]
        public void VariablesOfADescriptionAreCut()
        {
            // {name:start,length} or {name~start,length}; without a length the rest
            DownloadItem dItem = Packages.FromFolder("Platform", Packages.NewTargetFolder(), DownloadItemActions.DOWNLOAD);
            // A process variable set for the env: source keeps the result independent of the
            // machine.
            Environment.SetEnvironmentVariable("EDM_SAMPLE", "eDownloadManager");

            // Start is zero-based: 8,4 takes four characters from the ninth, while 8 alone takes
            // the rest of the product name.
            Assert.Equal("Plat", dItem.InterpreteDescription("{xml:ProductName:8,4}"));
            Assert.Equal("Platform", dItem.InterpreteDescription("{xml:ProductName:8}"));
            // The ~ form cuts the same way: eDownloadManager from index 1 for 8 characters gives
            // Download.
            Assert.Equal("Download", dItem.InterpreteDescription("{env:EDM_SAMPLE~1,8}"));
            // The first four characters of the date must be the current year.
            Assert.Equal(DateTime.Now.ToString("yyyy"), dItem.InterpreteDescription("{Date:0,4}"));
        }
    }
}
