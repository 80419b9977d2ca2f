/*
 * Plain data record pairing an installed language's version string with its language identifier;
 * both fields start null.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using SevenZipLib;
 
namespace eDownloadManager {
    public class InstalledLanguage
    {
        public string m_sVersion;
        public string m_sLanguageId;
    }
}
