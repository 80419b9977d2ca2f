using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

namespace eDownloadManager
{
    /// <summary>
    /// A list of QUADATO packages from the download server or a local folder, their downloads and installations
    /// </summary>
    public class DownloadHelper
    {
        #region members

        /// <summary>
        /// may hold several items of one id, see GetItems; Item returns only the first of them.
        /// </summary>
        private List<DownloadItem> m_Items = new List<DownloadItem>();
        private DownloadItem m_LastItem;
        private DownloadItemActions m_diaActions = DownloadItemActions.NONE;
        /// <summary>
        /// appended to the source as it stands; no separator is put between the two.
        /// </summary>
        private string m_sServerParameters = Properties.Settings.Default.ServerParameters;
        private string m_sProductFilter = String.Empty;
        private WebProxy m_Proxy = null;
        private bool m_bErrors = false;
        /// <summary>
        /// replaced by the culture handed to init; the status texts are looked up in it.
        /// </summary>
        private CultureInfo m_cultureInfo = CultureInfo.CurrentUICulture;
        private Logging m_lLog;
        private List<InstalledPlatform> m_installedPlatforms;
        private ResourceManager rm = new ResourceManager("eDownloadManager.Properties.Resources", Assembly.GetExecutingAssembly());

        // the window's progress callbacks, kept as delegates: no field of this class has a WPF type
        private Action<double, string> m_InitProgress;
        private Action<double, DownloadItem, Dictionary<string, object>, string> m_SetCurrentStep;
        private Action<int, int, DownloadItem, Dictionary<string, object>> m_Update;

        #endregion // members

        /// <summary>
        /// A list that reports to the main window
        /// </summary>
        /// <param name="mainWindow">the window that shows the list</param>
        public DownloadHelper(MainWindow mainWindow)
        {
            m_lLog = mainWindow.Protocol;
            m_installedPlatforms = mainWindow.m_installedPlatforms;
            m_InitProgress = mainWindow.doInitProgressFromThread;
            m_SetCurrentStep = mainWindow.doSetCurrentStepFromThread;
            m_Update = mainWindow.doUpdateFromThread;
            // an empty item, so LastItem is never null before init has listed anything.
            m_LastItem = new DownloadItem(m_cultureInfo, m_lLog);
        }

        #region properties

        /// <summary>
        /// the packages of the list
        /// </summary>
        public List<DownloadItem> Items
        {
            get { return m_Items; }
        }

        /// <summary>
        /// the action of the list, handed to each item as its parent action
        /// </summary>
        public DownloadItemActions Actions
        {
            get { return m_diaActions; }
            set
            {
                // only this setter passes the action on; init and CopyTo set the field directly
                // and leave each item's ParentAction as its constructor or copy made it.
                m_diaActions = value;
                foreach (DownloadItem dItem in m_Items)
                    dItem.ParentAction = value;
            }
        }

        /// <summary>
        /// the query appended to the download source
        /// </summary>
        public string ServerParameters
        {
            get { return m_sServerParameters; }
            set { m_sServerParameters = value; }
        }

        /// <summary>
        /// the product group that the packages must belong to (empty: all)
        /// </summary>
        public string ProductFilter
        {
            get { return m_sProductFilter; }
            set { m_sProductFilter = value; }
        }

        /// <summary>
        /// true after a failed request, download or installation of the last run
        /// </summary>
        public bool Errors
        {
            get { return m_bErrors; }
        }

        /// <summary>
        /// the item last worked on
        /// </summary>
        public DownloadItem LastItem
        {
            get { return m_LastItem; }
        }

        /// <summary>
        /// the selected items
        /// </summary>
        public List<DownloadItem> SelectedItems
        {
            // a new list on each get, holding the same item objects as m_Items.
            get { return m_Items.FindAll(d => d.IsSelected); }
        }

