using System;
using System.Collections.Generic;
using System.Windows;

namespace eDownloadManager
{
    /// <summary>
    /// The start of the download manager
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// reads the command line ('/Key:Value', '/Key') and the installed QUADATO products, and shows the main window
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Dictionary<string, string> commandlineArgs = new Dictionary<string, string>();
            foreach (string sArg in e.Args)
            {
                if (!sArg.StartsWith("/"))
                    continue;

                int iColon = sArg.IndexOf(':');
                string sKey = (iColon < 0 ? sArg.Substring(1) : sArg.Substring(1, iColon - 1)).ToLower();
                commandlineArgs[sKey] = iColon < 0 ? String.Empty : sArg.Substring(iColon + 1);
            }

            List<InstalledLanguage> installedLanguages;
            List<InstalledPlatform> installedPlatforms;
            Products.GetInstalledLanguagesAndPlatforms(out installedLanguages, out installedPlatforms);

            new MainWindow(commandlineArgs, installedLanguages, installedPlatforms, Logging.Instance).Show();
        }
    }
}
