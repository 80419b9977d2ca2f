using eDownloadManager.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace eDownloadManager
{
  /// <summary>
  /// Store all informations about QUADATO software packages
  /// </summary>
  public class DownloadItem
  {
    public const string TARGET_SYSTEM_WIN32 = "Win32";
    /// <summary>
    /// After a complete construction m_sTargetSystem holds only Win32 or x64; this value is mapped
    /// to Win32.
    /// </summary>
    public const string TARGET_SYSTEM_X86 = "x86";
    public const string TARGET_SYSTEM_X64 = "x64";

    #region Private members

    private bool m_fIsSelected;                                                                                 // is item selected
    private bool m_fIsEnabled = true;                                                                           // element is part of the list (selected or not)
    private bool m_fStandallone;                                                                                // is item standallone?
    private bool m_fOverridable;                                                                                // -> overwrite
    private string m_sName = string.Empty;                                                                      // QUADATO product
    private Dictionary<CultureInfo, string> m_dictDescription = new Dictionary<CultureInfo, string>();          // QUADATO description
    private string m_sDescription = string.Empty;                                                               // description used
    private string m_sInstallationCall = string.Empty;                                                          // command line for installation
    private string m_sUpdateCall = string.Empty;                                                                // command for for update
    private string m_sXmlContent = string.Empty;                                                                // description file content
    private string m_sSize = string.Empty;                                                                      // file size (string)
    private long m_lSize;                                                                                       // file size (long)
    private string m_sCheckSum = string.Empty;                                                                  //MD5 checksum
    private string m_sStatus = string.Empty;                                                                    // status message
    private int m_iStatus;                                                                                      // the status as number (for sorting)
    private int m_iDownloadPercent;                                                                             // download percentage
    private int m_iInstallPercent;                                                                              // installation percentage
    private string m_sVersion = string.Empty;                                                                   // QUADATO version
    private string m_sBaseVersion = string.Empty;                                                               // QUADATO version of underlying platform
    private string[] m_saVersion = new string[0];                                                               // QUADATO version
    private string m_sMainVersion = string.Empty;                                                               // First three parts of version (x.y.z)
    private string m_sFullPath = string.Empty;
    private string m_sProductGroup = string.Empty;                                                              // Platform, Platform Updates etc...
    private string m_sProductCode = string.Empty;                                                               // MSI product code
    private string m_sProductCodesUsed = string.Empty;
    private string m_sPatchCode = string.Empty;                                                                 // MSI patch code
    private string m_sLanguageId = string.Empty;
    private string m_sInternalId = string.Empty;
    private string m_sTargetSystem = string.Empty;
    private string m_sCompanyName = string.Empty;                                                               // required for SLC CD
    private string m_sTargetFile = string.Empty;                                                                // downloaded to
    private string m_sTargetPath = string.Empty;
    private string m_InfoUrl = string.Empty;                                                                    // URL to webpage with additional product information
    private bool m_bLanguagePackage;                                                                            // true if package is a language specific package
    private bool m_bVersionEGAsInstalled;                                                                        // true of EG package version is equal or greater as the installed platform
    private List<string> m_slCheck4Running = new List<string>();                                                // Processes that must be terminated before installation. element format is <processname>:<close (yes|no)>
    private CultureInfo m_cultureInfo = Thread.CurrentThread.CurrentUICulture;                                  // choosen language
    private CultureInfo m_cultureInfoDescription = Thread.CurrentThread.CurrentUICulture;                       // language of the description
    private Dictionary<string, string> m_dictElements = new Dictionary<string, string>();
    private System.Collections.Specialized.StringCollection m_scInstalledInfos = new System.Collections.Specialized.StringCollection();
    
    
    private StringCollection m_sVersionFilter = new StringCollection();
    
    private ResourceManager rm = new ResourceManager("eDownloadManager.Properties.Resources", Assembly.GetExecutingAssembly());

    private Process m_InstallationProcess;                                                                      // temporary process for installation
    private Logging m_lLog;                                                                                     // protocol

    /// <summary>
    /// the parents actions for this item (select one of the global actions)
    /// </summary>
    private DownloadItemActions m_iParentActions;
    
    /// <summary>
    /// Action to process with this item
    /// </summary>
    private DownloadItemActions m_iActions;

    #endregion

    /// <summary>
    /// Constructor for directory entries
    /// </summary>
    /// <param name="ci">the actual cuilture in which descriptions are displayed</param>
    /// <param name="Protocol">the chosen protocol</param>
    public DownloadItem(CultureInfo ci, Logging Protocol)
    {
      // Leaves all package fields empty and m_lSize at 0.
      m_cultureInfo = ci;
      m_cultureInfoDescription = ci;
      m_lLog = Protocol;
    }

    /// <summary>
    /// Constructor reading a package description
    /// </summary>
    /// <param name="SourcePath">path to source directory</param>
    /// <param name="localFile">local directory entry is as file or string</param>
    /// <param name="TargetPath">local path to target directories</param>
    /// <param name="VersionFilter">list of filter for platform version, empty list means not filtered</param>
    /// <param name="Actions">Actions for the DownloadItems.</param>
    /// <param name="ci">The actual culture in which the descriptions are displayed</param>
    /// <param name="Protocol">The chosen protocol</param>
    /// <param name="installedPlatforms">List of installed platforms count four parts. Needed to verify that english packages are installable.</param>
    /// <param name="oProxy">The proxy WebProxy object.</param>
    /// <param name="sProductFilter">Product filter</param>
    public DownloadItem(string SourcePath, string localFile, string TargetPath, StringCollection VersionFilter, DownloadItemActions Actions, CultureInfo ci, Logging Protocol, List<InstalledPlatform> installedPlatforms, WebProxy oProxy, string sProductFilter)
    {
      string sXmlFile = string.Empty, sPackageName = string.Empty, fullPath = string.Empty;
      XmlDocument xmldoc = new XmlDocument();


      // local variables
      m_lLog = Protocol;
      m_iDownloadPercent = 0;
      m_iInstallPercent = 0;
      m_sTargetPath = TargetPath;
      m_iParentActions = Actions;
      m_sVersionFilter = VersionFilter;
      m_cultureInfo = ci;
      m_cultureInfoDescription = ci;


      // load description file content
      if (!Tools.IllegalPath(localFile))
      {
        sXmlFile = localFile;
        localFile = File.ReadAllText(localFile, Encoding.UTF8);
      }
      m_sXmlContent = localFile;

      // Any exception in this block logs its message and returns with m_sFullPath and
      // m_sTargetFile still empty, so IsDownloaded then reports false.
      try
      {
        xmldoc.LoadXml(localFile);
        XmlNodeList xnl = xmldoc.GetElementsByTagName("Info");

        foreach (XmlNode node in xnl)
        {
          if (node.Attributes["Name"] != null)
          {
            // store only the first appearance
            if (!m_dictElements.ContainsKey(node.Attributes["Name"].Value))
              m_dictElements.Add(node.Attributes["Name"].Value, node.InnerText);

            switch (node.Attributes["Name"].Value)
            {
              case "Product":
                // fall back option is stand-alone
                ProductGroup = node.InnerText;
                break;

              case "ProductGroup":
                // overwrite option from value of "Product"
                if (ProductGroup.Equals(string.Empty))
                  ProductGroup = node.InnerText;
                break;

              case "ProductName":
                // QUADATO product name
                m_sName = node.InnerText;
                break;

              case "PackageName":
                // file name of downloadable package
                sPackageName = node.InnerText;
                break;

              case "ProductCode":
                // product code, needed for registry related search
                m_sProductCode = node.InnerText;
                break;

              case "ProductCodesUsed":
                // connection on product codes, needed for registry related search
                m_sProductCodesUsed = node.InnerText;
                break;

              case "PatchCode":
              case "PatchGUID":
                // patch code, needed for registry related search
                m_sPatchCode = node.InnerText;
                break;

              case "TargetSystem":
                // x86 or x64(AMD64)
                m_sTargetSystem = node.InnerText;
                break;

              case "CompanyName":
              case "CompanyLong":
                // CompanyName
                m_sCompanyName = node.InnerText;
                break;

              case "InfoUrl":
                // URL to product specific homepage
                m_InfoUrl = node.InnerText;
                break;

              case "ProductVersion":
                // version of the QUADATO product
                m_sVersion = node.InnerText;
                break;
              
              case "BaseVersion":
                // version of the underlying platform
                m_sBaseVersion = node.InnerText;
                break;

              case "LanguageId":
              case "ProductLanguage":
                // language id
                int iLanguageId = -1;
                // An id that parses but is not a known culture makes GetCultureInfo throw, and the
                // catch below then aborts construction. This also applies to "ProductLanguage",
                // although only "LanguageId" is stored.
                if (int.TryParse(node.InnerText, out iLanguageId))
                {
                  var languageName = CultureInfo.GetCultureInfo(iLanguageId).Name;
                }
                if (node.Attributes["Name"].Value == "LanguageId")
                {
                  m_sLanguageId = node.InnerText.Trim();
                }
  
                break;
              case "InternalId":
                m_sInternalId = node.InnerText;
                break;

              case "CheckSum":
                // The checksum is only part of the EG packages.
                // It will be calculated after the download
                m_sCheckSum = node.InnerText;
                break;

              case "FileSize":
              case "MsiSize":
              case "PackageSize":
              case "Size":
                // file size
                if (node.Attributes["Name"].Value.Equals("FileSize") || m_lSize == 0) //ESPDM-565
                {
                  // Only the last ';'-separated part counts, so "0;2048" stores 2048. "FileSize"
                  // always overwrites, and the other size names only fill a size that is still
                  // zero, so "FileSize" wins in any order. A failed parse sets m_lSize to 0.
                  string[] sizeParts = node.InnerText.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                  if (sizeParts.Length > 0)
                    long.TryParse(sizeParts[sizeParts.Length - 1], out m_lSize);
                }
                break;

              case "Check4Running":
              case "CheckForRunning":
                // Processes that must be terminated before installation. element format is <processname>:<close (yes|no)>
                m_slCheck4Running.AddRange(node.InnerText.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                break;

              case "Command":
                // command line for installation
                m_sInstallationCall = node.InnerText;
                break;

              case "UpdateCommand":
                // command line for update installation
                m_sUpdateCall = node.InnerText;
                break;

              case "Description":
                {
                  // the description in different languages
                  if (node.Attributes[m_cultureInfo.Name] != null)
                  {						
                    m_sDescription = node.Attributes[m_cultureInfo.Name].Value;
                    m_cultureInfoDescription = m_cultureInfo;
                  }
                  else
                  {
                    if (node.Attributes["en-US"] != null)
                    {
                      // fall back option is English
                      m_sDescription = node.Attributes["en-US"].Value;
                      m_cultureInfoDescription = new CultureInfo("en-US");
                    }
                    else
                    {
                      // find the first language as fall back option
                      foreach (XmlNode attribute in node.Attributes)
                      {
                        Regex regex = new Regex("[a-z]{2}-[A-Z]{2}");
                        Match match = regex.Match(attribute.Name);

                        if (match.Success)
                        {
                          m_sDescription = attribute.Value;
                          m_cultureInfoDescription = new CultureInfo(attribute.Name);
                          break;
                        }
                      }
                    }
                  }

                  // if no description exists: overwrite with inner text
                  if (m_sDescription.Equals(string.Empty))
                    m_sDescription = node.InnerText;

                  // overwrite language if "Language" attribute is given
                  XmlNode cultureAttribute = node.Attributes.GetNamedItem("Language");
                  // "Language" changes only the culture used for later resource lookups, not the
                  // text already chosen.
                  if ((cultureAttribute != null) && !cultureAttribute.Value.Equals(string.Empty))
                    m_cultureInfoDescription = new CultureInfo(cultureAttribute.Value);
                }
                break;

              case "StandAllone":
                // true if package is not dependend from another platform
                m_fStandallone = false;
                // TryParse accepts only "true" or "false" in any letter case; "1" or "yes" leave
                // the flag false.
                bool.TryParse(node.InnerText, out m_fStandallone);
                break;

              case "Overridable":
                // this package is meant for updating installed ones
                m_fOverridable = false;
                bool.TryParse(node.InnerText, out m_fOverridable);
                break;
            }
          }
        }
        
        // Workaround for stupid folder structure
        if (m_sInternalId != null && m_sLanguageId != null)
        {
          // The category is the part of InternalId before the first occurrence of LanguageId.
          // InternalId "301031" with LanguageId "1031" gives "30", which marks a language package.
          // An empty LanguageId is found at index 0 and gives an empty category, so no package is
          // marked.
          int index = m_sInternalId.IndexOf(this.m_sLanguageId);

          if (index != -1)
          {
            string sCategory = m_sInternalId.Substring(0, index);
            if (sCategory == "30")
            {
              // Package is a language package
              this.m_bLanguagePackage = true;
              // Check if version is equal or greater as installed platform
              this.m_bVersionEGAsInstalled = this.IsVersionEqualGreater(m_sVersion, installedPlatforms);
            }
          }
        }
        if(m_dictElements.Count == 0)
        {
          m_lLog.WriteLogging(string.Format("No package information found!\r\nSource: \"{0}\"\r\nTarget: \"{1}\"", SourcePath, TargetFile), Logging.MessageType.Error, Logging.MessageLevel.Details);
        }
        // full path to downloadable package
        if (!(Path.IsPathRooted(fullPath) || fullPath.StartsWith("http")))
        {
          // A SourcePath ending in "/" is prefixed directly. A backslash after the first character
          // means a local file or directory. Anything else takes SourcePath with the package's
          // extension.
          if (SourcePath.EndsWith("/") || fullPath.StartsWith("/"))
            fullPath = string.Format("{0}{1}", SourcePath, fullPath);
          else
          {
            if (SourcePath.IndexOf("\\") > 0)
            {
              if (!sPackageName.Equals(string.Empty))
              {
                // if SourcePath is a file, just replace filename
                if (File.Exists(SourcePath))
                {
                  // For source "C:\pkg\a.xml" and package "a.msi" this gives "C:\pkg\a.msi", and
                  // the target path becomes "C:\pkg".
                  fullPath = Path.ChangeExtension(SourcePath, Path.GetExtension(sPackageName));
                  m_sTargetPath = Path.GetDirectoryName(SourcePath);
                }
                else
                {
                  // A directory source "C:\pkg" with package "a%20b.msi" gives "C:\pkg\a b.msi".
                  fullPath = string.Format("{0}\\{1}", SourcePath, HttpUtility.UrlDecode(sPackageName));
                  m_sTargetPath = SourcePath;
                }
              }
            }
            else
            {
              if (fullPath.Equals(string.Empty))
              {
                fullPath = Path.ChangeExtension(SourcePath, Path.GetExtension(sPackageName));
              }
              else
              {
                fullPath = string.Format("{0}/{1}", SourcePath, fullPath);
              }
            }

          }
        }
      }
      catch (Exception e1)
      {
        m_lLog.WriteLogging(e1.Message, Logging.MessageType.Error, Logging.MessageLevel.Details);
        return;
      }

      // Overwrite ProductGroup
      if (!ProductGroup.Equals(string.Empty) && !ProductGroup.Equals(sProductFilter, StringComparison.InvariantCultureIgnoreCase) && !sProductFilter.Equals(string.Empty))
      {
        m_lSize = 0;
        m_lLog.WriteLogging(string.Format("Class: DownloadItem (Constructor): product filter \"{0}\" does not match product group \"{1}\" (package: \"{2}\")", sProductFilter, ProductGroup, sPackageName), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
        return;
      }
      else
      {
        m_lLog.WriteLogging(string.Format("Class: DownloadItem (Constructor): product filter \"{0}\" matches product group \"{1}\" (package: \"{2}\")", sProductFilter, ProductGroup, sPackageName), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
      }

      // default product name is file name
      if (m_sName.Equals(string.Empty))
        m_sName = Path.GetFileNameWithoutExtension(sXmlFile);

      // If any version filter entry exists, it must match the version
      if (m_sVersionFilter.Count > 0 && !(m_sVersionFilter).Contains(m_sVersion))
      {
        // when Patch: compare version
        bool bVersionMatch = false;
        foreach (string sMatch in m_sVersionFilter)
        {
          if (Products.IsEqual(sMatch, m_sVersion))
            bVersionMatch = true;
        }

        if (!bVersionMatch)
        {
          m_lSize = 0;
          string[] sfilter = new string[m_sVersionFilter.Count];
          m_sVersionFilter.CopyTo(sfilter, 0);
          m_lLog.WriteLogging(string.Format("Class: DownloadItem (Constructor): version filter \"{0}\" does not match filter \"{1}\" (package: \"{2}\")", string.Join(" || ", sfilter), m_sVersion, sPackageName), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
          return;
        }
        else
        {
          m_lLog.WriteLogging(string.Format("Class: DownloadItem (Constructor): version \"{0}\" is valid: \"{1}\". (package: \"{2}\")", m_sVersion, bVersionMatch, sPackageName), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
        }
      }
      else
      {
        string[] sfilter = new string[m_sVersionFilter.Count];
        m_sVersionFilter.CopyTo(sfilter, 0);
        m_lLog.WriteLogging(string.Format("Class: DownloadItem (Constructor): version filter \"{0}\" exactly matches filter \"{1}\" (package: \"{2}\")", string.Join(" || ", sfilter), m_sVersion, sPackageName), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
      }

      // fall back option for company name
      if (m_sCompanyName.Equals(string.Empty))
        m_sCompanyName = "QUADATO Software & Service GmbH & Co. KG";		
      
      // required information are not given -> exit initialisation
      if (sPackageName.Equals(string.Empty))
      {
        // Without a PackageName, "<Name>.msi" is assumed; the probe below may still switch to
        // .msp.
        sPackageName = string.Format("{0}.msi", m_sName);
      }


      if ((sXmlFile.Equals(string.Empty)) && (fullPath.Equals(string.Empty)))
      {
        // package of different user
        m_lSize = 0;
        m_lLog.WriteLogging("file name and download path are empty", Logging.MessageType.Message, Logging.MessageLevel.Advanced);
        return;
      }
      
      // complete empty information
      if (fullPath.Equals(string.Empty))
        fullPath = sXmlFile.Replace(Path.GetFileName(sXmlFile), sPackageName);

      // package does not exist -> exit initialisation
      if (m_lSize == 0)
      {
        // Probe order for a local source without a size from the XML: the computed path, the XML
        // path with ".xml" turned into ".msi", "<Name>.msp" beside the XML, then the XML path with
        // ".msp". The first non-zero size wins, and all zero rejects the item. The ".xml"
        // replacement is case-sensitive, and new Uri requires an absolute path here.
        if (((new Uri(fullPath)).Scheme == "file") && (DownloadHelper.FileSize(fullPath, oProxy) == 0))
        {
          fullPath = sXmlFile.Replace(".xml", ".msi");
          if (DownloadHelper.FileSize(fullPath, oProxy) == 0)// replace full path to file with xml extension to package extension (msi)
          {
            sPackageName = string.Format("{0}.msp", m_sName);
            fullPath = sXmlFile.Replace(Path.GetFileName(sXmlFile), sPackageName);
            if (DownloadHelper.FileSize(fullPath, oProxy) == 0)// replace file extension to .msp
            {
              fullPath = sXmlFile.Replace(".xml", ".msp");// replace target extension
              if (DownloadHelper.FileSize(fullPath, oProxy) == 0)
              {
                m_lSize = 0;
                m_lLog.WriteLogging(string.Format("Size of \"{0}\" is 0 Byte!", fullPath), Logging.MessageType.Warning, Logging.MessageLevel.Advanced);
                return;
              }
            }
          }
        }
      }
      m_sFullPath = fullPath;
      // A size from the XML takes precedence. Only a missing size is queried through
      // DownloadHelper, possibly over the network through oProxy.
      if (m_lSize == 0)
      {
        m_lSize = DownloadHelper.FileSize(m_sFullPath, oProxy); // get file size from large hard drive
      }
        
      if (m_lSize == 0)
      {
        m_lLog.WriteLogging(string.Format("Size of \"{0}\" is 0 Byte!", fullPath), Logging.MessageType.Warning, Logging.MessageLevel.Advanced);
        return;
      }
      // Megabytes to one decimal with ToEven rounding, formatted in the current culture: 1572864
      // bytes give "1.5", or "1,5" under a German culture.
      m_sSize = Math.Round((m_lSize / 1024.0 / 1024.0), 1, MidpointRounding.ToEven).ToString();// in mb
          
      // Checked only after the size lookups. An illegal target path shows a modal message box, so
      // this constructor can block until the user closes it.
      if (Tools.IllegalPath(TargetPath))
      {
        // protocol the illegal path
        string sErr = string.Format("{0}: Illegal character(s) in \"{1}\" detected!", m_sName, m_sTargetPath);
        MessageBox.Show(sErr, Path.GetFileNameWithoutExtension(Application.ExecutablePath), MessageBoxButtons.OK, MessageBoxIcon.Error);
        m_lLog.WriteLogging(sErr, Logging.MessageType.Error, Logging.MessageLevel.Details);

        m_lSize = 0;
        return;
      }

      // Modify target file: C:\temp\Path?file=text.txt --> C:\temp\Path\text.txt
      Uri oUri = new Uri(m_sFullPath);
      if (oUri.Scheme != "file")
      {
        int pos = m_sFullPath.IndexOf("?");
        if (pos > -1)
          m_sTargetFile = HttpUtility.UrlDecode(Path.Combine(TargetPath, m_sFullPath.Substring(m_sFullPath.IndexOf("file=") + 5)));
        else
          m_sTargetFile = HttpUtility.UrlDecode(Path.Combine(TargetPath, Path.GetFileName(oUri.LocalPath)));
      }
      else
        m_sTargetFile = HttpUtility.UrlDecode(Path.Combine(TargetPath, Path.GetFileName(m_sFullPath)));

      m_sTargetFile = Path.Combine(Path.GetDirectoryName(m_sTargetFile), string.Format("{0}{1}", Path.GetFileNameWithoutExtension(m_sTargetFile), Path.GetExtension(m_sTargetFile)));

      FileInfo fileInfo = new FileInfo(m_sTargetFile);

      if (m_iParentActions == DownloadItemActions.DOWNLOAD)
      {
        // StatusInfo for download
        if (IsDownloaded)
        {
          m_iDownloadPercent = 100;
          m_sStatus = rm.GetString("IDS_Status_Downloaded", m_cultureInfo);
        }
        else
        {
          m_iDownloadPercent = 0;
          m_sStatus = rm.GetString("IDS_Status_NotDownloaded", m_cultureInfo);
        }
      }
      else
      {
        // StatusInfo for installation
        if (IsInstalled(false))
        {
          string extension = (Path.GetExtension(m_sFullPath)).ToLower();
          switch (extension)
          {
            case ".msp":
              StringCollection patchCodes = Tools.getAllPatches(m_sProductCode);
              if (!patchCodes.Contains(m_sPatchCode))
              {
                m_iInstallPercent = 0;
                m_sStatus = rm.GetString("IDS_Status_NotInstalled", m_cultureInfo);
              }
              else
              {
                m_iInstallPercent = 100;
                m_sStatus = rm.GetString("IDS_Status_Installed", m_cultureInfo);
                if(fileInfo.Exists)
                  m_iDownloadPercent = 100;
              }
              break;
            default:
              m_iInstallPercent = 100;
              m_sStatus = rm.GetString("IDS_Status_Installed", m_cultureInfo);
              if (fileInfo.Exists)
                m_iDownloadPercent = 100;
              break;
          }
        }
        else
        {
          m_iDownloadPercent = 0;
          m_iInstallPercent = 0;
          m_sStatus = rm.GetString("IDS_Status_NotInstalled", m_cultureInfo);
        }                    

        // if a local source fails, use target path as source instead
        if ((m_iParentActions == DownloadItemActions.INSTALL) && (new Uri(m_sFullPath)).Scheme.Equals("file") && (!File.Exists(m_sTargetFile)) && (File.Exists(m_sFullPath)))
          m_sTargetPath = m_sFullPath;
      }

      // Only an exact, case-sensitive "x64" stays; "x86", "X64", empty and anything else become
      // "Win32".
      switch (m_sTargetSystem)
      {
        case TARGET_SYSTEM_X64:
          m_sTargetSystem = TARGET_SYSTEM_X64;
          break;
        default:
          m_sTargetSystem = TARGET_SYSTEM_WIN32;
          break;
      }     

      // Manipulate commandline if empty
      if (m_sInstallationCall.Equals(string.Empty))
        m_sInstallationCall = string.Format("msiexec /i \"{0}\"  INSTALLLEVEL=\"999\" /qb", m_sTargetFile);

      m_sCompanyName = CompanyName;
      // "2.6.3009.0" gives main version "2.6.3009", "2.6" stays "2.6", and an empty version gives
      // an empty main version.
      m_saVersion = m_sVersion.Split(".".ToCharArray());
      m_sMainVersion = string.Join(".", m_saVersion, 0, Math.Min(3, m_saVersion.Length));

      if (Settings.Default.DebugLevel >= 7)
        m_lLog.WriteLogging(string.Format("package path: \"{0}\"", m_sFullPath), Logging.MessageType.Message, Logging.MessageLevel.Normal);

      m_lLog.WriteLogging(string.Format("{0}: {1}", this.ToString(), m_sStatus), Logging.MessageType.Message, Logging.MessageLevel.Normal);
    }

    #region Properties
    /// <summary>
    /// Gets or sets the parent action.
    /// </summary>
    /// <value>
    /// The parent action.
    /// </value>
    public DownloadItemActions ParentAction  
    {
      get { return m_iParentActions; }
      set { m_iParentActions = value; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is license client both 32 and 64 bit.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is license client both 32 and 64 bit; otherwise, <c>false</c>.
    /// </value>
    public bool IsLicenseClient
    {
      get
      {
        // Exact match against two fixed product codes; a code that differs only in letter case
        // does not match.
        return (m_sProductCode.CompareTo("{0100BD88-3990-431F-9175-AB60E31AFFDE}") == 0 || m_sProductCode.CompareTo("{06400E16-27C0-412B-AB67-6A677D35C85D}") == 0);
      }
    }

    /// <summary>
    /// Gets the actions.
    /// </summary>
    /// <value>
    /// The actions.
    /// </value>
    public DownloadItemActions Actions
    {
      get
      {
        // Recomputed on every read from the parent action and IsDownloaded, which may hash the
        // whole file. Under INSTALL a downloaded item yields NONE; under DOWNLOAD_INSTALL it
        // yields INSTALL once the file is present.
        switch (m_iParentActions)
        {
          case DownloadItemActions.DOWNLOAD:
            if (IsDownloaded) m_iActions = DownloadItemActions.NONE; else m_iActions = DownloadItemActions.DOWNLOAD;
            break;
          case DownloadItemActions.DOWNLOAD_INSTALL:
            if (IsDownloaded) m_iActions = DownloadItemActions.INSTALL; else m_iActions = DownloadItemActions.DOWNLOAD;
            break;
          case DownloadItemActions.INSTALL:
            if (IsDownloaded) m_iActions = DownloadItemActions.NONE; else m_iActions = DownloadItemActions.INSTALL;
            break;
          default:
            m_iActions = DownloadItemActions.NONE;
            break;
        }
        return m_iActions;
      }
    }

    /// <summary>
    /// MD5 checksum
    /// </summary>
    public string Checksum
    {
      get { return m_sCheckSum; }
    }

    /// <summary>
    /// Public QUADATO company name
    /// </summary>
    public string CompanyName
    {
      get
      {
        return m_sCompanyName;
      }
    }

    /// <summary>
    /// Package description
    /// </summary>
    public string Description
    {
      get
      {
        return InterpreteDescription(m_sDescription);
      }
    }

    /// <summary>
    /// DOC_DESC.XML file content
    /// </summary>
    public string DescriptionFile
    {
      get
      {
        return m_sXmlContent;
      }
    }

    /// <summary>
    /// Download progress in percent
    /// </summary>
    public int DownloadPercent
    {
      get { return m_iDownloadPercent; }
      set { m_iDownloadPercent = value; }
    }

    /// <summary>
    /// File extension
    /// </summary>
    public string Extension
    {
      get { return  Path.GetExtension(m_sFullPath); }
    }
    /// <summary>
    /// Path to extracted files
    /// </summary>
    public string ExtractionPath { get; set; }

    /// <summary>
    /// Installation progress in percent
    /// </summary>
    public int InstallPercent
    {
      get { return m_iInstallPercent; }
      set { m_iInstallPercent = value; }
    }

    /// <summary>
    /// File Size in bytes
    /// </summary>
    public long FileLength
    {
      get
      {
        return m_lSize;
      }
    }

    /// <summary>
    /// Get the fill source path
    /// </summary>
    public string FullPath
    {
      get { return m_sFullPath; }
    }

    /// <summary>
    /// Defines if this is a language only package
    /// </summary>
    public bool IsLanguagePackage
    {
      get { return m_bLanguagePackage; }
    }

    /// <summary>
    /// Gets the LanguageID
    /// </summary>
    public string LanguageID
    {
      get { return m_sLanguageId; }
    }

    /// <summary>
    /// Gets the InternalID
    /// </summary>
    public string InternalID
    {
      get { return m_sInternalId; }
    }

    /// <summary>
    /// This method checks, if the DownloadItem represents a platform hotfix
    /// </summary>        
    /// <returns>True, if the DownloadItem represents a platform hotfix.</returns>
    public bool IsPlatformHotfix()
    {
      bool ret = false;

      //Check, if the loaded DownloadItem if the right one and 
      //the InternalId element contains a value
      if (this.m_sInternalId != null
        //and the ProductCategory is 1000 which indicates, that it is a hotfix for the platform
        && this.m_sInternalId == "1000")
        ret = true;

      return ret;
    }

    /// <summary>
    /// Command line to be used (variables are interpreted)
    /// </summary>
    public string[] InstallationCall
    {
      get { return InterpreteDescription(m_sInstallationCall, true); }
    }

    /// <summary>
    /// Update-Commandline to be used (variables are interpreted)
    /// </summary>
    public string[] UpdateCall
    {
      get { return InterpreteDescription(m_sUpdateCall, true); }
    }

    /// <summary>
    /// Version of installed product
    /// Determined using registry
    /// </summary>
    public string InstalledVersion
    {
      get
      {
        // " - " means no matching installation; CanUpdate tests for this exact string.
        if (m_sName.Equals(string.Empty))
          return " - ";

        string sInstalled = Products.Installed(m_sName, m_sTargetSystem);
        if (sInstalled.StartsWith(Products.NO_PRODUCT))
        {
          // Falls back from the name lookup to the product code. The entry from
          // Tools.Instance.InstalledProducts ("code|version") is preferred when the first lookup
          // does not begin with it.
          sInstalled = Products.InstalledProductCode(m_sProductCode);
          //try to match aginst productcode to handle downgrades
          var sInstalledProductsCode = Tools.Instance.InstalledProducts.Where(s => s.StartsWith(this.m_sProductCode, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(this.m_sProductCode)).FirstOrDefault();
          if (string.IsNullOrEmpty(sInstalledProductsCode))
          {
            m_lLog.WriteLogging(string.Format("Product: {0} not found", m_sProductCode), Logging.MessageType.Message, Logging.MessageLevel.Details);
            return " - ";
          }

          m_lLog.WriteLogging(string.Format("InstalledVersion:\r\nFirst method:\t{0}\r\nSecond method:\t{1}",sInstalled, sInstalledProductsCode), Logging.MessageType.Message, Logging.MessageLevel.Details);

          if (!sInstalled.ToUpper().StartsWith(sInstalledProductsCode.ToUpper()))
          {
            sInstalled = sInstalledProductsCode;
          }
        }
        // the first part is the guid and the second the version
        string[] sArray = sInstalled.Split('|');
        if (sArray.Length < 1)
        {
          Logging.Instance.WriteLogging("No version information found!", Logging.MessageType.Warning, Logging.MessageLevel.Details);
          return " - ";
        }
        // Filled lazily because the constructor can return before it sets these fields.
        if (m_saVersion.Length == 0)
          m_saVersion = m_sVersion.Split(".".ToCharArray());
        if (m_sMainVersion.Equals(string.Empty))
          m_sMainVersion = string.Join(".", m_saVersion, 0, Math.Min(3, m_saVersion.Length));

        if (IsLicenseClient)
        {
          if (Products.IsLess(m_sMainVersion, sArray[1]) || sArray[1].Equals("0.0.0.0"))
            return " - ";
        }
        else if (!Products.IsEqual(m_sMainVersion, sArray[1]))
          return " - ";

        return sArray[1];
      }
    }

    /// <summary>
    /// Is file downloaded to target directory and controll checksum
    /// </summary>
    public bool IsDownloaded
    {
      get
      {
        // Without a target file nothing counts as downloaded. A file is accepted when its length
        // equals m_lSize and, if a checksum is given, the MD5 string matches exactly, so the
        // letter case must agree with DownloadHelper.MD5.
        if (m_sTargetFile.Equals(string.Empty))
          return false;

        FileInfo fileInfo = new FileInfo(m_sTargetFile);
        string chkDownloaded = string.Empty;
        if (fileInfo.Exists)
        {
          if (fileInfo.Length.Equals(m_lSize))
          {
            if (m_sCheckSum.Equals(string.Empty))
              return true;
            chkDownloaded = DownloadHelper.MD5(m_sTargetFile);
            if (chkDownloaded.Equals(m_sCheckSum))
              return true;
          }
        }
        // Every failed check resets the download percentage as a side effect.
        m_iDownloadPercent = 0;

        if (fileInfo.Exists)
        {
          m_lLog.WriteLogging(string.Format("Download of file: \"{0}\" failed!", m_sTargetFile), Logging.MessageType.Error, Logging.MessageLevel.Verbose);
          m_lLog.WriteLogging(string.Format("Expected checksum: \"{0}\", expected file size: \"{1}\"", m_sCheckSum, m_lSize), Logging.MessageType.Error, Logging.MessageLevel.Normal);
          m_lLog.WriteLogging(string.Format("Measured checksum: \"{0}\", measured file size: \"{1}\"", chkDownloaded, fileInfo.Length), Logging.MessageType.Error, Logging.MessageLevel.Normal);
        }

        return false;
      }
    }

    /// <summary>
    /// Is this item installed
    /// </summary>
    /// <param name="bCheckDirect">If true the existing of a specific product version is checked instead of the installed product itself</param>
    /// <returns>True if the Downloaditem is installed</returns>
    public bool IsInstalled(bool bCheckDirect)
    {
      // A patch counts as installed when its patch code is among the product's patches. Anything
      // else must match an entry "ProductCode|Version" in Tools.Instance.InstalledProducts,
      // ignoring case; bCheckDirect asks CheckInstalledProducts instead.
      string extension = (Path.GetExtension(m_sFullPath)).ToLower();
      switch (extension)
      {
        case ".msp":
          StringCollection patchCodes = Tools.getAllPatches(m_sProductCode);
          if (patchCodes.Contains(m_sPatchCode))
            return true;
          break;
        default:
          if (bCheckDirect)
          {
            bool bInstalled = false;
            Tools.Instance.CheckInstalledProducts(ref bInstalled, m_sProductCode, Version);
            return bInstalled;
          }
          return Tools.Instance.InstalledProducts.Any(s => s.Equals(string.Format("{0}|{1}", m_sProductCode, Version), StringComparison.OrdinalIgnoreCase));
      }
      return false;
    }

    /// <summary>
    /// Is the source local
    /// </summary>
    public bool IsLocal
    {
      get
      {
        // Determines if a file is local by comparing the IP address of the
        // host name from the Uri instance with the IP addresses of the local
        // machine.
        bool fLocal = false;

        // Both host names are resolved through DNS on every read, so this can block. A local match
        // with no target file returns false at once.
        IPAddress[] hostIPAddresses = Dns.GetHostAddresses(URI.Host);
        IPAddress[] localMachineIPAddresses = Dns.GetHostAddresses(Dns.GetHostName());
         
        foreach (IPAddress hostIPAddress in hostIPAddresses)
        {
          // Is the host the loopback address.
          if (IPAddress.IsLoopback(hostIPAddress))
          {
            fLocal = true;
            break;
          }
          // Check against the local machine IP addresses.
          foreach (IPAddress localMachineIPAddress in localMachineIPAddresses)
          {
            if (hostIPAddress.Equals(localMachineIPAddress))
            {
              fLocal = true;
              break;
            }
          }
          if (fLocal && !File.Exists(this.TargetFile))
          {
            // found by DNS test, but the target file does not exist
            return false;
          }
        }
        return fLocal;
      }
    }

    /// <summary>
    /// Is package selected to install
    /// </summary>
    public bool IsSelected
    {
      get { return m_fIsSelected; }
      set
      {
        // The value is silently dropped unless the item is usable or the parent action is only
        // DOWNLOAD. IsUsable runs first and writes log entries on each call.
        if (IsUsable || m_iParentActions == DownloadItemActions.DOWNLOAD)
          m_fIsSelected = value;
      }
    }

    /// <summary>
    /// Is item part of package list
    /// A deselected element is disabled
    /// </summary>
    public bool IsEnabled
    {
      get { return m_fIsEnabled; }
      set { m_fIsEnabled = value; }
    }

    /// <summary>
    /// A list of all installed products and versions
    /// </summary>
    public StringCollection InstalledInfos
    {
      get
      {
        // An empty result is not cached and is queried again on the next read.
        if (this.m_scInstalledInfos.Count == 0)
        {
          m_scInstalledInfos = Products.GetInstalledInfos();
        }
        return m_scInstalledInfos;
      }
    }

    /// <summary>
    /// Can this item be installed
    /// </summary>
    public bool IsUsable
    {
      get
      {
        bool fUsable = m_fStandallone;
        if (!fUsable)
        {
          // this package always depends on a platform
          m_lLog.WriteLogging(string.Format("Class: DownloadItem (IsUsable): Package: \"{0}\" needs installed platform!", Name), Logging.MessageType.Message, Logging.MessageLevel.Advanced);

          // looking for the installed platform
          // find the matching platform version
          // looks like 2.6.3009|x64 if  2.6.3009.0 x64 is needed
          string sMainVersion = string.Format("{0}|{1}", m_sMainVersion, m_sTargetSystem);          
          
          // Install actions need the platform entry "<main version>|<target system>" in
          // InstalledInfos; download-only does not. The base version, patch and patch-code test
          // gates both cases.
          bool bInstalled = InstalledInfos.Contains(sMainVersion);

          if (m_sBaseVersion.Equals(string.Empty) || m_sBaseVersion.Equals(InstalledVersion) || Tools.getAllPatches(m_sProductCode).Count > 0 || m_sPatchCode.Equals(string.Empty))
          {
            if ((m_iParentActions == DownloadItemActions.DOWNLOAD_INSTALL) || (m_iParentActions == DownloadItemActions.INSTALL))
            {
              if (bInstalled)
              {
                fUsable = true;
                m_lLog.WriteLogging(string.Format("Class: DownloadItem (IsUsable): compatible product found: \"{0}\" (package: \"{1}\")", sMainVersion, Name), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
              }
            }
            else
            {
              fUsable = true;
              m_lLog.WriteLogging(string.Format("Class: DownloadItem (IsUsable): compatible product found: \"{0}\" (package: \"{1}\")", sMainVersion, Name), Logging.MessageType.Message, Logging.MessageLevel.Advanced);
            }
          }
            
        }
        else
        {
          m_lLog.WriteLogging(string.Format("Class: DownloadItem (IsUsable): Package: \"{0}\" is standallone!", Name), Logging.MessageType.Message, Logging.MessageLevel.Advanced);

          if ((m_iParentActions == DownloadItemActions.DOWNLOAD_INSTALL) || (m_iParentActions == DownloadItemActions.INSTALL))
          {
            // A standalone x64 package cannot be installed on a 32-bit OS; downloading it stays
            // allowed.
            if (!Environment.Is64BitOperatingSystem && m_sTargetSystem.Equals(TARGET_SYSTEM_X64))
              fUsable = false;
          }
        }
        m_lLog.WriteLogging(string.Format("Class: DownloadItem (IsUsable): Result: \"{0}\" (package: \"{1}\")", fUsable, Name), Logging.MessageType.Message, Logging.MessageLevel.Advanced);

        // Language packages also need a build not below an installed platform's, as decided in the
        // constructor.
        if (fUsable && IsLanguagePackage)
        {
          fUsable = m_bVersionEGAsInstalled;
        }
        return fUsable;
      }
    }

    /// <summary>
    /// Package name (not file name)
    /// </summary>
    public string Name
    {
      get { return m_sName; }
    }

    /// <summary>
    /// Numerical value of the status
    /// </summary>
    public int NumericStatus
    {
      get
      {
        // Average of both percentages, rounded as a decimal with the default banker's rounding: 1
        // and 0 give 0.5, which rounds to 0, and 3 and 0 give 1.5, which rounds to 2.
        m_iStatus = (int)Math.Round( (decimal) (m_iDownloadPercent + m_iInstallPercent) / 2m);
        return m_iStatus;
      }
    }

    /// <summary>
    /// Used fro categorization
    /// </summary>
    public string ProductGroup
    {
      get { return m_sProductGroup; }
      set { m_sProductGroup = value; }
    }

    /// <summary>
    /// MSI product code (if given)
    /// </summary>
    public string ProductCode
    {
      get 
      {
        // Get the installed product code. This make sense if the product code is part of the existing location path (final media of product)
        if (m_sProductCode.Equals(string.Empty))
        {
          // Expects "code|version|target". The code is taken only when version and target both
          // match, and is then kept.
          string[] sInstalled = Products.Installed(m_sName).Split("|".ToCharArray());
          if (sInstalled[1] == m_sVersion && sInstalled[2] == m_sTargetSystem)
            m_sProductCode = sInstalled[0];
        }
        return m_sProductCode; 
      }
    }


    /// <summary>
    /// connntected product codes. Relevant for QUADATO.Platform.2.6
    /// </summary>
    public string ProductCodesUsed
    {
      get { return m_sProductCodesUsed; }
    }

    /// <summary>
    /// To be compatible with GUI DataGrid
    /// </summary>
    public string Id
    {
      // For example "{code};2.6.3009.0;" when no used codes are given.
      get { return string.Format("{0};{1};{2}", m_sProductCode, m_sVersion, m_sProductCodesUsed); }
    }

    /// <summary>
    /// MSI patch code (if given)
    /// </summary>
    public string PatchCode
    {
      get { return m_sPatchCode; }
    }

    /// <summary>
    /// File size
    /// </summary>
    public string Size
    {
      get { return m_sSize; }
    }

    /// <summary>
    /// Actual status the item
    /// </summary>
    public string Status
    {
      get { return m_sStatus; }
      set { m_sStatus = value; }
    }

    /// <summary>
    /// Path and file name of the downloaded package
    /// </summary>
    public string TargetFile
    {
      get
      {
        // Under DOWNLOAD_INSTALL each read moves the stored target into the download folder and
        // keeps it there, so m_sTargetFile differs before and after the first read.
        if(ParentAction.Equals(DownloadItemActions.DOWNLOAD_INSTALL))
        {
          m_sTargetFile = Path.Combine(DownloadHelper.GetDownloadFolder(), Path.GetFileName(m_sTargetFile));
        }
        return m_sTargetFile;
      }
      set { m_sTargetFile = value; }
    }

    /// <summary>
    /// QUADATO WIN32 or ...
    /// </summary>
    public string TargetSystem
    {
      get { return m_sTargetSystem; }
    }


    /// <summary>
    /// Download from local file if exists
    /// </summary>
    public Uri URI
    {
      get
      {
        // Check if download is
        FileInfo fileInfo = new FileInfo(m_sTargetFile);
        // Uses the same size and checksum test as IsDownloaded to prefer the local file.
        if (fileInfo.Exists && fileInfo.Length == m_lSize)
        {
          if (m_sCheckSum.Equals(string.Empty))
            return new Uri(m_sTargetFile);
          else
          {
            if (m_sCheckSum.Equals(DownloadHelper.MD5(m_sTargetFile)))
              return new Uri(m_sTargetFile);
          }
        }

        // Default: download from internet
        return new Uri(m_sFullPath);                
      }
    }

    /// <summary>
    /// QUADATO version
    /// </summary>
    public string Version
    {
      get { return m_sVersion; }
    }

    /// <summary>
    /// QUADATO version of the underlying platform
    /// </summary>
    public string BaseVersion
    {
      get { return m_sBaseVersion; }
    }

    /// <summary>
    /// Product specific URL
    /// </summary>
    public string InfoUrl
    {
      get
      {
        // {xml:Name} comes from the description, {env:VAR} from the environment, {PackagePath}
        // from the target path, and anything else from a resource in the description culture. A
        // missing variable or resource yields null, and Replace with null deletes the placeholder.
        string URL = m_InfoUrl;
        Regex regex = new Regex(@"\{([a-zA-Z0-9:-_\.;]{1,})\}");
        MatchCollection matchCollection = regex.Matches(m_InfoUrl);

        foreach (Match match in matchCollection)
        {
          if (match.Groups[1].Value.StartsWith("xml:"))
          {
            string sElement = match.Groups[1].Value.Substring(4);
            if (m_dictElements.ContainsKey(sElement))
            {
              URL = URL.Replace(match.Groups[0].Value, m_dictElements[sElement]);
            }
            else
            {// if missing, read the description file directly
              XmlDocument xml = new XmlDocument();
              xml.LoadXml(DescriptionFile);
              XmlNodeList xnl = xml.GetElementsByTagName("Info");
              foreach (XmlNode node in xnl)
              {
                // store only the first appearance
                if (!m_dictElements.ContainsKey(node.Attributes["Name"].Value))
                  m_dictElements.Add(node.Attributes["Name"].Value, node.InnerText);
                if (node.Attributes["Name"].Value.Equals(sElement, StringComparison.InvariantCultureIgnoreCase))
                {
                  URL = URL.Replace(match.Groups[0].Value, m_dictElements[sElement]);
                  break;
                }
              }
            }
          }
          else if (match.Groups[1].Value.StartsWith("env:"))
          {
            URL = URL.Replace(match.Groups[0].Value, Environment.GetEnvironmentVariable(match.Groups[1].Value.Substring(4)));
          }
          else
          {
            switch (match.Groups[1].Value)
            {
              case "PackagePath":
                URL = URL.Replace(match.Groups[0].Value, string.Format(@"{0}\", m_sTargetPath));
                break;

              default:
                URL = URL.Replace(match.Groups[0].Value, rm.GetString(match.Groups[1].Value, m_cultureInfoDescription));
                break;
            }            
          }
        }
        return URL;
      }
    }

    /// <summary>
    /// True is all conditions for update are fulfilled
    /// </summary>
    public bool CanUpdate
    {
      get
      {
        // Patches never count as updatable. Only the last dotted part is compared: new
        // "2.6.3009.5" against installed "2.6.3009.3" gives 5 >= 3, and equal numbers also
        // qualify. An update command or an .msi package is then required.
        if ((Path.GetExtension(m_sFullPath)) == ".msp")
          return false;
        
        // is any installed version available
        int lastDot = Version.LastIndexOf(".");
        if (lastDot == -1)
          return false;
        string sNew = Version.Substring(lastDot + 1);

        // Each InstalledVersion read repeats the registry lookup and its logging.
        lastDot = InstalledVersion.LastIndexOf(".");
        if ((lastDot == -1) || (InstalledVersion.Equals(" - ")))
          return false;
        string sInstalled = InstalledVersion.Substring(lastDot + 1);

        // Structure in download folder matches to remote -> is last digit a number 
        int iNew = 0;
        if (!int.TryParse(sNew, out iNew))
          return false;

        // Structure in download folder matches to remote -> is last digit a number 
        int iInstalled = 0;
        if (!int.TryParse(sInstalled, out iInstalled))
          return false;

        return ((iNew >= iInstalled) && (!m_sUpdateCall.Equals(string.Empty) || Extension.Equals(".msi", StringComparison.InvariantCultureIgnoreCase)));
      }
    }

    /// <summary>
    /// Is this a complete product
    /// </summary>
    public bool StandAllone
    {
      get 
      { 
        return m_fStandallone; 
      }
    }

    /// <summary>
    /// Is update desired
    /// Used for productive fixes (hotfix, patches)
    /// </summary>
    public bool Overridable
    {
      get 
      { 
        return m_fOverridable; 
      }
    }

    /// <summary>
    /// A list of process that has to be checked for running
    /// </summary>
    public List<string> CheckForRunning
    {
      get
      {
        return m_slCheck4Running;
      }
    }
    #endregion

    /// <summary>
    /// Copy content of given item to another item
    /// </summary>
    /// <param name="Target">Download item to be filled with all necessary data</param>
    public void CopyTo(DownloadItem Target)
    {
      // Cultures are cloned and the description dictionary is copied. The installation process,
      // version array, version filter and Check4Running list are shared with Target.
      // m_dictElements and the percentages are not copied.
      Target.m_cultureInfo = (CultureInfo)m_cultureInfo.Clone();
      Target.m_cultureInfoDescription = (CultureInfo)m_cultureInfoDescription.Clone();
      Target.m_fIsSelected = m_fIsSelected;
      Target.m_fIsEnabled = m_fIsEnabled;
      Target.m_fStandallone = m_fStandallone;
      Target.m_fOverridable = m_fOverridable;
      Target.m_iParentActions = m_iParentActions;
      Target.m_InstallationProcess = m_InstallationProcess;
      Target.m_sInstallationCall = m_sInstallationCall;
      Target.m_sUpdateCall = m_sUpdateCall;
      Target.m_saVersion = m_saVersion;
      Target.m_sMainVersion = m_sMainVersion;

      // Target's status comes from this item's download or install state, not from Target's own.
      if (ParentAction == DownloadItemActions.DOWNLOAD)
      {
        // StatusInfo for download
        if (IsDownloaded)
          Target.m_sStatus = rm.GetString("IDS_Status_Downloaded", m_cultureInfo);
        else
          Target.m_sStatus = rm.GetString("IDS_Status_NotDownloaded", m_cultureInfo);
      }
      else if ((ParentAction == DownloadItemActions.DOWNLOAD_INSTALL) || (ParentAction == DownloadItemActions.INSTALL))
      {
        // StatusInfo for installation
        if (IsInstalled(false))
          Target.m_sStatus = rm.GetString("IDS_Status_Installed", m_cultureInfo);
        else
          Target.m_sStatus = rm.GetString("IDS_Status_NotInstalled", m_cultureInfo);
      }
      else
        Target.m_sStatus = m_sStatus;

      Target.m_lSize = m_lSize;
      Target.m_sCheckSum = m_sCheckSum;
      Target.m_sCompanyName = m_sCompanyName;
      Target.m_sDescription = m_sDescription;
      Target.ProductGroup = ProductGroup;
      Target.m_dictDescription = new Dictionary<CultureInfo, string>(m_dictDescription);
      Target.m_sFullPath = m_sFullPath;
      Target.m_sName = m_sName;
      Target.m_sProductCode = m_sProductCode;
      Target.m_sProductCodesUsed = m_sProductCodesUsed;
      Target.m_sPatchCode = m_sPatchCode;
      Target.m_sSize = m_sSize;
      Target.m_sTargetFile = m_sTargetFile;
      Target.m_sTargetPath = m_sTargetPath;
      Target.m_sTargetSystem = m_sTargetSystem;
      Target.m_sVersion = m_sVersion;
      Target.m_sBaseVersion = m_sBaseVersion;
      Target.m_sVersionFilter = m_sVersionFilter;
      Target.m_sXmlContent = m_sXmlContent;        
      Target.m_InfoUrl = m_InfoUrl;
      Target.m_sLanguageId = m_sLanguageId;
      Target.m_sInternalId = m_sInternalId;
      Target.m_bLanguagePackage = m_bLanguagePackage;
      Target.m_bVersionEGAsInstalled = m_bVersionEGAsInstalled;
      Target.m_slCheck4Running = m_slCheck4Running;
    }

    /// <summary>
    /// An overwrite for GUI list
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return string.Format("{0} {1}", m_sVersion, m_sName);
    }
   
    #region methods
    /// <summary>
    /// Method for starting uninstallation of the Downloaditem
    /// </summary>
    public void Uninstall()
    {
      // Only items for which CanUpdate reports true are uninstalled.
      if (!CanUpdate)
        return;
      
      string argument = string.Empty;
      switch ((Path.GetExtension(m_sFullPath)).ToLower())
      {
        case ".msi":
          Guid productGuid;
          // Gives "/X{CODE} /qb" with the code in braces and upper case. A code that does not
          // parse as a GUID, or a patch, starts nothing.
          if (Guid.TryParse(ProductCode, out productGuid))
            argument = string.Format("/X{0} /qb", productGuid.ToString("B").ToUpperInvariant());
          break;
        case ".msp":
          break;

      }

      if (!argument.Equals(string.Empty))
      {
        // Blocks the caller until msiexec exits.
        using (Process p = Process.Start("MsiExec.exe", argument))
          p.WaitForExit();
      }
    }


    /// <summary>
    /// Interprete the description with any given culture. Replacing dynamic elements like variables
    /// </summary>
    /// <param name="Text">string to be interpreted</param>
    /// <returns>interpreted string</returns>
    public string InterpreteDescription(string Text)
    {
      return InterpreteDescription(Text, false)[0];
    }

    /// <summary>
    /// Interprete the description with any given culture. Replacing dynamic elements like variables
    /// </summary>
    /// <param name="Text">string to be interpreted</param>
    /// <param name="bCommandLine">if used for calling .EXE or .MSI application (action will be called silent if true)</param>
    /// <returns>interpreted string</returns>
    public string[] InterpreteDescription(string Text, bool bCommandLine)
    {
      string sVariable = string.Empty;
      char[] separators = { ' '};
      string[] result = { string.Empty};
      // Command lines split at the first space into program and arguments: "msiexec /i \"a.msi\""
      // gives "msiexec" and "/i \"a.msi\"". Placeholders are replaced in each part separately, so
      // one must not span the split.
      if (bCommandLine)
        result = Text.Split(separators, 2);	
      else
        result[0] = Text;

      try
      {
        Regex regex = null;
        MatchCollection matchCollection = null;

        for (int i = 0; i < result.Length; i++)
        {
          // replace values from DOC_DESC.XML
          // VALUE:START_POS,TEXT_LENGTH;
          regex = new Regex(@"\{([a-z,A-Z0-9:-_\.;~]+)\}");
          matchCollection = regex.Matches(result[i]);
          foreach (Match match in matchCollection)
          {
            if (match.Groups[1].Value.StartsWith("xml:"))
            {
              string sElement = match.Groups[1].Value.Substring(4);
              // The substring form is "{name:start,length}" or "{name~start,length}":
              // "{xml:ProductVersion:0,3}" with "2.6.3009.0" gives "2.6". Without a length the
              // rest from start is used. A separator at the first character is not treated as one.
              int iStart = 0;
              int iLength = -1;
              int iSeparator = sElement.IndexOf(':');
              if (iSeparator < 0)
                iSeparator = sElement.IndexOf('~');

              if (iSeparator > 0)
              {
                string[] arrayDescInfo = sElement.Substring(iSeparator + 1).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (arrayDescInfo.Length > 0)
                  int.TryParse(arrayDescInfo[0], out iStart);
                if (arrayDescInfo.Length > 1)
                  int.TryParse(arrayDescInfo[1], out iLength);
                sElement = sElement.Substring(0, iSeparator);
              }     
              
              // check if element already in dictionary
              if (m_dictElements.ContainsKey(sElement))
              {
                if (iLength == -1 )
                  iLength = m_dictElements[sElement].Length - iStart;

                // A start or length beyond the value throws, and the catch below returns a single
                // empty string.
                result[i] = result[i].Replace(match.Groups[0].Value, m_dictElements[sElement].Substring(iStart, iLength));
              }
              else
              {
                string sXml = DescriptionFile;
                // m_sXmlContent normally holds XML text; only text that passes as a legal path is
                // read as a file.
                if (!Tools.IllegalPath(DescriptionFile))
                  sXml = System.IO.File.ReadAllText(DescriptionFile, Encoding.UTF8);
                
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(sXml);
                XmlNodeList xnl = xml.GetElementsByTagName("Info");
                foreach (XmlNode node in xnl)
                {
                  // store only the first appearance                  
                  if (!m_dictElements.ContainsKey(node.Attributes["Name"].Value))
                    m_dictElements.Add(node.Attributes["Name"].Value, node.InnerText);
                  // check for a match
                  if (node.Attributes["Name"].Value.Equals(sElement, StringComparison.InvariantCultureIgnoreCase))
                  {
                    if (iLength == -1)
                      iLength = m_dictElements[sElement].Length - iStart;
                    result[i] = result[i].Replace(match.Groups[0].Value, m_dictElements[sElement].Substring(iStart, iLength));
                    break;
                  }
                }
              }
            }
            else if (match.Groups[1].Value.StartsWith("env:"))
            {
              string sElement = match.Groups[1].Value.Substring(4);
              int iStart = 0;
              int iLength = -1 ;
              int iSeparator = sElement.IndexOf(':');
              if (iSeparator < 0)
                iSeparator = sElement.IndexOf('~');
              if (iSeparator > 0)
              {
                string[] arrayDescInfo = sElement.Substring(iSeparator + 1).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (arrayDescInfo.Length > 0)
                  int.TryParse(arrayDescInfo[0], out iStart);
                if (arrayDescInfo.Length > 1)
                  int.TryParse(arrayDescInfo[1], out iLength);
                sElement = sElement.Substring(0, iSeparator);
              }
              string sContent = Environment.GetEnvironmentVariable(sElement);
              if (sContent != null)
              {
                if (iLength == -1)
                  iLength = sContent.Length - iStart;

                result[i] = result[i].Replace(match.Groups[0].Value, sContent.Substring(iStart, iLength));
              }
            }
            else
            {
              string sElement = match.Groups[1].Value;
              int iStart = 0;
              int iLength = -1;
              int iSeparator = sElement.IndexOf(':');
              if (iSeparator < 0)
                iSeparator = sElement.IndexOf('~');
              if (iSeparator > 0)
              {
                string[] arrayDescInfo = sElement.Substring(iSeparator + 1).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (arrayDescInfo.Length > 0)
                  int.TryParse(arrayDescInfo[0], out iStart);
                if (arrayDescInfo.Length > 1)
                  int.TryParse(arrayDescInfo[1], out iLength);
                sElement = sElement.Substring(0, iSeparator);
              }

              string sContent = string.Empty;
              switch (sElement)
              {
                case "ExtractionPath":
                  // For target path "C:\dl" and file "a.msi" this gives "C:\dl\a\".
                  sContent = string.Format(@"{0}\", Path.Combine(m_sTargetPath, Path.GetFileNameWithoutExtension(m_sTargetFile)));
                  break;
                case "PackagePath":
                  sContent = string.Format(@"{0}\", m_sTargetPath);
                  break;
                case "Date":
                  sContent = DateTime.Now.ToString("yyyy-MM-dd");
                  break;
                // Dots instead of colons keep the value usable in Windows file names.
                case "Time":
                  sContent = DateTime.Now.ToString("HH.mm.ss");
                  break;
                case "DateTime":
                  sContent = DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss");
                  break;
                default:
                  sContent = rm.GetString(match.Groups[1].Value, m_cultureInfoDescription);
                  break;
                  
              }
              if (sContent != null)
              {
                if (iLength == -1)
                  iLength = sContent.Length - iStart;

                result[i] = result[i].Replace(match.Groups[0].Value, sContent.Substring(iStart, iLength));
              }
            }
          }

          // replace language (developer use only)
          regex = new Regex("[a-z]{2}-[A-Z]{2}");
          matchCollection = regex.Matches(Text);
          if (matchCollection.Count > 0)
          {
            for (int z = 0; z < matchCollection.Count; z++)
            {
              string sLang = matchCollection[z].Groups[1].Value.Replace("-", "_");
              try
              {
                sVariable = rm.GetString(string.Format("IDS_Language_{0}", sLang), m_cultureInfo);
              }
              catch
              {
                sVariable = rm.GetString(string.Format("IDS_Language_{0}", sLang), new CultureInfo("en-US"));
              }
              if (sVariable != null)
                result[i] = regex.Replace(result[i], sVariable);
            }
          }
        }
      }
      catch (Exception exp)
      {
        m_lLog.WriteLogging(exp.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Normal);
        // Any failure returns one empty string, even for command lines that would have two parts.
        result = new string[] { string.Empty };
      }
      return result;
    }

    /// <summary>
    /// Rename the target file by adding source file version
    /// </summary>
    /// <returns></returns>
    public bool RenameTargetFile()
    {
      try
      {
        // Rename target file because is already used by another package
        string sNameFormat = "{0} {1}"; // File name - Version (the extension follows any counter)
        string sName = Path.GetFileNameWithoutExtension(m_sTargetFile).TrimEnd(".".ToCharArray()); //without dots, if exist
        string sExtension = Path.GetExtension(m_sTargetFile);
        // "Setup.msi" with version "2.6.1" becomes "Setup 2.6.1.msi", then "Setup 2.6.1 (1).msi",
        // "Setup 2.6.1 (2).msi" and so on until a name is free.
        string sFileName = string.Format(sNameFormat, sName, m_sVersion);

        //if a path to file is not unique, then add a numbering with incremental digits to the version of the file
        int iCount = 0;
        int iLastBracket;
        do
        {
          m_sTargetFile = Path.Combine(Path.GetDirectoryName(m_sTargetFile), sFileName + sExtension);
          iLastBracket = sFileName.LastIndexOf("(");
          // Once a " (n)" suffix exists, its number is replaced rather than appended.
          if (iLastBracket > 0)
          {
            sFileName = string.Format("{0}({1})", sFileName.Substring(0, iLastBracket), ++iCount);
          }
          else
          {
            sFileName = string.Format("{0} ({1})", sFileName, ++iCount);
          }

        } while (File.Exists(m_sTargetFile));


        // Write real Target in xml File (important for installation)
        XmlDocument xmldoc = new XmlDocument();
        // Only the stored XML text and the PackageName entry change; the file on disk and
        // m_sInstallationCall keep the old name.
        xmldoc.LoadXml(m_sXmlContent);

        // set sPackageName as new target
        if (m_dictElements.ContainsKey("PackageName"))
        {
          m_dictElements["PackageName"] = Path.GetFileName(m_sTargetFile);
          XmlNode node = xmldoc.SelectSingleNode("//node()[@Name='PackageName']");
          if (node != null)
            m_sXmlContent = m_sXmlContent.Replace(node.OuterXml, node.OuterXml.Replace(node.InnerText, m_dictElements["PackageName"]));
        }

      }
      catch (Exception ex)
      {
        m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Normal);
        return false;
      }
      // True when the chosen path is still free at the end.
      return !File.Exists(m_sTargetFile);
    }
    #endregion

    /// <summary>
    /// Check whether the passed version is equal or greater as one of the installed platform
    /// </summary>
    /// <param name="sCheckingVersion">The version that must be checked</param>
    /// <param name="installedPlatforms">List of installed platforms</param>
    /// <returns></returns>
    public bool IsVersionEqualGreater(string sCheckingVersion, List<InstalledPlatform> installedPlatforms)
    {
      bool isEqualGreater = false;

      string[] arrayCheckingVersion = sCheckingVersion.Split(new char[] { '.' });
      
      // Needs at least four dotted parts and a non-null list, otherwise false. The first three
      // parts must equal an installed main version and the fourth must be at least its build:
      // "2.6.3009.12" against build 10 gives true.
      if (arrayCheckingVersion.Length > 3 && installedPlatforms != null)
      {
        // Create String version
        string sVersion = string.Format("{0}.{1}.{2}", arrayCheckingVersion[0], arrayCheckingVersion[1], arrayCheckingVersion[2]);

        foreach(InstalledPlatform installedPlatform in installedPlatforms)
        {
          if(installedPlatform.m_sMainVersion == sVersion)
          {
            // Check build number
            UInt64 uBuildChecking = Convert.ToUInt64(arrayCheckingVersion[3]);
            if(uBuildChecking >= installedPlatform.m_uiBuild)
            {
              isEqualGreater = true;
              break;
            }
          }
        }
      }    
      return isEqualGreater;
    }
  }
}