        /// <summary>
        /// the selected items that are not downloaded yet, by package path
        /// </summary>
        public Dictionary<string, DownloadItem> ItemsToDownload
        {
            // recomputed on each get; items that share a FullPath collapse into one, the last one
            // kept.
            get { return ToDictionary(m_Items.FindAll(d => d.IsSelected && !d.IsDownloaded)); }
        }

        /// <summary>
        /// the selected items that are not installed yet, by package path
        /// </summary>
        public Dictionary<string, DownloadItem> ItemsToInstall
        {
            get { return ToDictionary(m_Items.FindAll(d => d.IsSelected && !d.IsInstalled(false))); }
        }

        #endregion // properties

        #region public

        /// <summary>
        /// the item of that id
        /// </summary>
        public DownloadItem Item(string sId)
        {
            // null when no item has that id.
            return m_Items.Find(d => d.Id == sId);
        }

        /// <summary>
        /// the items of that id
        /// </summary>
        public List<DownloadItem> GetItems(string sId)
        {
            return m_Items.FindAll(d => d.Id == sId);
        }

        /// <summary>
        /// sets the proxy of every request
        /// </summary>
        public void setProxy(string sHost, int iPort, string sUser, string sPassword, string sDomain)
        {
            // a negative port takes the host as given, so it may carry its own port; ("proxy",
            // 8080) gives "proxy:8080".
            m_Proxy = new WebProxy(iPort < 0 ? sHost : String.Format("{0}:{1}", sHost, iPort));
            // sUser must not be null; an empty user adds no credentials to the proxy.
            if (!sUser.Equals(String.Empty))
                m_Proxy.Credentials = new NetworkCredential(sUser, sPassword, sDomain);
        }

        /// <summary>
        /// reads the package descriptions of a folder or of the download server, and hands the packages to the window
        /// </summary>
        /// <param name="sSource">a folder, or the address of the download server</param>
        /// <param name="sTargetPath">the folder for the packages</param>
        /// <param name="scVersionFilter">the versions to list (empty: all)</param>
        /// <param name="diaActions">the action for the packages</param>
        /// <param name="ci">the culture of the descriptions</param>
        public void init(string sSource, string sTargetPath, StringCollection scVersionFilter, DownloadItemActions diaActions, CultureInfo ci)
        {
            List<string> slDescriptions = new List<string>();

            // the old list is dropped before reading, so a source that can't be read leaves the
            // list empty and Errors true.
            m_Items.Clear();
            m_bErrors = false;
            m_diaActions = diaActions;
            m_cultureInfo = ci;

            try
            {
                if (IsWebAddress(sSource))
                {
                    // a directory listing or a page of links to the descriptions
                    Uri uriList = new Uri(sSource + m_sServerParameters);
                    // only double-quoted hrefs that end in .xml match, in any case: href="a/B.XML"
                    // does, href='a.xml' and href="a.xml?x=1" don't.
                    foreach (Match match in Regex.Matches(ReadText(uriList), "href=\"([^\"]+\\.xml)\"", RegexOptions.IgnoreCase))
                    {
                        // entities like &amp; are decoded before the link is resolved against the
                        // list address; a link listed twice is read once, in the order first seen.
                        string sUrl = new Uri(uriList, WebUtility.HtmlDecode(match.Groups[1].Value)).AbsoluteUri;
                        if (!slDescriptions.Contains(sUrl))
                            slDescriptions.Add(sUrl);
                    }
                }
                else
                    slDescriptions.AddRange(Directory.GetFiles(sSource, "*.xml"));
            }
            catch (Exception ex)
            {
                m_bErrors = true;
                m_lLog.WriteLogging(String.Format("Packages of \"{0}\" can't be read: {1}", sSource, ex.Message), Logging.MessageType.Error, Logging.MessageLevel.Important);
                // returns before m_InitProgress, so the window gets no progress for this run.
                return;
            }

            // the total counts every description, also those skipped or failing below.
            m_InitProgress(slDescriptions.Count, "init");

            foreach (string sDescription in slDescriptions)
            {
                try
                {
                    // a local description is handed over as its path, in place of its content.
                    string sContent = IsWebAddress(sDescription) ? ReadText(new Uri(sDescription)) : sDescription;
                    DownloadItem dItem = new DownloadItem(sDescription, sContent, sTargetPath, scVersionFilter, diaActions, ci, m_lLog, m_installedPlatforms, m_Proxy, m_sProductFilter);

                    // the constructor refuses a package by its size
                    if (dItem.FileLength == 0)
                        continue;

                    // a package refused by its size sets no error and isn't logged here.
                    m_Items.Add(dItem);
                    m_LastItem = dItem;
                    m_SetCurrentStep(1, dItem, new Dictionary<string, object>(), "init");
                }
                catch (Exception ex)
                {
                    // a bad description drops only that package; the rest are still listed.
                    m_bErrors = true;
                    m_lLog.WriteLogging(String.Format("Package \"{0}\" can't be read: {1}", sDescription, ex.Message), Logging.MessageType.Error, Logging.MessageLevel.Normal);
                }
            }
        }

