/*
 * Plain record of an installed platform's main version string and unsigned build number, which
 * defaults to zero.
 */
using System.IO.Compression;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace eDownloadManager
{
    public class InstalledPlatform
    {
        public string m_sMainVersion;
        public ulong m_uiBuild;
    }
}
