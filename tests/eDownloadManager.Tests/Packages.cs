/*
 * Helpers shared by the tests. Packages builds DownloadItems with an en-US culture and the shared
 * Logging instance, either from a sample description or from passed text, and hands out fresh
 * target folders. PackageServer serves the same files over HTTP, so code that takes addresses can
 * be tested. Parallel runs are off for the whole assembly because the tests share registry keys
 * and the log file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using eDownloadManager;
using Xunit;

// the installed products are one registry for all tests
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eDownloadManager.Tests
{
    /// <summary>
    /// The sample packages of stubs/packages, and DownloadItems made from them as DownloadHelper.init makes them
    /// </summary>
    public static class Packages
    {
        /// <summary>
        /// The packages sit next to the test assembly, in a packages folder.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(Packages).Assembly.Location), "packages");

        public static string NewTargetFolder()
        {
            // A new GUID on each call gives every test an empty folder, so no file from another
            // test counts as downloaded.
            string sFolder = Path.Combine(Path.GetTempPath(), "eDownloadManager.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static DownloadItem Item(string sSourcePath, string sDescription, string sTargetPath, DownloadItemActions actions, StringCollection versionFilter = null, List<InstalledPlatform> installedPlatforms = null)
        {
            // A null filter becomes an empty one, which lists every version.
            return new DownloadItem(sSourcePath, sDescription, sTargetPath, versionFilter ?? new StringCollection(), actions, CultureInfo.GetCultureInfo("en-US"), Logging.Instance, installedPlatforms, null, String.Empty);
        }

        public static DownloadItem FromFolder(string sName, string sTargetPath, DownloadItemActions actions, StringCollection versionFilter = null, List<InstalledPlatform> installedPlatforms = null)
        {
            string sDescription = Path.Combine(Folder, sName + ".xml");
            // The path is passed as both source and description, so the item reads the file
            // itself.
            return Item(sDescription, sDescription, sTargetPath, actions, versionFilter, installedPlatforms);
        }
    }

    /// <summary>
    /// Serves the sample packages on 127.0.0.1, answering GET and HEAD
    /// </summary>
    public sealed class PackageServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();

        public string Address { get; private set; }

        public PackageServer()
        {
            // Port 0 lets the system pick a free port; the probe stops at once so that
            // HttpListener can take the port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = String.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();

            m_Listener.Prefixes.Add(Address);
            m_Listener.Start();
            Task.Run(() =>
            {
                // Closing the listener makes GetContext throw; the catch swallows that, and
                // IsListening then ends the loop.
                while (m_Listener.IsListening)
                {
                    try
                    {
                        Serve(m_Listener.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private static void Serve(HttpListenerContext context)
        {
            // The URL path names a file in Folder.
            string sFile = Path.Combine(Packages.Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
            if (File.Exists(sFile))
            {
                byte[] content = File.ReadAllBytes(sFile);
                context.Response.ContentLength64 = content.Length;
                // A HEAD request gets the length header without the body.
                if (context.Request.HttpMethod != "HEAD")
                    context.Response.OutputStream.Write(content, 0, content.Length);
            }
            else
                context.Response.StatusCode = 404;
            // Closing sends the response, a 404 included.
            context.Response.Close();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