        /// <summary>
        /// puts copies of the items of these versions and that target system into another list
        /// </summary>
        /// <param name="dhTarget">the list to fill</param>
        /// <param name="scVersionFilter">'x.y.z' or 'x.y.z|TargetSystem' entries (empty: all)</param>
        /// <param name="sTargetSystem">x64, x86 or Win32 (empty: all)</param>
        public void CopyTo(DownloadHelper dhTarget, StringCollection scVersionFilter, string sTargetSystem)
        {
            // 'x86' selects the same items as Win32. sTargetSystem must not be null.
            if (sTargetSystem.Equals(DownloadItem.TARGET_SYSTEM_X86, StringComparison.OrdinalIgnoreCase))
                sTargetSystem = DownloadItem.TARGET_SYSTEM_WIN32;

            // only the items and the action of the target change; its proxy, culture, filter and
            // server parameters stay.
            dhTarget.m_Items.Clear();
            dhTarget.m_diaActions = m_diaActions;

            foreach (DownloadItem dItem in m_Items)
            {
                if (!sTargetSystem.Equals(String.Empty) && !sTargetSystem.Equals(dItem.TargetSystem, StringComparison.OrdinalIgnoreCase))
                    continue;

                // an empty filter matches every version. An entry without '|' matches any target
                // system, and IsEqual compares only the parts both have, so '3.1' matches an item
                // of version 3.1.4.
                bool bVersionMatch = scVersionFilter.Count == 0;
                foreach (string sFilter in scVersionFilter)
                {
                    string[] saFilter = sFilter.Split('|');
                    if (Products.IsEqual(saFilter[0], dItem.Version) && (saFilter.Length < 2 || saFilter[1].Equals(dItem.TargetSystem, StringComparison.OrdinalIgnoreCase)))
                        bVersionMatch = true;
                }
                if (!bVersionMatch)
                    continue;

                DownloadItem dCopy = new DownloadItem(m_cultureInfo, m_lLog);
                // the target gets new DownloadItem objects, not the ones of this list.
                dItem.CopyTo(dCopy);
                dhTarget.m_Items.Add(dCopy);
            }
        }

