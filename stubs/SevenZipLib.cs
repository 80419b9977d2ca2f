// Stand-in for the SevenZipLib library: no registry serves a package of that name,
// and eDownloadManager only names its namespace (src/InstalledLanguage.cs) without
// calling any of it. This empty namespace lets that using directive compile.
namespace SevenZipLib
{
}
