/*
 * Hosts the main window of a WPF tool that lists components and can download them, download and
 * install them, or install them from a local folder. OnLoaded merges saved settings with
 * command-line values, picks one of the three modes and starts initialization. A single
 * BackgroundWorker runs both initialization and the Start actions. Downloaded lists are filtered
 * by version and target into m_currentDownloadList, which is the list view's data source. The
 * DownloadHelper instances report progress through the public do…FromThread methods, which pass
 * the values to the UI thread with Dispatcher.BeginInvoke. Mode, folders, filters and error state
 * live in fields shared by the UI handlers and the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace eDownloadManager
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window
	{
		#region members

		/// <summary>
		/// Typed target for Dispatcher.BeginInvoke, which needs a Delegate; its parameter order
		/// matches internalInitProgressFromThread and internalSetCurrentStepFromThread, so the
		/// value is passed first and the item and change map follow.
		/// </summary>
		public delegate void ProgressValueDelegate(double dValue, DownloadItem diCurrent, Dictionary<string, object> dictChanges);
		/// <summary>
		/// Signature of doUpdate_Internal, used by doUpdateFromThread to marshal the computed
		/// overall percentage, the item to show and its pending property changes onto the UI
		/// thread.
		/// </summary>
		public delegate void universalUpdateDelegate(double dProgressPercentage, DownloadItem dCurrentItem, Dictionary<string, object> dictChanges);

		/// <summary>
		/// One WinForms folder dialog serves both the download-folder and the install-folder
		/// commands; each command resets its description, root and initial path before showing it.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog dlg_FolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
		/// <summary>
		/// Version filter handed to DownloadHelper.CopyTo. ExecuteUpdateComponents rebuilds it for
		/// each mode, and SetCommandlineFilter may rewrite or extend its entries.
		/// </summary>
		private StringCollection m_VersionFilter = new StringCollection();
		/// <summary>
		/// Runs INITIALIZE as well as DOWNLOAD, DOWNLOAD_INSTALL and INSTALL, so these operations
		/// never overlap; DoInitializeComponents waits for or cancels a busy run before starting a
		/// new one.
		/// </summary>
		private readonly BackgroundWorker worker = new BackgroundWorker();
		private readonly BackgroundWorker worker_local = new BackgroundWorker();

		/// <summary>
		/// Full list fetched from the configured download source; the visible list is built from it
		/// by filtering, so it is initialized once and reused across mode switches.
		/// </summary>
		private DownloadHelper m_quadatoDownloadList;
		/// <summary>
		/// Filled from the install folder when initialization runs in install-only mode.
		/// </summary>
		private DownloadHelper m_localDownloadList;
		/// <summary>
		/// The list the user sees and works on: the window's DataContext and the list that Start
		/// copies or installs.
		/// </summary>
		private DownloadHelper m_currentDownloadList;
		/// <summary>
		/// Set in worker_RunWorkerCompleted and read by SetStatusText to choose between success and
		/// error messages.
		/// </summary>
		private bool m_bErrorsOccured = false;
		/// <summary>
		/// False while a copy or install runs and true once it has returned; SetStatusText reports
		/// "done" only while this is true, and DisableControls clears it.
		/// </summary>
		private bool m_Done = false;
		/// <summary>
		/// Dispatcher of the thread that built the window; the worker and the helpers post UI
		/// updates through it.
		/// </summary>
		private Dispatcher m_MainWndDispatcher;
		/// <summary>
		/// Header and arrow adorner of the currently sorted column; both are null when the list is
		/// unsorted.
		/// </summary>
		private GridViewColumnHeader _CurSortCol = null;
		private SortAdorner _CurAdorner = null;

		/// <summary>
		/// Mode last applied by SetDownload, SetInstall or SetDownloadAndInstall; the current list
		/// is cleared only when this value changes.
		/// </summary>
		private DownloadItemActions m_diaCurrentAction;

		/// <summary>
		/// Bound to the ActionProgress bar in the constructor; the progress methods below change
		/// only this object, and the binding updates the bar.
		/// </summary>
		private ProgressInfo progressinfo = new ProgressInfo();
		/// <summary>
		/// Folders actually in use. The text boxes may hold uncommitted edits until Return, Tab or
		/// a focus move to the list commits them.
		/// </summary>
		private string s_DownloadFolder = "";
		private string s_InstallFolder = "";

		private Logging m_lLog = null;

		/// <summary>
		/// Platform from the /target argument; OnItemsInitialized uses it for one filtering pass
		/// and then clears it.
		/// </summary>
		public string m_sTargetSystem = String.Empty;
		/// <summary>
		/// Command-line keys without the slash, as the constructor documents; OnItemsInitialized
		/// clears the dictionary, so later mode switches see no command-line values.
		/// </summary>
		public Dictionary<string, string> m_commandlineArgs = new Dictionary<string, string>();
		/// <summary>
		/// Languages from the caller; IsLanguageToInstall treats null as "install no language
		/// package".
		/// </summary>
		private List<InstalledLanguage> m_installedLanguages = null;
		public List<InstalledPlatform> m_installedPlatforms = null;

		/// <summary>
		/// get or sets the application wide parameters from command line
		/// </summary>
		public Dictionary<string, string> CommandLineArgs
		{
			get
			{
				return m_commandlineArgs;
			}
			set
			{
				m_commandlineArgs = value;
			}
		}

		/// <summary>
		/// gets the protocol for this session
		/// </summary>
		public Logging Protocol
		{
			get
			{
				return m_lLog;
			}
		}

		/// <summary>
		/// get the culture info for this ui session
		/// </summary>
		private CultureInfo m_cultureInfo = CultureInfo.CurrentUICulture;

		/// <summary>
		/// the resource manager of the download application
		/// </summary>
		private System.Resources.ResourceManager rm = new System.Resources.ResourceManager("eDownloadManager.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

		#endregion // members

		#region commandline

		/// <summary>
		/// This ctor is called if the program is started with any commandline arguments
		/// </summary>
		/// <param name="protocol">the protocol for this session</param>
		/// <param name="commandlineArgs">a dictionary filled with the commandline arguments keys without '/' chars in upper/lower</param>
		public MainWindow(
			Dictionary<string, string> commandlineArgs,
			List<InstalledLanguage> installedLanguages,
			List<InstalledPlatform> installedPlatforms,
			Logging protocol)
		{
			// All three helpers receive this window so they can call back into the progress
			// methods below.
			m_lLog = protocol;
			m_installedLanguages = installedLanguages;
			m_installedPlatforms = installedPlatforms;

			m_commandlineArgs = commandlineArgs;
			m_quadatoDownloadList = new DownloadHelper(this);
			m_localDownloadList = new DownloadHelper(this);
			m_currentDownloadList = new DownloadHelper(this);

			// Must run before the dispatcher capture and before the DataContext assignments,
			// because ActionProgress and the other named controls exist only after
			// InitializeComponent.
			InitializeComponent();

			// Captured here because the constructor runs on the UI thread; background code later
			// posts to this dispatcher instead of touching controls directly.
			this.m_MainWndDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			// Cancellation support is required by the CancelAsync call in DoInitializeComponents;
			// the completed handler re-enables the controls that Start and initialization disable.
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			worker.WorkerReportsProgress = true;

			// The progress bar binds to progressinfo and the window to the visible item
			// collection, so later changes to either show up without further wiring.
			this.ActionProgress.DataContext = this.progressinfo;
			this.DataContext = m_currentDownloadList.Items;

			// Maps /target case-insensitively to "x64", "x86" or "Win32". For example,
			// /target:WIN32 becomes "Win32", and any unknown value becomes "Win32" as well.
			if (m_commandlineArgs.ContainsKey("target"))
				switch (m_commandlineArgs["target"].ToLower())
				{
					case "x64":
						m_sTargetSystem = "x64";
						break;
					case "x86":
						m_sTargetSystem = "x86";
						break;
					case "win32":
						m_sTargetSystem = "Win32";
						break;
					default:
						if (m_commandlineArgs.Count > 0)
							m_sTargetSystem = "Win32";
						else
							m_sTargetSystem = String.Empty;
						break;
				}

			// Routes the AppCommands used by the window to their handlers; each binding is added
			// to this window's CommandBindings.
			CommandBinding cbindExitCommand = new CommandBinding(AppCommands.Exit, ExecuteExit);
			CommandBindings.Add(cbindExitCommand);

			CommandBinding cbindHelpCommand = new CommandBinding(AppCommands.Help, ExecuteHelp);
			CommandBindings.Add(cbindHelpCommand);

			CommandBinding cbindSelectDownloadFolderCommand = new CommandBinding(AppCommands.SelectDownloadFolder, ExecuteSelectDownloadFolder);
			CommandBindings.Add(cbindSelectDownloadFolderCommand);

			CommandBinding cbindSelectInstallFolderCommand = new CommandBinding(AppCommands.SelectInstallFolder, ExecuteSelectInstallFolder);
			CommandBindings.Add(cbindSelectInstallFolderCommand);

			CommandBinding cbindStartCommand = new CommandBinding(AppCommands.Start, ExecuteStart);
			CommandBindings.Add(cbindStartCommand);

			CommandBinding cbindUpdateCommand = new CommandBinding(AppCommands.UpdateComponents, ExecuteUpdateComponents);
			CommandBindings.Add(cbindUpdateCommand);
		}

		/// <summary>
		/// Runs once the window is loaded: restores folders, logs the session start and arguments,
		/// picks the mode, builds server parameters, product filter and proxy, then starts the
		/// first component initialization.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Saved folders are shown first; the download folder falls back to
			// DownloadHelper.GetDownloadFolder() when the saved value is empty.
			this.s_DownloadFolder = eDownloadManager.Properties.Settings.Default.DownloadFolder;
			this.DownloadFolderTextBox.Text = s_DownloadFolder;

			this.s_InstallFolder = eDownloadManager.Properties.Settings.Default.InstallFolder;
			this.InstallFolderTextBox.Text = s_InstallFolder;

			if (this.s_DownloadFolder == "")
			{
				this.s_DownloadFolder = DownloadHelper.GetDownloadFolder();
			}

			// The text box is refreshed only when the folder exists, so a missing fallback folder
			// leaves the saved (possibly empty) text in place.
			if (System.IO.Directory.Exists(this.s_DownloadFolder))
			{
				DownloadFolderTextBox.Text = s_DownloadFolder;
			}

			// The session is started before any other log entry of this window, and OnClosed ends
			// it.
			m_lLog.StartSession();

			m_lLog.WriteLogging(String.Format("LoggingLevel: {0}", m_lLog.DebugLevel), Logging.MessageType.Comment, Logging.MessageLevel.Important);
			m_lLog.WriteLogging("Command line arguments...", Logging.MessageType.Comment, Logging.MessageLevel.Important);

			foreach (KeyValuePair<string, string> kvp in m_commandlineArgs)
			{
				// Each argument is logged as /key:value; the value of proxypassword is masked with
				// asterisks in any letter case.
				m_lLog.WriteLogging(String.Format("/{0}:{1}", kvp.Key, kvp.Key.Equals("proxypassword", StringComparison.OrdinalIgnoreCase) ? "****" : kvp.Value), Logging.MessageType.Comment, Logging.MessageLevel.Normal);
			}

			// set action to only downloads the specified version
			if (!m_commandlineArgs.ContainsKey("action") && m_commandlineArgs.ContainsKey("version"))
				m_commandlineArgs.Add("action", String.Empty);

			// An explicit action wins over saved settings. An empty action, as added above when
			// only /version is given, falls to the default and selects download-and-install. With
			// /dir, the folder is used only if it exists.
			if (m_commandlineArgs.ContainsKey("action"))
				switch (m_commandlineArgs["action"].ToLower())
				{
					case "download":
						if (m_commandlineArgs.ContainsKey("dir"))
							if (System.IO.Directory.Exists(m_commandlineArgs["dir"]))
							{
								this.s_DownloadFolder = m_commandlineArgs["dir"];
								this.DownloadFolderTextBox.Text = this.s_DownloadFolder;
							}
						this.SetDownload();
						break;
					case "install":
						if (m_commandlineArgs.ContainsKey("dir"))
							if (System.IO.Directory.Exists(m_commandlineArgs["dir"]))
							{
								this.s_InstallFolder = m_commandlineArgs["dir"];
								this.InstallFolderTextBox.Text = this.s_InstallFolder;
							}
						this.SetInstall();
						break;
					default:
						this.SetDownloadAndInstall();
						break;
				}
			else
				if (Properties.Settings.Default.NoDownloadFolder)
					this.SetInstall();
				else
					if (Properties.Settings.Default.UseLocalDownloadFolder)
						this.SetDownload();
					else
						this.SetDownloadAndInstall();

			// The server parameter template comes from settings unless /params overrides it.
			string sServerParameters = Properties.Settings.Default.ServerParameters;

			if (m_commandlineArgs.ContainsKey("params"))
				sServerParameters = m_commandlineArgs["params"];

			if (m_commandlineArgs.ContainsKey("id"))
			{
				try
				{
					// Fills slot {0} with the id and writes "{0}"…"{8}" back into slots {1}…{9},
					// shifting the remaining placeholders down by one for the next fill. Example:
					// "p={0}&v={1}" with id 7 becomes "p=7&v={0}". A format error is logged and
					// ServerParameters is left as it was.
					m_quadatoDownloadList.ServerParameters = String.Format(sServerParameters, m_commandlineArgs["id"], "{0}", "{1}", "{2}", "{3}", "{4}", "{5}", "{6}", "{7}", "{8}");
				}
				catch (Exception ex)
				{
					m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Advanced);
				}
			}

			// Starts from the template the id step left behind and fills its new {0} with the
			// version, shifting {1}…{8} down again. Example: "p=7&v={0}" with /version:5.2 gives
			// "p=7&v=5.2".
			if (m_commandlineArgs.ContainsKey("version"))
			{
				sServerParameters = m_quadatoDownloadList.ServerParameters;
				try
				{
					m_quadatoDownloadList.ServerParameters = String.Format(sServerParameters, m_commandlineArgs["version"], "{0}", "{1}", "{2}", "{3}", "{4}", "{5}", "{6}", "{7}");
				}
				catch (Exception ex)
				{
					m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Advanced);
				}
			}

			// Without /product, a parent process whose name matches the literal compared here,
			// ignoring case, sets that same literal as the product filter.
			if (m_commandlineArgs.ContainsKey("product"))
			{
				m_quadatoDownloadList.ProductFilter = m_commandlineArgs["product"];
			}
			else
			{
				ProcessEx pEx = new ProcessEx();
				if (pEx.Parent != null && pEx.Parent.ProcessName.Equals("quadato", StringComparison.InvariantCultureIgnoreCase))
					m_quadatoDownloadList.ProductFilter = "quadato";
			}

			// A proxy is set only when both host and port are given and the host is not empty; an
			// unparsable port is logged and passed on as -1. The same settings go to all three
			// helpers.
			if (m_commandlineArgs.ContainsKey("proxyhost") &&
			    m_commandlineArgs.ContainsKey("proxyport"))
				try
				{
					string proxyhost = m_commandlineArgs["proxyhost"];
					int proxyport = -1;
					try
					{
						proxyport = int.Parse(m_commandlineArgs["proxyport"]);
					}
					catch (Exception ex)
					{
						proxyport = -1;
						m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Advanced);
					}

					if (proxyhost != "")
					{
						string proxyuser = m_commandlineArgs.ContainsKey("proxyuser") ? m_commandlineArgs["proxyuser"] : "";
						string proxypassword = m_commandlineArgs.ContainsKey("proxypassword") ? m_commandlineArgs["proxypassword"] : "";
						string proxydomain = m_commandlineArgs.ContainsKey("proxydomain") ? m_commandlineArgs["proxydomain"] : "";

						m_quadatoDownloadList.setProxy(proxyhost, proxyport, proxyuser, proxypassword, proxydomain);
						m_localDownloadList.setProxy(proxyhost, proxyport, proxyuser, proxypassword, proxydomain);
						m_currentDownloadList.setProxy(proxyhost, proxyport, proxyuser, proxypassword, proxydomain);
					}
				}
				catch (Exception ex)
				{
					m_lLog.WriteLogging(ex.ToString(), Logging.MessageType.Error, Logging.MessageLevel.Advanced);
					System.Windows.MessageBox.Show(ex.ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				}

			// Initialization starts only after the mode, filters and proxy above are in place,
			// because the worker reads the radio buttons and settings when it runs.
			DoInitializeComponents();
		}

		#endregion  //Commandline

		#region event callbacks

		/// <summary>
		/// Shared pattern for the three mode radio buttons: lock the controls, apply the mode, then
		/// rebuild the list for it. Callers in code pass null event args, hence the null check.
		/// </summary>
		private void OnClickDownloadLocal(object sender, RoutedEventArgs e)
		{
			DisableControls();
			SetDownload();
			ExecuteUpdateComponents(sender, null);
			if (e != null) e.Handled = true;
		}

		private void OnClickDownloadAndInstall(object sender, RoutedEventArgs e)
		{
			DisableControls();
			SetDownloadAndInstall();
			ExecuteUpdateComponents(sender, null);
			if (e != null) e.Handled = true;
		}

		private void OnClickNoDownload(object sender, RoutedEventArgs e)
		{
			DisableControls();
			SetInstall();
			ExecuteUpdateComponents(sender, null);
			if (e != null) e.Handled = true;
		}

		/// <summary>
		/// Loading callback for MainWindow
		/// </summary>
		/// <param name="Succeeded">Indicates that the initializing was successfull</param>
		private void OnItemsInitialized(bool Succeeded)
		{
			// A failed load only puts the unreachable message into the status line; the list and
			// the controls are left as they are.
			if (!Succeeded)
			{
				this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					NumberOfComponentsTextBlock.Text = rm.GetString("IDS_ERROR_NotReachable", m_cultureInfo);
				});
				return;
			}

			// Download-only mode filters by the installed product infos; the other modes use
			// m_VersionFilter as prepared by ExecuteUpdateComponents.
			StringCollection vVersionFilter = this.m_VersionFilter;

			if (this.m_diaCurrentAction == DownloadItemActions.DOWNLOAD)
				vVersionFilter = Products.GetInstalledInfos();

			// Outside install mode, command-line versions are merged into the filter. The visible
			// list is rebuilt from the already loaded remote list, or a new initialization starts
			// if that list is empty.
			if (this.m_diaCurrentAction != DownloadItemActions.INSTALL)
			{
				SetCommandlineFilter();
				if (this.m_quadatoDownloadList.Items.Count > 0)
				{
					m_currentDownloadList.Items.Clear();
					this.m_quadatoDownloadList.CopyTo(this.m_currentDownloadList, vVersionFilter, m_sTargetSystem);
				}
				else
					DoInitializeComponents();
				// The target platform is cleared after its first use, so only the first list built
				// after start-up is restricted to it.
				m_sTargetSystem = String.Empty;
			}
			else
			{
				// Install mode has no cached source list, so the local folder is read again
				// through a new initialization.
				SetCommandlineFilter();
				DoInitializeComponents();
				m_sTargetSystem = String.Empty;
			}

			// Items in the remote list are deselected after the copy, so a later rebuild starts
			// with nothing checked.
			foreach (DownloadItem dItem in this.m_quadatoDownloadList.Items)
				dItem.IsSelected = false;

			m_lLog.WriteLogging(String.Format("Items online: {0}", m_quadatoDownloadList.Items.Count), Logging.MessageType.Message, Logging.MessageLevel.Normal);
			m_lLog.WriteLogging(String.Format("Items listed: {0}", m_currentDownloadList.Items.Count), Logging.MessageType.Message, Logging.MessageLevel.Normal);

			// Enable the Radio-Buttons
			this.NoDownloadRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
			{
				this.NoDownloadRadioButton.IsEnabled = true;
			});

			this.DirectDownloadAndInstallRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
			{
				this.DirectDownloadAndInstallRadioButton.IsEnabled = true;
			});

			this.DownloadLocalRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
			{
				this.DownloadLocalRadioButton.IsEnabled = true;
			});

			// Reassigned because the copy above may have replaced the items, and the refresh
			// redraws rows whose item properties changed.
			this.DataContext = this.m_currentDownloadList.Items;
			this.ComponentListView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
			{
				this.ComponentListView.Items.Refresh();
			});

			SetStatusText();

			// Clearing the arguments here makes values such as /version and /action affect only
			// the first pass; later mode switches fall back to settings and installed versions.
			this.m_commandlineArgs.Clear();
		}

		/// <summary>
		/// Event for Background Worker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs after the worker finishes. An exception rethrown in worker_DoWork arrives as
			// e.Error; error flags in either helper also count as failure.
			m_bErrorsOccured = e.Error != null || m_currentDownloadList.Errors || m_quadatoDownloadList.Errors;

			m_lLog.WriteLogging(String.Format("Items online: {0}", m_quadatoDownloadList.Items.Count), Logging.MessageType.Message, Logging.MessageLevel.Normal);
			m_lLog.WriteLogging(String.Format("Items listed: {0}", m_currentDownloadList.Items.Count), Logging.MessageType.Message, Logging.MessageLevel.Normal);
			m_lLog.WriteLogging(String.Format("Errors occured: {0}", m_bErrorsOccured), Logging.MessageType.Message, Logging.MessageLevel.Normal);

			// Progress is completed and hidden before the status text is set, and the controls are
			// re-enabled. Clearing the wait cursor here ends the wait set by
			// ExecuteUpdateComponents when it started a new initialization.
			DoneActionProgress();
			SetStatusText();
			EnableControls();

			Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Event for Background Worker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread. e.Argument is either a DownloadItemActions value, which
			// selects initialization or one of the Start actions, or a DownloadHelper whose items
			// are copied into the visible list with the current filters.
			StringCollection vVersionFilter;

			try
			{
				if (e.Argument.GetType().Equals(typeof(DownloadItemActions)))
				{
					m_lLog.WriteLogging(String.Format("{0} ...", e.Argument), Logging.MessageType.Message, Logging.MessageLevel.Details);

					switch ((DownloadItemActions)e.Argument)
					{
						case DownloadItemActions.INITIALIZE:
							// Control values are read through Dispatcher.Invoke because they
							// belong to the UI thread; Invoke waits for the delegate, so each
							// local is set before the code below reads it.
							if (this.s_InstallFolder.Equals(String.Empty))
								this.InstallFolderTextBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
								{
									this.s_InstallFolder = this.InstallFolderTextBox.Text;
								});

							this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								NumberOfComponentsTextBlock.Text = rm.GetString("IDS_COMPONENT_INITIALIZING", m_cultureInfo);
							});

							// Stays DOWNLOAD_INSTALL unless the download-only button is checked;
							// this value tells the remote list how to prepare its items.
							DownloadItemActions currAction = DownloadItemActions.DOWNLOAD_INSTALL;
							Boolean InitLocal = false;
							Boolean InitDownload = false;
							Boolean InitBoth = false;

							this.NoDownloadRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								InitLocal = this.NoDownloadRadioButton.IsChecked.Value;
							});
							this.DownloadLocalRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								InitDownload = this.DownloadLocalRadioButton.IsChecked.Value;
							});
							this.DirectDownloadAndInstallRadioButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								InitBoth = this.DirectDownloadAndInstallRadioButton.IsChecked.Value;
							});

							// The list is locked during initialization; worker_RunWorkerCompleted
							// re-enables it through EnableControls.
							this.ComponentListView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								this.ComponentListView.IsEnabled = false;
							});

							// Install-only mode reads the install folder, used as both source and
							// target. The other modes load the configured download source into the
							// remote list, using the helper's download folder and the saved
							// version filter.
							if (!InitLocal)
							{
								if (InitDownload)
									currAction = DownloadItemActions.DOWNLOAD;
								else
									currAction = DownloadItemActions.DOWNLOAD_INSTALL;
								this.m_quadatoDownloadList.init(Properties.Settings.Default.QuadatoDownloadSource, DownloadHelper.GetDownloadFolder(), Properties.Settings.Default.VersionFilter, currAction, m_cultureInfo);
							}
							else
								this.m_localDownloadList.init(this.s_InstallFolder, this.s_InstallFolder, Properties.Settings.Default.VersionFilter, DownloadItemActions.INSTALL, m_cultureInfo);


							break;
						case DownloadItemActions.DOWNLOAD:
						case DownloadItemActions.DOWNLOAD_INSTALL:
							// m_Done is false during the copy or install and true only after the
							// call returns; on an exception it stays false, so SetStatusText shows
							// no "done" message.
							this.m_Done = false;
							this.m_currentDownloadList.CopyItems((DownloadItemActions)e.Argument);
							this.m_Done = true;
							break;
						case DownloadItemActions.INSTALL:
							this.m_Done = false;
							this.m_currentDownloadList.InstallItems();
							this.m_Done = true;
							break;
					}
				}
				else
				{
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text = rm.GetString("IDS_COMPONENT_INITIALIZING", m_cultureInfo);
					});

					vVersionFilter = this.m_VersionFilter;

					if (this.m_diaCurrentAction == DownloadItemActions.DOWNLOAD)
						vVersionFilter = Products.GetInstalledInfos();

					DownloadHelper dHelper = (DownloadHelper)e.Argument;
					dHelper.CopyTo(this.m_currentDownloadList, vVersionFilter, m_sTargetSystem);
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and rethrown so that BackgroundWorker hands it to
				// worker_RunWorkerCompleted as e.Error, which marks the run as failed.
				m_lLog.WriteLogging("Worker Thread exception" + ex.Message + " " + ex.StackTrace, Logging.MessageType.Error, Logging.MessageLevel.Details);
				throw;
			}
		}

		#region events

		/// <summary>
		/// Saves settings on close. A folder typed but never committed is saved only if it differs
		/// from the active one and exists; otherwise the active folder is kept. The checked mode is
		/// saved as the two flags that OnLoaded reads when no /action is given.
		/// </summary>
		private void OnClosed(object sender, EventArgs e)
		{
			if (!this.s_DownloadFolder.Equals(this.DownloadFolderTextBox.Text) &&
			    System.IO.Directory.Exists(DownloadFolderTextBox.Text))
				eDownloadManager.Properties.Settings.Default.DownloadFolder = this.DownloadFolderTextBox.Text;
			else
				eDownloadManager.Properties.Settings.Default.DownloadFolder = this.s_DownloadFolder;

			if (!this.s_InstallFolder.Equals(this.InstallFolderTextBox.Text) &&
			    System.IO.Directory.Exists(InstallFolderTextBox.Text))
				eDownloadManager.Properties.Settings.Default.InstallFolder = this.InstallFolderTextBox.Text;
			else
				eDownloadManager.Properties.Settings.Default.InstallFolder = this.s_InstallFolder;

			eDownloadManager.Properties.Settings.Default.UseLocalDownloadFolder = this.DownloadLocalRadioButton.IsChecked == true;
			eDownloadManager.Properties.Settings.Default.NoDownloadFolder = this.NoDownloadRadioButton.IsChecked == true;
			eDownloadManager.Properties.Settings.Default.Save();

			m_lLog.EndSession();
		}

		private void OnTextBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Null old focus is ignored; otherwise a folder edit is committed only when focus
			// leaves the box while Tab is down or toggled.
			if (e.OldFocus == null)
				return;

			KeyStates ksTab;
			TextBox textBox = (TextBox)sender;

			// Tab can report Down, Toggled or both flags; all three mean "leaving by Tab", while
			// KeyStates.None ignores the focus change.
			ksTab = e.KeyboardDevice.GetKeyStates(Key.Tab);

			switch (ksTab)
			{
				case KeyStates.Down:
				case KeyStates.Toggled:
				case KeyStates.Down | KeyStates.Toggled:
					// Controls are told apart by their XAML names; a path that does not exist is
					// ignored, and a valid one becomes active and switches to its mode with a
					// rebuild.
					switch (textBox.Name)
					{
						case "DownloadFolderTextBox":
							if (!System.IO.Directory.Exists(textBox.Text))
								break;
							this.s_DownloadFolder = textBox.Text;
							this.OnClickDownloadLocal(sender, null);
							break;
						case "InstallFolderTextBox":
							if (!System.IO.Directory.Exists(textBox.Text))
								break;
							this.s_InstallFolder = textBox.Text;
							this.OnClickNoDownload(sender, null);
							break;
					}
					break;
			}
		}

		private void OnListView_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (e.OldFocus == null)
				return;

			// Moving focus from a folder text box into the list view commits that box's path, as
			// Return or Tab do; focus arriving from any other control is ignored.
			string ctrlName = String.Empty;

			if (e.OldFocus is Control)
				ctrlName = ((Control)e.OldFocus).Name;

			switch (ctrlName)
			{
				case "DownloadFolderTextBox":
					if (!System.IO.Directory.Exists(((TextBox)e.OldFocus).Text))
						break;
					this.s_DownloadFolder = ((TextBox)e.OldFocus).Text;
					this.OnClickDownloadLocal(sender, null);
					break;
				case "InstallFolderTextBox":
					if (!System.IO.Directory.Exists(((TextBox)e.OldFocus).Text))
						break;
					this.s_InstallFolder = ((TextBox)e.OldFocus).Text;
					this.OnClickNoDownload(sender, null);
					break;
			}
		}

		/// <summary>
		/// Return commits the typed folder if it exists and reloads the list in the matching mode;
		/// other keys do nothing here.
		/// </summary>
		private void OnTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				TextBox textBox = (TextBox)sender;

				switch (textBox.Name)
				{
					case "DownloadFolderTextBox":
						if (!System.IO.Directory.Exists(textBox.Text))
							break;
						s_DownloadFolder = textBox.Text;
						OnClickDownloadLocal(sender, null);
						break;
					case "InstallFolderTextBox":
						if (!System.IO.Directory.Exists(textBox.Text))
							break;
						s_InstallFolder = textBox.Text;
						OnClickNoDownload(sender, null);
						break;
				}
			}
		}

		/// <summary>
		/// Cycles a column through ascending, descending and unsorted. Clicking a new column starts
		/// ascending; clicking the same one again switches to descending, and a third click removes
		/// the sort. The header Tag holds the property name to sort by.
		/// </summary>
		private void OnListViewHeaderClick(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader column = (sender as GridViewColumnHeader);
			string sortBy = column.Tag as string;

			// The old arrow and sort are always removed first, so at most one column is sorted and
			// adorned at a time.
			if (_CurSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);

				ComponentListView.Items.SortDescriptions.Clear();
			}

			ListSortDirection newDir = ListSortDirection.Ascending;

			// Only a repeated click on the same header reads the stored direction; a descending
			// column returns before a new sort is added, which leaves the list unsorted.
			if (_CurSortCol == column)
			{
				if (_CurAdorner.Direction == ListSortDirection.Descending)
				{
					// Is already sorted descending, so make the column unsorted.
					_CurSortCol = null;
					_CurAdorner = null;

					return;
				}
				else
					newDir = ListSortDirection.Descending;
			}

			_CurSortCol = column;
			_CurAdorner = new SortAdorner(_CurSortCol, newDir);

			AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);


			// The sort applies to the list view's items and uses the Tag property name.
			ComponentListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
		}

		/// <summary>
		/// Keyboard commands of the list view, acting on the selected row or on all rows.
		/// </summary>
		private void OnListView_KeyUp(object sender, KeyEventArgs e)
		{
			DownloadItem dItem = (DownloadItem)ComponentListView.SelectedItem;
			string sFilename;
			System.IO.StreamWriter objFile;

			switch (e.Key)
			{
				case Key.F12:
					// F12 shows where the selected item lives, its target file and its
					// description; it does nothing when no row is selected.
					if (dItem == null)
						break;
					MessageBox.Show(String.Format("FullPath: {0}\nTarget: {1}\n{2}", dItem.FullPath, dItem.TargetFile, dItem.DescriptionFile), this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
					break;
				// Oem5 acts only when Toggled is its entire key state; the description is written
				// as UTF-8 next to the target file, with an .xml extension, and the folder is
				// created first if needed.
				case Key.Oem5:
					if (dItem == null || !e.KeyStates.Equals(KeyStates.Toggled))
						break;

					sFilename = System.IO.Path.ChangeExtension(dItem.TargetFile, ".xml");
					try
					{
						if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(sFilename)))
							System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sFilename));
						using (objFile = new System.IO.StreamWriter(sFilename, false, System.Text.Encoding.UTF8))
							objFile.Write(dItem.DescriptionFile);

						// The path is quoted when it contains a space so it reaches the editor as
						// one argument. Write errors are swallowed, and the editor is started even
						// then.
						if (sFilename.IndexOf(" ") > -1)
							sFilename = String.Format("\"{0}\"", sFilename);
					}
					catch { }

					Process.Start("notepad.exe", sFilename);

					break;
				// Ctrl+A checks every listed item and Ctrl+T inverts each check mark. Modifiers
				// must be exactly Control, so Ctrl+Shift does not match.
				case Key.A: // Select 'ALL'
					if (Keyboard.Modifiers != ModifierKeys.Control)
						break;

					foreach (DownloadItem dIt in ComponentListView.Items)
					{
						dIt.IsSelected = true;
					}
					ComponentListView.Items.Refresh();

					break;
				case Key.T: // Toggle selection of 'ALL'
					if (Keyboard.Modifiers != ModifierKeys.Control)
						break;

					foreach (DownloadItem dIt in ComponentListView.Items)
					{
						dIt.IsSelected = !dIt.IsSelected;
					}
					ComponentListView.Items.Refresh();

					break;
				// F5 reloads the component list through a new initialization.
				case Key.F5: // Update 
					DoInitializeComponents();
					break;
			}
		}

		/// <summary>
		/// Propagates a row's check box state to related rows; the Tag holds the item key, possibly
		/// several codes separated by commas or semicolons.
		/// </summary>
		private void OnListViewItem_CheckedChanged(object sender, RoutedEventArgs e)
		{
			CheckBox chk = (CheckBox)sender;

			if (chk is CheckBox)
			{
				// The full Tag is the lookup key; an unknown key leaves all rows unchanged.
				DownloadItem currentItem = m_currentDownloadList.Item((String)chk.Tag);
				if (currentItem == null)
					return;

				bool bState = chk.IsChecked.Value;
				// Example: a Tag "{A},{B}" splits into "{A}" and "{B}", and empty parts are
				// dropped.
				String[] strKeys = ((String)chk.Tag).Split(",;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

				// If checkbox is checked check also item beneath in List with the same Id 
				foreach (string dProdCode in strKeys)
				{
					// For each brace-wrapped code other than the item's own product code, every
					// item that shares the item's Id gets the same check state.
					if ((dProdCode.StartsWith("{") && dProdCode.EndsWith("}")) &&
					    !dProdCode.Equals(currentItem.ProductCode))
					{
						foreach (DownloadItem dItem in m_currentDownloadList.GetItems(currentItem.Id))
						{
							dItem.IsSelected = bState;
						}
					}
				}

				// If the item is a Platform-HF choose all belonging language dll' s
				if (currentItem.IsPlatformHotfix())
				{
					// For a platform hotfix, language packages with the exact same version string
					// whose language is in the configured list follow the hotfix's check state.
					foreach (DownloadItem diLang in m_currentDownloadList.Items)
					{
						if (diLang.IsLanguagePackage)
						{
							if (diLang.Version == currentItem.Version && IsLanguageToInstall(diLang))
							{
								diLang.IsSelected = currentItem.IsSelected;
                                if (diLang.IsSelected)
                                    // if a language hotfix is selected be sure that the parent platform hotfix is also selected
                                    diLang.IsEnabled = false;
                                else
                                    diLang.IsEnabled = true;
                            }
						}
					}
				}

				this.ComponentListView.Items.Refresh();
			}
		}

		#endregion // events

		#endregion  //event callbacks

		#region public

		/// <summary>
		/// checks if the Language-Package to install is choosen in program-configuration
		/// </summary>
		/// <param name="diLang">download item to check</param>
		public bool IsLanguageToInstall(DownloadItem diLang)
		{
			bool bToInstall = false;
			string sMainVersion;
			
			if (m_installedLanguages == null)
				return bToInstall;
			
			sMainVersion = null;
			String[] version = diLang.Version.Split('.');

			if (version.Length > 2)
			{
				sMainVersion = String.Format("{0}.{1}.{2}", version[0], version[1], version[2]);

				foreach (InstalledLanguage installed in m_installedLanguages)
				{
					if (sMainVersion == installed.m_sVersion && diLang.LanguageID == installed.m_sLanguageId)
					{
						bToInstall = true;
						break;
					}
				}
			}
			
			return bToInstall;
		}

		#endregion // public

		#region private

		/// <summary>
		/// Callable from any thread: posts a progress reset to the UI dispatcher and returns
		/// without waiting. Send priority puts it ahead of normal-priority UI work.
		/// </summary>
		public void doInitProgressFromThread(double dCountOfSteps, string sMethodFrom)
		{
			this.m_MainWndDispatcher.BeginInvoke(
				   System.Windows.Threading.DispatcherPriority.Send,
					new ProgressValueDelegate(internalInitProgressFromThread),
				   dCountOfSteps, null, null);
		}

		/// <summary>
		/// Resets the bar to 0 with the given number of steps; the item and change-map parameters
		/// exist only to fit ProgressValueDelegate and are ignored.
		/// </summary>
		private void internalInitProgressFromThread(double dCountOfSteps, DownloadItem diCurrent, Dictionary<String, object> dictChanges)
		{
			this.progressinfo.ProgressValue = 0;
			this.progressinfo.ProgressMaximum = dCountOfSteps;
		}

		/// <summary>
		/// Convenience overload without a caller name, so the install-status text below is not
		/// updated.
		/// </summary>
		public void doSetCurrentStepFromThread(double dValueOfCurrentStep, DownloadItem diCurrent, Dictionary<String, object> dictChanges)
		{
			doSetCurrentStepFromThread(dValueOfCurrentStep, diCurrent, dictChanges, string.Empty);
		}

		public void doSetCurrentStepFromThread(double dValueOfCurrentStep, DownloadItem diCurrent, Dictionary<String, object> dictChanges, string sMethodFrom)
		{
			// Only the caller name "InstallItems" updates the status line, which then shows the
			// selected item count in the install message.
			if (sMethodFrom.Equals("InstallItems"))
				this.NumberOfComponentsTextBlock.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					this.NumberOfComponentsTextBlock.Text = String.Format(rm.GetString("IDS_BEGININSTALL", m_cultureInfo), m_currentDownloadList.SelectedItems.Count.ToString());
				});

			// Matches BeginInvoke(priority, method, arg, params args): the step value goes first
			// and the array supplies the item and change map, in the delegate's order.
			this.m_MainWndDispatcher.BeginInvoke(
				 System.Windows.Threading.DispatcherPriority.Send,
				 new ProgressValueDelegate(internalSetCurrentStepFromThread),
				 dValueOfCurrentStep, new object[] { diCurrent, dictChanges }
			);
		}

		private void internalSetCurrentStepFromThread(double dValueOfCurrentStep, DownloadItem diCurrent, Dictionary<String, object> dictChanges)
		{
			// Keeps the whole steps done so far and adds this step, moving the bar only forward.
			// Example: value 2.6 with step 0.5 gives 2.5, so nothing happens; step 1 gives 3,
			// which is taken.
			double dNewValue = Math.Floor(this.progressinfo.ProgressValue);

			dNewValue += dValueOfCurrentStep;

			if (dNewValue > this.progressinfo.ProgressValue)
			{
				if (this.ActionProgress.Visibility != Visibility.Visible)
					this.ActionProgress.Visibility = Visibility.Visible;

				this.progressinfo.ProgressValue = dNewValue;

				if (diCurrent != null)
				{
					// An item reported by a helper that is not yet listed is added, so it shows up
					// while it is processed.
					if (!this.m_currentDownloadList.Items.Contains(diCurrent))
						this.m_currentDownloadList.Items.Add(diCurrent);
					// Applies the reported property changes by key, so dictChanges must not be
					// null when an item is given. Unchecking an item also re-enables it, undoing
					// the lock set on language packages in OnListViewItem_CheckedChanged; unknown
					// keys are only logged.
					foreach (KeyValuePair<string, object> current in dictChanges)
					{
						switch (current.Key)
						{
							case "Status":
								diCurrent.Status = (string)current.Value;
								break;
							case "IsSelected":
								diCurrent.IsSelected = (bool)current.Value;
								if (!diCurrent.IsSelected)
									diCurrent.IsEnabled = true;
								break;
							case "DownloadPercent":
								diCurrent.DownloadPercent = (int)current.Value;
								break;
							case "InstallPercent":
								diCurrent.InstallPercent = (int)current.Value;
								break;
							default:
								m_lLog.WriteLogging(String.Format("{0} is not implemented yet!", current.Key), Logging.MessageType.Error, Logging.MessageLevel.Normal);
								break;
						}
					}
					this.ComponentListView.Items.Refresh();
				}

			}
		}

		/// <summary>
		/// Turns a helper's item counter and per-item percentages into one overall percentage,
		/// marks finished items for unchecking, and posts the result to the UI thread. dictChanges
		/// must not be null; values in it win over the item's own values.
		/// </summary>
		public void doUpdateFromThread(int iItemNumber, int iItemCount, DownloadItem dCurrentItem, Dictionary<string, object> dictChanges)
		{
			DownloadItem currItemToShow = null;
			// Number of items already finished. Example: count 4 with number 3 gives 1, and the
			// item-action switch below lowers it to 0 for a single-step item in progress.
			int iSaveItemNumber = iItemCount - iItemNumber;
			int iProzDw = 0, iProzIn = 0;
			int iProz = 0;
			string sStatus = String.Empty;

			// A reported status wins; otherwise a finished item gets the downloaded or installed
			// message, and the install check runs last, so "installed" overrides "downloaded".
			if (dictChanges.ContainsKey("Status"))
				sStatus = (string)dictChanges["Status"];

			if (dictChanges.ContainsKey("DownloadPercent"))
				iProzDw = (int)dictChanges["DownloadPercent"];
			else if (dCurrentItem != null)
			{
				if (dCurrentItem.IsDownloaded)
				{
					iProzDw = 100;
					if (dCurrentItem.ParentAction == DownloadItemActions.DOWNLOAD)
						sStatus = rm.GetString("IDS_Status_Downloaded", m_cultureInfo);
				}
				else
					iProzDw = dCurrentItem.DownloadPercent;

				if (dCurrentItem.IsUsable)
				    currItemToShow = dCurrentItem;
			}

			if (dictChanges.ContainsKey("InstallPercent"))
				iProzIn = (int)dictChanges["InstallPercent"];
			else if (dCurrentItem != null)
			{
				if (dCurrentItem.IsInstalled(false))
				{
					iProzIn = 100;
					sStatus = rm.GetString("IDS_Status_Installed", m_cultureInfo);
				}
				else
					iProzIn = dCurrentItem.InstallPercent;

				if (dCurrentItem.IsUsable)
				    currItemToShow = dCurrentItem;
			}

			// Items acting alone as INSTALL or DOWNLOAD exclude themselves from the finished
			// count; any action other than these and NONE raises the item count by one.
			if (dCurrentItem != null)
			{
				switch (dCurrentItem.Actions)
				{
					case DownloadItemActions.INSTALL:
						iSaveItemNumber--;
						break;
					case DownloadItemActions.DOWNLOAD:
						iSaveItemNumber--;
						break;
					case DownloadItemActions.NONE:
						break;
					default:
						iItemCount++;
						break;
				}
				// The item's share follows the overall mode. In download-and-install it is the
				// mean of both halves, e.g. download 100 and install 50 give (100 + 50) / 2 = 75.
				switch (dCurrentItem.ParentAction)
				{
					case DownloadItemActions.DOWNLOAD:
						iProz = iProzDw;
						break;
					case DownloadItemActions.DOWNLOAD_INSTALL:
						iProz = (int)Math.Round((decimal)(iProzDw + iProzIn) / 2);
						break;
					case DownloadItemActions.INSTALL:
						iProz = iProzIn;
						break;
					default:
						iProz = iProzDw;
						break;
				} 
			}
			else
				iProz = iProzDw;

			// Finished items count as 100 each, plus the current item's share.
			Double dProgressPercent = (iSaveItemNumber * 100) + iProz;
			     
			// Without an item the ratio uses integer division before conversion to double.
			// Example: 1 finished item of 3 gives 100 / 3 = 33, not 33.33.
			if (dCurrentItem == null)
				dProgressPercent = (iSaveItemNumber * 100) / iItemCount;
			else
			{
				// A checked item in download-and-install spreads over two passes per item.
				// Example: count 4, install phase, nothing finished, share 75: 0 + 75 + 4 × 100 =
				// 475, then 475 / 8 = 59.375 percent.
				if (dCurrentItem.ParentAction == DownloadItemActions.DOWNLOAD_INSTALL && dCurrentItem.IsSelected)
				{
					if (dCurrentItem.Actions == DownloadItemActions.INSTALL)
						dProgressPercent += iItemCount * 100;
					else if (dCurrentItem.Actions == DownloadItemActions.DOWNLOAD)
						dProgressPercent += dCurrentItem.DownloadPercent;

					dProgressPercent = dProgressPercent / (iItemCount * 2);
					// An installed item gets IsSelected false in the change map, which
					// doUpdate_Internal applies, so it is unchecked and re-enabled.
					if (dCurrentItem.IsInstalled(false))
						if (dictChanges.ContainsKey("IsSelected"))
							dictChanges["IsSelected"] = false;
						else
							dictChanges.Add("IsSelected", false);
				}
				else
				{
					// Single-pass modes divide by the item count. Example: count 4, number 2, item
					// action DOWNLOAD, share 60: (4 − 2 − 1) × 100 + 60 = 160, and 160 / 4 = 40
					// percent. Finished items are marked for unchecking.
					dProgressPercent = dProgressPercent / iItemCount;
					if (((dCurrentItem.ParentAction == DownloadItemActions.DOWNLOAD) &&
					     (dCurrentItem.IsDownloaded)) ||
					    ((dCurrentItem.ParentAction == DownloadItemActions.INSTALL) &&
					     (dCurrentItem.IsInstalled(false))))
						if (dictChanges.ContainsKey("IsSelected"))
							dictChanges["IsSelected"] = false;
						else
							dictChanges.Add("IsSelected", false);
				}

				// Only items reporting IsUsable are passed on; otherwise null is posted and
				// doUpdate_Internal falls back to the list's last item.
				if (dCurrentItem.IsUsable)
				    currItemToShow = dCurrentItem;
			}

            // Posted without waiting, at Send priority; the array supplies the item and change map
            // after the percentage, in the delegate's order.
            m_MainWndDispatcher.BeginInvoke(DispatcherPriority.Send,
			       new universalUpdateDelegate(doUpdate_Internal),
			       dProgressPercent, new object[] { currItemToShow, dictChanges });

			m_lLog.WriteLogging(String.Format("Value intern: {0}%", dProgressPercent), Logging.MessageType.Message, Logging.MessageLevel.Debug);
		}

		/// <summary>
		/// UI-thread half of doUpdateFromThread: sets the bar, adds an unlisted item, applies the
		/// change map and refreshes the rows.
		/// </summary>
		private void doUpdate_Internal(double dProgressPercentage, DownloadItem dCurrentItem, Dictionary<String, object> dictChanges)
		{
			UpdateActionProgressAbsolute(dProgressPercentage);

			// With no item given, the changes go to the list's last item only if it is checked;
			// otherwise the loop below stops at once and only the bar moves.
			if (dCurrentItem == null)
			{
				if (this.m_currentDownloadList.LastItem.IsSelected)
					dCurrentItem = this.m_currentDownloadList.LastItem;
			}
			else
			{
				if (!this.m_currentDownloadList.Items.Contains(dCurrentItem))
					this.m_currentDownloadList.Items.Add(dCurrentItem);
			}
			foreach (KeyValuePair<string, object> current in dictChanges)
			{
				if (dCurrentItem == null)
					break;

				switch (current.Key)
				{
					case "Status":
						dCurrentItem.Status = (string)current.Value;
						break;
					case "IsSelected":
						dCurrentItem.IsSelected = (bool)current.Value;
						if (!dCurrentItem.IsSelected)
							dCurrentItem.IsEnabled = true;
						break;
					case "DownloadPercent":
						dCurrentItem.DownloadPercent = (int)current.Value;
						break;
					case "InstallPercent":
						dCurrentItem.InstallPercent = (int)current.Value;
						break;
					default:
						m_lLog.WriteLogging(String.Format("{0} is not implemented yet!", current.Key), Logging.MessageType.Error, Logging.MessageLevel.Normal);
						break;
				}
			}
			this.ComponentListView.Items.Refresh();
		}

		private void DoInitializeComponents()
		{
			DisableControls();

			NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
			{
				NumberOfComponentsTextBlock.Text = rm.GetString("IDS_COMPONENT_INITIALIZING", m_cultureInfo);
			});

			// Waits up to about three seconds, checking every 500 ms, for a busy worker, then asks
			// it to cancel. The loop ends once cancellation is pending, and this blocks the
			// calling thread while it waits.
			DateTime dtime = DateTime.Now.AddSeconds(3D);
			while (worker.IsBusy && !worker.CancellationPending)
			{
				if (DateTime.Now > dtime)
					worker.CancelAsync();

				Thread.Sleep(500);
			}
			// If the worker is still busy after the wait, this request is logged and dropped
			// instead of queued.
			if (worker.IsBusy)
			{
				m_lLog.WriteLogging("Worker allready initializing!", Logging.MessageType.Warning, Logging.MessageLevel.Advanced);
				return;
			}

			// The INITIALIZE argument leads worker_DoWork to the initialization branch.
			worker.RunWorkerAsync(DownloadItemActions.INITIALIZE);
		}

		#region Control update

		private void DisableControls()
		{
			// Clears m_Done along with the controls, so a status refresh during the new run does
			// not show the last run's "done" message.
			this.m_Done = false;
			this.DirectDownloadAndInstallRadioButton.IsEnabled = false;
			this.DownloadLocalRadioButton.IsEnabled = false;
			this.DownloadFolderTextBox.IsEnabled = false;
			this.SelectDownloadFolderButton.IsEnabled = false;
			this.NoDownloadRadioButton.IsEnabled = false;
			this.InstallFolderTextBox.IsEnabled = false;
			this.SelectInstallFolderButton.IsEnabled = false;
			this.ComponentListView.IsEnabled = false;
			this.StartButton.IsEnabled = false;
		}

		private void EnableControls()
		{
			this.DirectDownloadAndInstallRadioButton.IsEnabled = true;
			this.DownloadLocalRadioButton.IsEnabled = true;

			// Each folder text box is enabled only in its own mode; the other controls are enabled
			// in every mode.
			if (this.DownloadLocalRadioButton.IsChecked != null && (bool)this.DownloadLocalRadioButton.IsChecked)
				this.DownloadFolderTextBox.IsEnabled = true;

			this.SelectDownloadFolderButton.IsEnabled = true;

			this.NoDownloadRadioButton.IsEnabled = true;

			if (this.NoDownloadRadioButton.IsChecked != null && (bool)this.NoDownloadRadioButton.IsChecked)
				this.InstallFolderTextBox.IsEnabled = true;

			this.SelectInstallFolderButton.IsEnabled = true;

			this.ComponentListView.IsEnabled = true;

			this.StartButton.IsEnabled = true;
		}

		#endregion  // Control update

		#region Commands

		private void ExecuteExit(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
			e.Handled = true;
		}

		/// <summary>
		/// Opens the PDF from a subfolder named after the current UI culture, e.g.
		/// "de-DE\DownloadmanagerHelp.pdf", and falls back to the en-US copy; a missing fallback is
		/// only logged.
		/// </summary>
		private void ExecuteHelp(object sender, ExecutedRoutedEventArgs e)
		{
			m_lLog.WriteLogging("Calling Help...", Logging.MessageType.Message, Logging.MessageLevel.Important);
			String sHelpFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, String.Format("{0}\\DownloadmanagerHelp.pdf", System.Globalization.CultureInfo.CurrentUICulture.Name));

			if (System.IO.File.Exists(sHelpFilename))
			{
				m_lLog.WriteLogging(String.Format("Help file: {0}", sHelpFilename), Logging.MessageType.Message, Logging.MessageLevel.Normal);
					
				Process.Start(sHelpFilename);
				e.Handled = true;
			}
			else
			{
				m_lLog.WriteLogging(String.Format("Help file: {0} doesn't exist!", sHelpFilename), Logging.MessageType.Message, Logging.MessageLevel.Normal);

				sHelpFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "en-US\\DownloadmanagerHelp.pdf");
				m_lLog.WriteLogging(String.Format("Fallback help file: {0}", sHelpFilename), Logging.MessageType.Message, Logging.MessageLevel.Normal);

				if (System.IO.File.Exists(sHelpFilename))
					Process.Start(sHelpFilename);
				else
					m_lLog.WriteLogging(String.Format("Fallback help file: {0} doesn't exist!", sHelpFilename), Logging.MessageType.Error, Logging.MessageLevel.Normal);

				e.Handled = true;
			}
		}

		/// <summary>
		/// Lets the user pick the download folder; on OK it becomes active and the list is rebuilt
		/// in download-only mode.
		/// </summary>
		private void ExecuteSelectDownloadFolder(object sender, ExecutedRoutedEventArgs e)
		{
			m_lLog.WriteLogging("Calling download folder choosing...", Logging.MessageType.Message, Logging.MessageLevel.Normal);

			this.dlg_FolderBrowser.Description = rm.GetString("IDS_SELECTLOCALFOLDER", m_cultureInfo);
			this.dlg_FolderBrowser.RootFolder = System.Environment.SpecialFolder.Desktop;
			this.dlg_FolderBrowser.ShowNewFolderButton = true;

			// The current text is used as the start folder only if it exists.
			if (System.IO.Directory.Exists(DownloadFolderTextBox.Text))
				this.dlg_FolderBrowser.SelectedPath = DownloadFolderTextBox.Text;

			// The WinForms dialog needs an IWin32Window owner, so the WPF window handle is wrapped
			// in OldWindow; this makes the dialog modal to this window.
			HwndSource win = PresentationSource.FromVisual(this) as HwndSource;
			System.Windows.Forms.IWin32Window window = new OldWindow(win.Handle);

			System.Windows.Forms.DialogResult dlgRes = dlg_FolderBrowser.ShowDialog(window);

			if (dlgRes == System.Windows.Forms.DialogResult.OK)
			{
				s_DownloadFolder = dlg_FolderBrowser.SelectedPath;
				DownloadFolderTextBox.Text = s_DownloadFolder;

				OnClickDownloadLocal(sender, null);
			}
			else
			{
				// On cancel in download-only mode the list is cleared if no folder is set, or if
				// the folder exists and the list is empty or the first item's target directory is
				// not this folder. Example: folder C:\dl with a first target C:\old\x.msi clears
				// it.
				if (this.DownloadLocalRadioButton.IsChecked != null && (bool)this.DownloadLocalRadioButton.IsChecked)
				{
					if (s_DownloadFolder.Equals(String.Empty) || 
						(System.IO.Directory.Exists(s_DownloadFolder) &&
						(this.m_currentDownloadList.Items.Count == 0 ||
						!System.IO.Path.GetDirectoryName(this.m_currentDownloadList.Items[0].TargetFile).Equals(s_DownloadFolder))))
					{
						m_currentDownloadList.Items.Clear();
						SetStatusText();
					}
				}
			}

			m_lLog.WriteLogging("...Folder download choosing called", Logging.MessageType.Message, Logging.MessageLevel.Advanced);
		}

		/// <summary>
		/// Install-folder version of the command above; on OK it switches to install-only mode. On
		/// cancel it compares the first item's full-path directory instead of its target directory.
		/// </summary>
		private void ExecuteSelectInstallFolder(object sender, ExecutedRoutedEventArgs e)
		{
			m_lLog.WriteLogging("Calling install folder choosing...", Logging.MessageType.Message, Logging.MessageLevel.Normal);

			this.dlg_FolderBrowser.Description = rm.GetString("IDS_SELECTLOCALFOLDER", m_cultureInfo);
			this.dlg_FolderBrowser.RootFolder = System.Environment.SpecialFolder.Desktop;
			this.dlg_FolderBrowser.ShowNewFolderButton = true;

			if (System.IO.Directory.Exists(InstallFolderTextBox.Text))
				this.dlg_FolderBrowser.SelectedPath = InstallFolderTextBox.Text;

			HwndSource win = PresentationSource.FromVisual(this) as HwndSource;
			System.Windows.Forms.IWin32Window window = new OldWindow(win.Handle);

			System.Windows.Forms.DialogResult dlgRes = dlg_FolderBrowser.ShowDialog(window);

			if (dlgRes == System.Windows.Forms.DialogResult.OK)
			{
				s_InstallFolder = dlg_FolderBrowser.SelectedPath;
				InstallFolderTextBox.Text = s_InstallFolder;

				OnClickNoDownload(sender, null);
			}
			else
			{
				if (this.NoDownloadRadioButton.IsChecked != null && (bool)this.NoDownloadRadioButton.IsChecked)
				{
					if (s_InstallFolder.Equals(String.Empty) ||
						(System.IO.Directory.Exists(s_InstallFolder) &&
						(this.m_currentDownloadList.Items.Count == 0 ||
						!System.IO.Path.GetDirectoryName(this.m_currentDownloadList.Items[0].FullPath).Equals(s_InstallFolder))))
					{
						m_currentDownloadList.Items.Clear();
						SetStatusText();
					}
				}
			}

			m_lLog.WriteLogging("...Folder install choosing called", Logging.MessageType.Message, Logging.MessageLevel.Advanced);

			if (e != null) e.Handled = true;
		}

		/// <summary>
		/// The checked mode decides the worker action. Each branch sets the progress maximum and
		/// disables the controls before starting, so Start cannot be pressed again while the worker
		/// runs; RunWorkerAsync throws InvalidOperationException when it is already busy.
		/// </summary>
		private void ExecuteStart(object sender, ExecutedRoutedEventArgs e)
		{
			// The bar is shown before the mode check, even if no mode button is checked.
			this.ActionProgress.Visibility = Visibility.Visible;

			if (this.DownloadLocalRadioButton.IsChecked != null
			    && (bool)this.DownloadLocalRadioButton.IsChecked)
			{
				NumberOfComponentsTextBlock.Text = String.Format(rm.GetString("IDS_BEGINDOWNLOAD", m_cultureInfo), m_currentDownloadList.SelectedItems.Count.ToString());
				SetActionProgressMaximum();

				DisableControls();

				this.worker.RunWorkerAsync(DownloadItemActions.DOWNLOAD);
			}
			else if (this.DirectDownloadAndInstallRadioButton.IsChecked != null
			    && (bool)this.DirectDownloadAndInstallRadioButton.IsChecked)
			{
				NumberOfComponentsTextBlock.Text = String.Format(rm.GetString("IDS_BEGINDOWNLOAD", m_cultureInfo), m_currentDownloadList.SelectedItems.Count.ToString());
				SetActionProgressMaximum();

				DisableControls();

				this.worker.RunWorkerAsync(DownloadItemActions.DOWNLOAD_INSTALL);
			}
			else if (this.NoDownloadRadioButton.IsChecked != null
			         && (bool)this.NoDownloadRadioButton.IsChecked)
			{
				NumberOfComponentsTextBlock.Text = String.Format(rm.GetString("IDS_BEGININSTALL", m_cultureInfo), m_currentDownloadList.SelectedItems.Count.ToString());
				SetActionProgressMaximum();

				DisableControls();

				this.worker.RunWorkerAsync(DownloadItemActions.INSTALL);
			}
			e.Handled = true;
		}
		
		/// <summary>
		/// Rebuilds the list for the checked mode. Each mode refills m_VersionFilter from /version,
		/// the installed versions or the saved filter, then either starts a new initialization or
		/// reuses the cached remote list.
		/// </summary>
		private void ExecuteUpdateComponents(object sender, ExecutedRoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;

			if (this.NoDownloadRadioButton.IsChecked == true)
			{
				m_lLog.WriteLogging(String.Format("Option switched to {0}", DownloadItemActions.INSTALL.ToString()), Logging.MessageType.Message, Logging.MessageLevel.Details);

				// Install filter: the /version value if given, otherwise every installed product
				// version.
				m_VersionFilter.Clear();
				if (m_commandlineArgs.ContainsKey("version"))
					m_VersionFilter.Add(m_commandlineArgs["version"]);
				else
					foreach (string s in Products.GetInstalledVersions())
						m_VersionFilter.Add(s);

				// A missing install folder clears the list instead of initializing.
				if (!System.IO.Directory.Exists(InstallFolderTextBox.Text))
				{
	                m_currentDownloadList.Items.Clear();
				}
				else
				{
					DoInitializeComponents();
				}

				// Install mode sets the visible list's action to INSTALL and re-enables the
				// controls here, while an initialization it started may still be running.
				m_currentDownloadList.Actions = DownloadItemActions.INSTALL;

				this.DirectDownloadAndInstallRadioButton.IsEnabled = true;
				this.DownloadLocalRadioButton.IsEnabled = true;
				this.NoDownloadRadioButton.IsEnabled = true;

				SetStatusText();

				EnableControls();

				Mouse.OverrideCursor = null;
			}
			else if (this.DirectDownloadAndInstallRadioButton.IsChecked == true)
			{
				m_lLog.WriteLogging(String.Format("Option switched to {0}", DownloadItemActions.DOWNLOAD_INSTALL.ToString()), Logging.MessageType.Message, Logging.MessageLevel.Details);

				m_VersionFilter.Clear();
				if (m_commandlineArgs.ContainsKey("version"))
					m_VersionFilter.Add(m_commandlineArgs["version"]);
				else
					foreach (string s in Products.GetInstalledVersions())
						m_VersionFilter.Add(s);

				// With no cached remote items a full initialization starts, and the wait cursor
				// stays until worker_RunWorkerCompleted clears it. Otherwise the visible list is
				// rebuilt at once from the cache through OnItemsInitialized(true).
				if (this.m_quadatoDownloadList.Items.Count == 0)
					DoInitializeComponents();
				else
				{
					m_quadatoDownloadList.Actions = DownloadItemActions.DOWNLOAD_INSTALL;
					m_lLog.WriteLogging("Updating items...", Logging.MessageType.Message, Logging.MessageLevel.Details);

					this.OnItemsInitialized(true);

					this.DirectDownloadAndInstallRadioButton.IsEnabled = true;
					this.DownloadLocalRadioButton.IsEnabled = true;
					this.NoDownloadRadioButton.IsEnabled = true;

					SetStatusText();

					EnableControls();

					Mouse.OverrideCursor = null;
				}
			}
			else
			{
				m_lLog.WriteLogging(String.Format("Option switched to {0}", DownloadItemActions.DOWNLOAD.ToString()), Logging.MessageType.Message, Logging.MessageLevel.Details);

				// Download-only filter starts from the saved setting and is then merged with the
				// /version entries.
				m_VersionFilter.Clear();
				foreach (string s in Properties.Settings.Default.VersionFilter)
					m_VersionFilter.Add(s);

				this.SetCommandlineFilter();
				if (this.m_quadatoDownloadList.Items.Count == 0)
					DoInitializeComponents();
				else
				{
					m_quadatoDownloadList.Actions = DownloadItemActions.DOWNLOAD;
					m_lLog.WriteLogging("Updating items...", Logging.MessageType.Message, Logging.MessageLevel.Details);

					this.OnItemsInitialized(true);

					this.DirectDownloadAndInstallRadioButton.IsEnabled = true;
					this.DownloadLocalRadioButton.IsEnabled = true;
					this.NoDownloadRadioButton.IsEnabled = true;

					SetStatusText();

					EnableControls();

					Mouse.OverrideCursor = null;
				}
			}
		}

		#endregion  // Commands

		#region Workaround

		/// <summary>
		/// sets the progress maximum to the number of selected items
		/// </summary>
		private void InitActionProgress()
		{
			// Sets the maximum to the number of checked rows in the list view's items source and
			// resets the value to 0.
			this.m_lLog.WriteLogging("Initializing progress...", Logging.MessageType.Message, Logging.MessageLevel.Normal);
			this.progressinfo.ProgressMaximum = 0;

			foreach (DownloadItem dItem in this.ComponentListView.ItemsSource)
			{
				if (dItem.IsSelected)
					this.progressinfo.ProgressMaximum += 1;
			}
			this.progressinfo.ProgressValue = 0;
			this.m_lLog.WriteLogging("...Progress initialized", Logging.MessageType.Message, Logging.MessageLevel.Advanced);
		}

		/// <summary>
		/// Numeric overloads of InitActionProgress convert the maximum to double; the double
		/// version also shows the bar.
		/// </summary>
		private void InitActionProgress(int Maximum)
		{
			InitActionProgress((double)Maximum);
		}

		private void InitActionProgress(long Maximum)
		{
			InitActionProgress((double)Maximum);
		}

		private void InitActionProgress(double Maximum)
		{
			this.m_lLog.WriteLogging("Initializing progress...", Logging.MessageType.Message, Logging.MessageLevel.Advanced);
			this.progressinfo.ProgressMaximum = Maximum;
			this.progressinfo.ProgressValue = 0;
			this.ActionProgress.Visibility = Visibility.Visible;
			this.m_lLog.WriteLogging("...Progress initialized", Logging.MessageType.Message, Logging.MessageLevel.Advanced);
		}
		
		/// <summary>
		/// One step per item, except in download-and-install, where each item counts twice, for
		/// download and then install. Example: 3 items to download give a maximum of 6.
		/// </summary>
		private void SetActionProgressMaximum()
		{
			switch (this.m_currentDownloadList.Actions)
			{
				case DownloadItemActions.INSTALL:
					this.progressinfo.ProgressMaximum = this.m_currentDownloadList.ItemsToInstall.Count;
					break;
				case DownloadItemActions.DOWNLOAD_INSTALL:
					this.progressinfo.ProgressMaximum = this.m_currentDownloadList.ItemsToDownload.Count * 2;
					break;
				default:
					this.progressinfo.ProgressMaximum = this.m_currentDownloadList.ItemsToDownload.Count;
					break;
			}
			this.progressinfo.ProgressValue = 0;

			this.m_lLog.WriteLogging(String.Format("Progress with {0} initialized!", progressinfo.ProgressMaximum), Logging.MessageType.Message, Logging.MessageLevel.Normal);
		}
				 
		/// <summary>
		/// Derives the bar value from how many items are still waiting, plus a fraction between 0
		/// and 1 for the running item. The value only moves forward, and ValueToAdd 0 also
		/// refreshes the status text for the current phase.
		/// </summary>
		private void UpdateActionProgress(DownloadItemActions action, double ValueToAdd)
		{
			double newValue = 0;
			Dictionary<string, DownloadItem> itemsToInstall;
			Dictionary<string, DownloadItem> itemsToDownload;
			double maxValue;

			itemsToInstall = this.m_currentDownloadList.ItemsToInstall;
			itemsToDownload = this.m_currentDownloadList.ItemsToDownload;

			switch (this.m_currentDownloadList.Actions)
			{
				case DownloadItemActions.DOWNLOAD:
					if (ValueToAdd == 0)
						this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
						{
							this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_BEGINDOWNLOAD", m_cultureInfo);
						});

					// Example: maximum 5 with 3 left gives 2. If the last item is not fully
					// downloaded this drops to 1, and a fraction of 0.4 gives 1.4.
					newValue = (this.progressinfo.ProgressMaximum - itemsToDownload.Count);

					if (m_currentDownloadList.LastItem.DownloadPercent < 100)
						newValue = newValue - 1;

					if (ValueToAdd > 0 && ValueToAdd < 1)
						newValue += ValueToAdd;

					if (progressinfo.ProgressValue < newValue)
					{
						this.progressinfo.ProgressValue = newValue;
						this.m_lLog.WriteLogging(String.Format("Progress set to {0} of {1}!", progressinfo.ProgressValue, progressinfo.ProgressMaximum), Logging.MessageType.Message, Logging.MessageLevel.Verbose);
					}
					break;
				case DownloadItemActions.INSTALL:
					if (ValueToAdd == 0)
						this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
						{
							this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_BEGININSTALL", m_cultureInfo);
						});

					// Example: maximum 5 with 2 left gives 3; with a fraction of 0.4 it becomes 3
					// − 1 + 0.4 = 2.4, while ValueToAdd 0 leaves it at 3.
					newValue = (this.progressinfo.ProgressMaximum - itemsToInstall.Count);

					if (ValueToAdd > 0 && ValueToAdd < 1)
						newValue = newValue - 1;

					if (ValueToAdd > 0 && ValueToAdd < 1)
						newValue += ValueToAdd;

					if (progressinfo.ProgressValue < newValue)
					{
						this.progressinfo.ProgressValue = newValue;
						this.m_lLog.WriteLogging(String.Format("Progress set to {0} of {1}!", progressinfo.ProgressValue, progressinfo.ProgressMaximum), Logging.MessageType.Message, Logging.MessageLevel.Verbose);
					}
					break;
				case DownloadItemActions.DOWNLOAD_INSTALL:
					if (ValueToAdd == 0)
					{
						if (action == DownloadItemActions.INSTALL)
							this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_BEGININSTALL", m_cultureInfo);
							});
						else
							this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
							{
								this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_BEGINDOWNLOAD", m_cultureInfo);
							});
					}

					// The first half of the range covers downloads and the second half installs.
					maxValue = progressinfo.ProgressMaximum / 2;

					if (action == DownloadItemActions.DOWNLOAD)
					{
						// Example: maximum 10, so half is 5; with 3 downloads left, 5 − 3 + 1 = 3,
						// and a fraction of 0.4 gives 3.4.
						newValue = (maxValue - itemsToDownload.Count) + 1;

						if (ValueToAdd > 0 && ValueToAdd < 1)
							newValue += ValueToAdd;

						if (progressinfo.ProgressValue < newValue)
						{
							this.progressinfo.ProgressValue = newValue;
							this.m_lLog.WriteLogging(String.Format("Progress set to {0} of {1}!", progressinfo.ProgressValue, progressinfo.ProgressMaximum), Logging.MessageType.Message, Logging.MessageLevel.Verbose);
						}
					}
					else
					{
						// Example: half 5 with 2 installs left gives 3; with a fraction of 0.4
						// this is 2.4, and adding the download half gives 7.4.
						newValue = maxValue - itemsToInstall.Count;

						if (ValueToAdd > 0 && ValueToAdd < 1)
							newValue = newValue + ValueToAdd - 1;

						newValue = maxValue + newValue;

						if (progressinfo.ProgressValue < newValue)
						{
							this.progressinfo.ProgressValue = newValue;
							this.m_lLog.WriteLogging(String.Format("Progress set to {0} of {1}!", progressinfo.ProgressValue, progressinfo.ProgressMaximum), Logging.MessageType.Message, Logging.MessageLevel.Verbose);
						}
					}
					break;
			}
		}
		/// <summary>
		/// updates to a absolutely value of progress bar
		/// </summary>
		/// <param name="dProgressPercentage"></param>
		private void UpdateActionProgressAbsolute(double dProgressPercentage)
		{
			// Maps a percentage onto the current maximum. A zero maximum, or one below the value,
			// is first reset to 100. Example: maximum 8 at 50 percent gives 4.
			if (this.ActionProgress.Visibility != Visibility.Visible)
				this.ActionProgress.Visibility = Visibility.Visible;

			if (this.progressinfo.ProgressMaximum < this.progressinfo.ProgressValue ||
			    this.progressinfo.ProgressMaximum == 0)
			    this.progressinfo.ProgressMaximum = 100;

            this.progressinfo.ProgressValue = progressinfo.ProgressMaximum * dProgressPercentage / 100;
		}

		/// <summary>
		/// Fills the bar and then hides it; ExecuteStart and the step updates show it again.
		/// </summary>
		private void DoneActionProgress()
		{
			this.progressinfo.ProgressValue = this.progressinfo.ProgressMaximum;
			this.ActionProgress.Visibility = Visibility.Hidden;
			this.m_lLog.WriteLogging("Progress finished!", Logging.MessageType.Message, Logging.MessageLevel.Important);
		}

		#endregion  // workaround

		#region Set Action

		/// <summary>
		/// operation mode download and install
		/// </summary>
		private void SetDownloadAndInstall()
		{
			// Sets download-and-install mode: checks its radio button, locks both folder boxes and
			// logs the source and target. The visible list is cleared only when the mode actually
			// changes.
			string sSource;
			this.m_quadatoDownloadList.Actions = DownloadItemActions.DOWNLOAD_INSTALL;

			if (this.m_diaCurrentAction != DownloadItemActions.DOWNLOAD_INSTALL)
			{
				this.m_diaCurrentAction = DownloadItemActions.DOWNLOAD_INSTALL;
				this.m_currentDownloadList.Items.Clear();
				this.ComponentListView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					this.ComponentListView.Items.Refresh();
				});
			}

			DirectDownloadAndInstallRadioButton.IsChecked = true;

			DownloadLocalRadioButton.IsChecked = false;
			
			DownloadFolderTextBox.IsEnabled = false;

			NoDownloadRadioButton.IsChecked = false;

			InstallFolderTextBox.IsEnabled = false;

			sSource = Properties.Settings.Default.QuadatoDownloadSource;

			// Below debug level 7 the log shows a fixed label instead of the configured download
			// source.
			if (Properties.Settings.Default.DebugLevel < 7)
				sSource = "{QUADATO Download Server}";	

			m_lLog.WriteLogging(String.Format("Download source: {0}", sSource), Logging.MessageType.Message, Logging.MessageLevel.Important);
			m_lLog.WriteLogging(String.Format("Download target: {0}", DownloadHelper.GetDownloadFolder()), Logging.MessageType.Message, Logging.MessageLevel.Important);
			m_lLog.WriteLogging(String.Format("Installation source: {0}", DownloadHelper.GetDownloadFolder()), Logging.MessageType.Message, Logging.MessageLevel.Important);
		}

		/// <summary>
		/// operation mode download only
		/// </summary>
		private void SetDownload()
		{
			// Sets download-only mode and unlocks the download-folder box. Storing the folder in
			// settings here is kept in memory; it is persisted when OnClosed calls Save.
			this.m_quadatoDownloadList.Actions = DownloadItemActions.DOWNLOAD;

			if (this.m_diaCurrentAction != DownloadItemActions.DOWNLOAD)
			{
				this.m_diaCurrentAction = DownloadItemActions.DOWNLOAD;
				this.m_currentDownloadList.Items.Clear();
				this.ComponentListView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					this.ComponentListView.Items.Refresh();
				});
			}

			DirectDownloadAndInstallRadioButton.IsChecked = false;

			DownloadLocalRadioButton.IsChecked = true;
			DownloadFolderTextBox.IsEnabled = true;

			NoDownloadRadioButton.IsChecked = false;
			InstallFolderTextBox.IsEnabled = false;	
		
			Properties.Settings.Default.DownloadFolder = s_DownloadFolder;
			m_lLog.WriteLogging(String.Format("Download target: {0}", s_DownloadFolder), Logging.MessageType.Message, Logging.MessageLevel.Important);
		}

		/// <summary>
		/// operation mode install only
		/// </summary>
		private void SetInstall()
		{
			// Sets install-only mode; unlike the other two it leaves the remote list's action as
			// it is.
			if (this.m_diaCurrentAction != DownloadItemActions.INSTALL)
			{
				this.m_diaCurrentAction = DownloadItemActions.INSTALL;
				this.m_currentDownloadList.Items.Clear();
				this.ComponentListView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					this.ComponentListView.Items.Refresh();
				});
			}

			DirectDownloadAndInstallRadioButton.IsChecked = false;

			DownloadLocalRadioButton.IsChecked = false;
			DownloadFolderTextBox.IsEnabled = false;

			NoDownloadRadioButton.IsChecked = true;
			InstallFolderTextBox.IsEnabled = true;

			m_lLog.WriteLogging(String.Format("Installation source: {0}", s_InstallFolder), Logging.MessageType.Message, Logging.MessageLevel.Important);
		}
		#endregion  // Set Action

		#region Set status-text

		/// <summary>
		/// Counts as "has a result" when the list view has rows, or in install mode even without
		/// rows.
		/// </summary>
		private void SetStatusText()
		{
			SetStatusText(ComponentListView.Items.Count > 0 || NoDownloadRadioButton.IsChecked == true);
		}

		/// <summary>
		/// Picks the status message by priority: no result (no components, or unreachable after
		/// errors), then a finished run (done or generic error with the log file name), then the
		/// number of available components.
		/// </summary>
		private void SetStatusText(bool bResult)
		{
			if (!bResult)
				if (!this.m_bErrorsOccured)
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_NOCOMPONENTS", m_cultureInfo);
					});
				else
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						this.NumberOfComponentsTextBlock.Text = rm.GetString("IDS_ERROR_NotReachable", m_cultureInfo);
					});
			else if (this.m_Done)
				if (!this.m_bErrorsOccured)
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text = rm.GetString("IDS_DONE", m_cultureInfo);
					});
				else
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text = rm.GetString("IDS_Error_Generic", m_cultureInfo).Replace("%LOGFILE%", m_lLog.LogFileName);
					});
			else if (this.m_currentDownloadList.Items.Count == 0)
				this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					NumberOfComponentsTextBlock.Text = rm.GetString("IDS_NOCOMPONENTS", m_cultureInfo);
				});
			else if (this.m_currentDownloadList.Items.Count == 1)
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text = rm.GetString("IDS_ONECOMPONENTAVAILABLE", m_cultureInfo);
					});
				else
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text = String.Format(rm.GetString("IDS_COMPONENTSAVAILABLE", m_cultureInfo), this.m_currentDownloadList.Items.Count.ToString());
					});

			// While items are listed and no run has finished, the start hint is appended and Start
			// enabled.
			if (this.m_currentDownloadList.Items.Count > 0 && !this.m_Done)
			{
					this.NumberOfComponentsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
					{
						NumberOfComponentsTextBlock.Text += " " + rm.GetString("IDS_SELECTCOMPONENTSANDSTART", m_cultureInfo);
					});

				this.StartButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
				{
					this.StartButton.IsEnabled = true;
				});
			}
		}

		#endregion  // set status-text

		/// <summary>
		/// after starting this downloadmanger with commandline-arguments
		/// the filter object is initialized with the value at this arguments
		/// </summary>
		private void SetCommandlineFilter()
		{
			// Merges the ';'-separated /version values into m_VersionFilter, updating entries that
			// match instead of duplicating them.
			if (m_commandlineArgs.ContainsKey("version"))
			{
				String sVersionArg = m_commandlineArgs["version"];
				String[] sVersions = sVersionArg.Split(';');
				
				foreach (String sVersionToCheck in sVersions)
				{
					String sArg = sVersionToCheck;
					if (sArg.Split('.').Length > 3)
					    sArg = sArg.Substring(0, sArg.LastIndexOf('.'));

					bool bInList = false;
					for (int i = 0; i < m_VersionFilter.Count; i++) {
						if (sVersionToCheck.IndexOf(m_VersionFilter[i]) > -1)
						{
							m_VersionFilter[i] = sArg;
							bInList = true;
						}
					}
					// A match with the saved filter also counts as already listed, even though
					// that entry is not replaced.
					for (int i = 0; i < Properties.Settings.Default.VersionFilter.Count; i++)
						if (sVersionToCheck.IndexOf(Properties.Settings.Default.VersionFilter[i]) > -1)
							bInList = true;

					if (!bInList)
						m_VersionFilter.Add(sVersionToCheck);
				}
			}
		}

		/// <summary>
		/// filter downloadable items by combing it with
		/// a set of locally installed items
		/// </summary>
		private void FilterListView()
		{
			// Filters the visible list against the installed product infos, which have the form
			// "version|target".
			StringCollection sVersionFilter = Products.GetInstalledInfos();
			string sTargetSystem = string.Empty;
			string[] saVersion;

			// Uses the target of the first info entry; if a later entry names a different target,
			// the target is cleared and no single target is used.
			foreach (String sVersionToCheck in sVersionFilter)
			{
				saVersion = sVersionToCheck.Split('|');

				if (saVersion.Length > 1 && sTargetSystem.Equals(String.Empty))
					sTargetSystem = saVersion[1];
				else if (!sTargetSystem.Equals(saVersion[1]))
				{
					sTargetSystem = String.Empty;
					break;
				}
			}

			// Copies the visible items into a temporary helper and back, with the
			// installed-version filter and the target, so only matching items return to the
			// visible list.
			DownloadHelper dlTemp = new DownloadHelper(this);

			int iCount = m_currentDownloadList.Items.Count;

			m_currentDownloadList.CopyTo(dlTemp, sVersionFilter, sTargetSystem);
			dlTemp.CopyTo(m_currentDownloadList, sVersionFilter, sTargetSystem);
			dlTemp = null;

			// A log entry with the new and the old count is written only if filtering changed the
			// number of items.
			if (!iCount.Equals(m_currentDownloadList.Items.Count))
				m_lLog.WriteLogging(String.Format("Items are filtered by {0} ({1}/{2})", sVersionFilter, m_currentDownloadList.Items.Count, iCount), Logging.MessageType.Message, Logging.MessageLevel.Normal);
			
			// Rebinds and refreshes so the list view shows the filtered collection.
			this.DataContext = m_currentDownloadList.Items;
			this.ComponentListView.Items.Refresh();
		}

		#endregion  //private
	}
}