        /// <summary>
        /// downloads the selected items and checks them (size, MD5); installs them afterwards for DOWNLOAD_INSTALL
        /// </summary>
        /// <param name="diaAction">DOWNLOAD or DOWNLOAD_INSTALL</param>
        public void CopyItems(DownloadItemActions diaAction)
        {
            // 'Download to folder' writes into the folder chosen last
            if (diaAction == DownloadItemActions.DOWNLOAD)
            {
                // GetDownloadFolder creates the folder if needed; every selected item is
                // redirected, also one already downloaded.
                string sDownloadFolder = GetDownloadFolder();
                foreach (DownloadItem dItem in SelectedItems)
                    dItem.TargetFile = Path.Combine(sDownloadFolder, Path.GetFileName(dItem.TargetFile));
            }

            // a snapshot, since ItemsToDownload is recomputed on each get and IsDownloaded changes
            // during the loop.
            List<DownloadItem> items = new List<DownloadItem>(ItemsToDownload.Values);
            // reset after redirecting, so Errors reflects only the downloads of this call.
            m_bErrors = false;

            for (int i = 0; i < items.Count; i++)
            {
                DownloadItem dItem = items[i];
                // with 3 items the first reports 2 left and the last 0.
                int iItemsLeft = items.Count - i - 1;
                m_LastItem = dItem;

                // the file there holds another package
                if (File.Exists(dItem.TargetFile))
                    dItem.RenameTargetFile();

                m_Update(iItemsLeft, items.Count, dItem, new Dictionary<string, object> { { "Status", rm.GetString("IDS_Status_Downloading", m_cultureInfo) }, { "DownloadPercent", 0 } });

                try
                {
                    // Download creates the target with File.Create, hence the rename above. A
                    // thrown error is only logged; success is judged by IsDownloaded below, not by
                    // the absence of an exception.
                    Download(dItem, iItemsLeft, items.Count);
                }
                catch (Exception ex)
                {
                    m_lLog.WriteLogging(String.Format("Download of \"{0}\" failed: {1}", dItem.URI, ex.Message), Logging.MessageType.Error, Logging.MessageLevel.Normal);
                }

                Dictionary<string, object> dictChanges = new Dictionary<string, object>();
                if (dItem.IsDownloaded)
                {
                    // for DOWNLOAD the description is then written beside the package:
                    // ChangeExtension turns "pkg.msi" into "pkg.xml", a name that init finds when
                    // reading that folder's *.xml files.
                    dictChanges.Add("Status", rm.GetString("IDS_Status_Downloaded", m_cultureInfo));
                    dictChanges.Add("DownloadPercent", 100);

                    // the description beside the package lists it for 'Install from folder'
                    if (diaAction == DownloadItemActions.DOWNLOAD)
                        File.WriteAllText(Path.ChangeExtension(dItem.TargetFile, ".xml"), dItem.DescriptionFile, Encoding.UTF8);
                }
                else
                {
                    m_bErrors = true;
                    dictChanges.Add("Status", rm.GetString("IDS_Status_NotDownloaded", m_cultureInfo));
                    dictChanges.Add("DownloadPercent", 0);
                }
                m_Update(iItemsLeft, items.Count, dItem, dictChanges);
            }

            if (diaAction == DownloadItemActions.DOWNLOAD_INSTALL)
            {
                // InstallItems resets Errors, so the download result is kept and joined back in.
                // InstallItems chooses by IsSelected and IsInstalled only.
                bool bDownloadErrors = m_bErrors;
                InstallItems();
                m_bErrors |= bDownloadErrors;
            }
        }

        /// <summary>
        /// installs the selected items that are not installed yet
        /// </summary>
        public void InstallItems()
        {
            // Errors reflects only this call; CopyItems joins its own download errors back in.
            m_bErrors = false;

            // a snapshot, since IsInstalled changes during the loop.
            foreach (DownloadItem dItem in new List<DownloadItem>(ItemsToInstall.Values))
            {
                Dictionary<string, object> dictChanges = new Dictionary<string, object>();
                m_LastItem = dItem;

                // processes to close ('name:yes') or that prevent the installation ('name:no')
                string sBlocking = String.Empty;
                // an entry is 'name', 'name:yes' or 'name:no'; anything but 'yes' after the colon
                // blocks. The name is matched as GetProcessesByName takes it, without extension.
                foreach (string sCheck in dItem.CheckForRunning)
                {
                    string[] saCheck = sCheck.Split(':');
                    foreach (Process process in Process.GetProcessesByName(saCheck[0].Trim()))
                    {
                        if (saCheck.Length > 1 && saCheck[1].Trim().Equals("yes", StringComparison.OrdinalIgnoreCase))
                        {
                            m_lLog.WriteLogging(String.Format("Closing {0} to install {1}", process.ProcessName, dItem), Logging.MessageType.Message, Logging.MessageLevel.Normal);
                            // asks the program to close, then waits up to 30 s before killing it;
                            // a program without a main window takes the whole wait.
                            process.CloseMainWindow();
                            if (!process.WaitForExit(30000))
                                process.Kill();
                        }
                        else
                            sBlocking = process.ProcessName;
                    }
                }

                // every matching process is checked, but only the last blocking name is logged.
                if (!sBlocking.Equals(String.Empty))
                {
                    m_bErrors = true;
                    m_lLog.WriteLogging(String.Format("{0} not installed: {1} is running", dItem, sBlocking), Logging.MessageType.Warning, Logging.MessageLevel.Important);
                    dictChanges.Add("Status", rm.GetString("ID_ErrorQuadatoRunningInstall", m_cultureInfo));
                    // a blocked item is reported as a finished step, with its status, and is not
                    // installed.
                    m_SetCurrentStep(1, dItem, dictChanges, "InstallItems");
                    continue;
                }

                // the halfway step, reported before a possible uninstall and the installer run.
                m_SetCurrentStep(0.5, dItem, new Dictionary<string, object> { { "Status", rm.GetString("IDS_Status_Installing", m_cultureInfo) } }, "InstallItems");

                string[] saCall = dItem.InstallationCall;
                // an update runs UpdateCall when it names a program; otherwise the old version is
                // uninstalled and the full installation call runs.
                if (dItem.CanUpdate)
                {
                    if (!dItem.UpdateCall[0].Equals(String.Empty))
                        saCall = dItem.UpdateCall;
                    else
                        dItem.Uninstall();
                }

                // stays -1 if the process can't be started, which counts as a failure below.
                int iExitCode = -1;
                try
                {
                    m_lLog.WriteLogging(String.Format("Installing {0}: {1}", dItem, String.Join(" ", saCall)), Logging.MessageType.Message, Logging.MessageLevel.Normal);
                    // element 0 is the program, element 1 its arguments; further elements are
                    // ignored.
                    using (Process process = Process.Start(saCall[0], saCall.Length > 1 ? saCall[1] : String.Empty))
                    {
                        // waits without a time limit.
                        process.WaitForExit();
                        iExitCode = process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Normal);
                }

                // 3010: installed, a restart is needed
                if (iExitCode == 0 || iExitCode == 3010)
                {
                    dictChanges.Add("InstallPercent", 100);
                    dictChanges.Add("Status", rm.GetString("IDS_Status_Installed", m_cultureInfo));
                    m_lLog.WriteLogging(String.Format("{0} installed: {1}", dItem, dItem.IsInstalled(true)), Logging.MessageType.Message, Logging.MessageLevel.Normal);
                }
                else
                {
                    m_bErrors = true;
                    dictChanges.Add("Status", rm.GetString("IDS_Status_NotInstalled", m_cultureInfo));
                    m_lLog.WriteLogging(String.Format("Installation of {0} failed with exit code {1}", dItem, iExitCode), Logging.MessageType.Error, Logging.MessageLevel.Important);
                }
                m_SetCurrentStep(1, dItem, dictChanges, "InstallItems");
            }
        }

        /// <summary>
        /// the folder for downloads: the one chosen in the settings, else one under the user's temp folder
        /// </summary>
        public static string GetDownloadFolder()
        {
            // read on each call, so a changed setting applies to the next download.
            string sFolder = Properties.Settings.Default.DownloadFolder;
            if (String.IsNullOrEmpty(sFolder))
                sFolder = Path.Combine(Path.GetTempPath(), "eDownloadManager");

            if (!Directory.Exists(sFolder))
                Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        /// <summary>
        /// the size of a file, or the Content-Length of an HTTP HEAD
        /// </summary>
        /// <param name="sPath">a file path or an address</param>
        /// <param name="oProxy">the proxy for the request, or null</param>
        /// <returns>the size in bytes, 0 if it can't be had</returns>
        public static long FileSize(string sPath, WebProxy oProxy)
        {
            try
            {
                // a relative path throws here and gives 0; an absolute path like C:\pkg\a.msi
                // becomes a file URI.
                Uri uri = new Uri(sPath);
                if (uri.IsFile)
                {
                    FileInfo fileInfo = new FileInfo(uri.LocalPath);
                    return fileInfo.Exists ? fileInfo.Length : 0;
                }

                // an unknown Content-Length is -1, which Math.Max turns into 0.
                using (WebResponse response = CreateRequest(uri, "HEAD", oProxy).GetResponse())
                    return Math.Max(response.ContentLength, 0);
            }
            catch (Exception ex)
            {
                // callers can't tell an empty file from a failure, both give 0. Logs through
                // Logging.Instance, as the method is static.
                Logging.Instance.WriteLogging(String.Format("Size of \"{0}\" unknown: {1}", sPath, ex.Message), Logging.MessageType.Warning, Logging.MessageLevel.Details);
                return 0;
            }
        }

        /// <summary>
        /// the MD5 checksum of a file
        /// </summary>
        /// <returns>lower-case hex digits</returns>
        public static string MD5(string sFile)
        {
            // 32 lower-case hex characters, for comparison with an expected checksum as text.
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream fs = File.OpenRead(sFile))
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", String.Empty).ToLowerInvariant();
        }

        #endregion // public

        #region private

        private static bool IsWebAddress(string sSource)
        {
            return sSource.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sSource.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static WebRequest CreateRequest(Uri uri, string sMethod, WebProxy oProxy)
        {
            WebRequest request = WebRequest.Create(uri);
            request.Method = sMethod;
            // without a proxy the request keeps the default proxy of WebRequest.
            if (oProxy != null)
                request.Proxy = oProxy;
            return request;
        }

        private string ReadText(Uri uri)
        {
            // decoded as UTF-8 unless the stream starts with a byte order mark; the charset of the
            // response is not read.
            using (WebResponse response = CreateRequest(uri, "GET", m_Proxy).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// copies the package from its URI (a file or an address) to its target file, reporting the percentage
        /// </summary>
        private void Download(DownloadItem dItem, int iItemsLeft, int iItemCount)
        {
            Uri uriSource = dItem.URI;
            Directory.CreateDirectory(Path.GetDirectoryName(dItem.TargetFile));
            // the request is made before the target file is created, so a failed request leaves no
            // new empty file.
            WebResponse response = uriSource.IsFile ? null : CreateRequest(uriSource, "GET", m_Proxy).GetResponse();

            using (response)
            using (Stream source = response == null ? File.OpenRead(uriSource.LocalPath) : response.GetResponseStream())
            using (FileStream target = File.Create(dItem.TargetFile))
            {
                // 64 KiB per read.
                byte[] buffer = new byte[65536];
                long lCopied = 0;
                int iRead, iPercent = 0;
                while ((iRead = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, iRead);
                    lCopied += iRead;

                    // 100 is reported once the file is closed and checked
                    int iNow = (int)(lCopied * 100 / Math.Max(dItem.FileLength, 1));
                    // the percentage uses FileLength from the description, not the bytes received;
                    // Max avoids a division by zero. 32768 of 65536 bytes gives 50. Only rises are
                    // reported, so at most 99 updates per item.
                    if (iNow > iPercent && iNow < 100)
                    {
                        iPercent = iNow;
                        m_Update(iItemsLeft, iItemCount, dItem, new Dictionary<string, object> { { "DownloadPercent", iPercent } });
                    }
                }
            }
        }

        private static Dictionary<string, DownloadItem> ToDictionary(List<DownloadItem> items)
        {
            // items with the same FullPath: the last one wins.
            Dictionary<string, DownloadItem> dictItems = new Dictionary<string, DownloadItem>();
            foreach (DownloadItem dItem in items)
                dictItems[dItem.FullPath] = dItem;
            return dictItems;
        }

        #endregion // private
    }
}
