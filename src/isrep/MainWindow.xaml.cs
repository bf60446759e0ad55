/*
 * A WPF window for filing issue reports: it captures the primary screen, takes a typed
 * description, and packs the screenshot, the text and the server log files into a ZIP.
 * GlobalSettings.IsPassiveMode picks one of two ways to run. In passive mode the screenshot is
 * taken in the constructor, the window is shown when loaded, and Save or Cancel closes it.
 * Otherwise the window sits hidden behind a tray icon with a Ctrl+Alt+PrtSc hotkey, and Save or
 * Cancel only hides it. The window size is read from the registry on load and written back on
 * closing.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Interop;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Drawing;
using System.ComponentModel;
using SOLLAVIK.ISR.Common;

namespace isrep
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used by Window_Loaded to clear the system-menu style bit, which removes the title bar's
        /// system menu and its caption buttons.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        private Hotkey m_hotkey;
        /// <summary>
        /// Stays null until the first capture; saveIssue refuses to run while it is null.
        /// </summary>
        private BitmapSource m_screenshot = null;
        /// <summary>
        /// Capture time, not save time; it builds the shared suffix of the staging folder, PNG,
        /// text and ZIP names.
        /// </summary>
        private DateTime m_screenshotTime;
        /// <summary>
        /// Makes the first hotkey or passive start activate and raise the window even when IsActive
        /// already reports true.
        /// </summary>
        private bool m_isFirstRun = true;

        private System.Windows.Forms.NotifyIcon m_trayIcon = new System.Windows.Forms.NotifyIcon();
        private System.Windows.Forms.ContextMenu m_menu = new System.Windows.Forms.ContextMenu();

        /// <summary>
        /// In passive mode the screen is captured here, before the window appears, and no tray icon
        /// or menu is built.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            if (GlobalSettings.SingletonInstance.IsPassiveMode)
            {
                makeScreenShot();
                return;
            }
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("isrep.isrep_16.ico");
            // A menu item whose text is "-" is drawn as a separator.
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Report an issue (Ctrl+Alt+PrtSc) ...", new EventHandler(doOnHotkey)));
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Show", new EventHandler(doOnMenuItemShowClick)));
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Hide", new EventHandler(doOnMenuItemHideClick)));
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
            m_menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Exit", new EventHandler(doOnMenuItemExitClick)));
            m_trayIcon.Icon = new Icon(iconStream);
            m_trayIcon.Visible = true;
            m_trayIcon.ContextMenu = m_menu;
            // A double-click on the tray icon does the same as the Show menu item.
            m_trayIcon.DoubleClick += new EventHandler(doOnMenuItemShowClick);
        }

        /// <summary>
        /// Runs for the hotkey and the tray menu item. A visible window is first moved left by its
        /// width plus 100 units so it does not appear in the capture, then put back; a hidden
        /// window is shown only after the capture. Only a window that was hidden gets the default
        /// text, so text typed into an open window is kept.
        /// </summary>
        private void doOnHotkey(object sender, EventArgs e)
        {
            bool wasVisible = (Visibility == Visibility.Visible);
            double left = Left;
            if (wasVisible)
                Left = -ActualWidth - 100;
            makeScreenShot();
            if (WindowState != WindowState.Normal)
                WindowState = WindowState.Normal;
            if (wasVisible)
                Left = left;
            else
                Show();
            if (IsActive == false || m_isFirstRun)
            {
                Activate();
                m_isFirstRun = false;
                // Setting Topmost and clearing it again through a queued dispatcher call raises
                // the window above others once without keeping it always on top.
                Topmost = true;
                Dispatcher.BeginInvoke(new Action(delegate()
                {
                    Topmost = false;
                }));
            }
            if (edtDesciption.Focusable)
                edtDesciption.Focus();
            if (!wasVisible)
                setIssueText(GlobalSettings.DefaultIssueText);
        }

        /// <summary>
        /// Passive-mode counterpart of doOnHotkey, called from Window_Loaded; the screenshot
        /// already exists, and the text comes from the settings' IssueText.
        /// </summary>
        private void doOnStartedPassively()
        {
            if (WindowState != WindowState.Normal)
                WindowState = WindowState.Normal;
            if (Visibility != Visibility.Visible)
                Show();

            if (IsActive == false || m_isFirstRun)
            {
                Activate();
                m_isFirstRun = false;
                Topmost = true;
                Dispatcher.BeginInvoke(new Action(delegate()
                {
                    Topmost = false;
                }));
            }
            if (edtDesciption.Focusable)
                edtDesciption.Focus();

            setIssueText(GlobalSettings.SingletonInstance.IssueText);
        }

        /// <summary>
        /// Turns [br] into a line break and uses the first [SelStart] and [SelEnd] markers as the
        /// selection. [br] is replaced first and [SelStart] removed before [SelEnd] is located, so
        /// both offsets count in the final text. Example: "Steps:[br][SelStart]describe[SelEnd]"
        /// becomes "Steps:\r\ndescribe" with selStart 8 and selEnd 16, selecting "describe". With
        /// neither marker, both indexes are -1 and all text is selected.
        /// </summary>
        private void setIssueText(String s)
        {
            String isText = s.Replace("[br]", "\r\n");
            int selStart = isText.IndexOf(@"[SelStart]");
            isText = isText.Replace(@"[SelStart]", "");
            int selEnd = isText.IndexOf(@"[SelEnd]");
            isText = isText.Replace(@"[SelEnd]", "");
            edtDesciption.Text = isText;
            if (selEnd > selStart)
            {
                edtDesciption.Select(selStart, selEnd - selStart);
            }
            else
            {
                edtDesciption.SelectAll();
            }
        }

        /// <summary>
        /// Only shows and focuses the window; it neither captures a screenshot nor resets the text.
        /// </summary>
        private void doOnMenuItemShowClick(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Normal)
                WindowState = WindowState.Normal;
            if (Visibility != Visibility.Visible)
                Show();
            if (IsActive == false)
                Activate();
            if (edtDesciption.Focusable)
                edtDesciption.Focus();
        }

        private void doOnMenuItemHideClick(object sender, EventArgs e)
        {
            Hide();
        }

        private void doOnMenuItemExitClick(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Save and load must use the same registry key, or the stored window size is never found.
        /// </summary>
        private void savePresets()
        {
            IniFileBase ifb = new IniFileRegistry(@"Software\ElnoRix Instruments GmbH\IssueReport");
            ifb.WriteWindowSize(this, false);
        }

        private void loadPresets()
        {
            IniFileBase ifb = new IniFileRegistry(@"Software\ElnoRix Instruments GmbH\IssueReport");
            ifb.ReadWindowSize(this, false);
        }

        /// <summary>
        /// The window handle exists once the window is loaded, so the style change is made here.
        /// Any exception from these steps is shown in a message box and shuts the application down.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
                loadPresets();
                if (GlobalSettings.SingletonInstance.IsPassiveMode)
                {
                    doOnStartedPassively();
                }
                else
                {
                    m_hotkey = new Hotkey(NativeKey.PrintScreen, 3); // MOD_ALT | MOD_CONTROL
                    m_hotkey.OnHotkey += new EventHandler(doOnHotkey);
                    // In normal mode the window starts hidden, leaving only the tray icon and the
                    // hotkey.
                    Hide();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                m_hotkey = null;
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The handler is unsubscribed before the hotkey is disposed; m_hotkey is null in passive
        /// mode or after a failed load.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            savePresets();
            if (m_hotkey != null)
            {
                m_hotkey.OnHotkey -= new EventHandler(doOnHotkey);
                m_hotkey.Dispose();
            }
        }

        /// <summary>
        /// Passive mode ends with the window closed; normal mode only hides it, so the tray icon
        /// and hotkey stay active.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalSettings.SingletonInstance.IsPassiveMode)
            {
                Close();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// The rectangle starts at 0,0 and spans the primary screen size from SystemParameters,
        /// which is given in device-independent units.
        /// </summary>
        private void makeScreenShot()
        {
            m_screenshotTime = DateTime.Now;
            Rect r = new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            m_screenshot = Screenshot.Capture(r);
            imgScreenshot.Source = m_screenshot;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            saveIssue();
            if (GlobalSettings.SingletonInstance.IsPassiveMode)
            {
                Close();
            }
        }

        /// <summary>
        /// Uses the same off-screen move as doOnHotkey so the window itself is kept out of the new
        /// capture.
        /// </summary>
        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            double left = Left;
            Left = -ActualWidth - 100;
            makeScreenShot();
            Left = left;
        }

        /// <summary>
        /// Hides the tray icon so it does not stay in the notification area once the window has
        /// closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            m_trayIcon.Visible = false;
        }

        /// <summary>
        /// Picks the name that sorts last, ignoring case; that is the newest file only when the
        /// names sort in time order. Returns an empty string when no file matches.
        /// </summary>
        private String findLatestLogFile(String logFilePath)
        {
            String[] files = Directory.GetFiles(logFilePath, "iViewNG-Server_*.txt");
            if (files.Length == 0)
                return String.Empty;
            String latestFileName = files[0];
            for (int i = 1; i < files.Length; i++)
            {
                if (String.Compare(latestFileName, files[i], true) < 0)
                    latestFileName = files[i];
            }
            return latestFileName;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("libiViewNG.dll", EntryPoint = "_Z19closeCurrentLogfilev@0")]
        private static extern void closeCurrentLogFile();

        /// <summary>
        /// Copies every top-level file matching the server log pattern into the staging folder and
        /// returns how many copies succeeded. A failed copy, including one whose destination
        /// already exists, is skipped and not counted; saveIssue uses the count to decide when the
        /// ZIP is complete.
        /// </summary>
        private int copyAllLogFiles(String logFilePath, String zipPath)
        {
            int numberOfLogFiles = 0;

            // close the current log file in order to free it
            try
            {
                // A missing library or entry point is swallowed, so the logs are still copied.
                closeCurrentLogFile();
            }
            catch
            {
                // in case we cannot load the lib nor find the function
            }


            String[] files = Directory.GetFiles(logFilePath, "iViewNG-Server_*.*");
            if (files.Length == 0)
                return 0;
            for (int i = 0; i < files.Length; i++)
            {
                String dest = Path.Combine(zipPath, Path.GetFileName(files[i]));
                try
                {
                    File.Copy(files[i], dest);
                    numberOfLogFiles++;
                }
                catch { }
            }
            return numberOfLogFiles;
        }

        /// <summary>
        /// Writes the screenshot and description into a timestamped staging folder inside LogFiles,
        /// copies the logs beside them, and zips the folder into StorageFolder.
        /// </summary>
        private void saveIssue()
        {
            if (m_screenshot == null)
            {
                MessageBox.Show(this, "Please make a screenshot at first.", this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // copy log files
            String assemblyPath = Assembly.GetCallingAssembly().Location;
            // The LogFiles folder is looked up next to the calling assembly's file; without it
            // nothing is written.
            String logFilePath = Path.Combine(Path.GetDirectoryName(assemblyPath), "LogFiles");
            if (!Directory.Exists(logFilePath))
            {
                MessageBox.Show(this, "The log file folder is not found!", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            String suffix = m_screenshotTime.ToString("_yyyy_MM_dd_HH_mm_ss");
            String zipPath = Path.Combine(logFilePath, "Issue" + suffix);
            // The staging folder lies inside the log folder, but Directory.GetFiles searches only
            // the top level and returns only files, so the folder is not copied into itself.
            Directory.CreateDirectory(zipPath);
            String filename = "issue" + suffix + ".png";
            String fullname = Path.Combine(zipPath, filename);
            using (FileStream stream = new FileStream(fullname, FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(m_screenshot));
                encoder.Save(stream);
            }
            {
                String txt = @"issue" + suffix + ".txt";
                {
                    String txF = Path.Combine(zipPath, txt);
                    // UnicodeEncoding.Unicode writes the description as UTF-16 with a byte order
                    // mark.
                    using (StreamWriter writer = new StreamWriter(txF, false, UnicodeEncoding.Unicode))
                    {
                        writer.Write(edtDesciption.Text);
                    }

                    // Runs after the PNG and text are written, so the staging folder holds
                    // fileCount plus two files.
                    int fileCount = copyAllLogFiles(logFilePath, zipPath);

                    String zipfilename = "IssueReport" + suffix + ".zip";
                    {
                        String resZip = Path.Combine(GlobalSettings.SingletonInstance.StorageFolder, zipfilename);
                        ShellZip.createEmptyZipFile(resZip);

                        ShellZip.addFolder(resZip, zipPath);

                        bool success = false;
                        DateTime starttime = DateTime.Now;
                        // Polls the ZIP once a second until it holds at least fileCount + 2
                        // entries, giving up after more than five minutes; with 3 logs copied it
                        // waits for 5 entries. The sleep blocks the UI thread while it waits.
                        while (!success)
                        {
                            int numItemsInZip = ShellZip.countFiles(resZip);
                            success = numItemsInZip >= fileCount + 2;
                            if ((DateTime.Now - starttime).TotalMinutes > 5)
                            {
                                break;
                            }
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }

                        if (success)
                        {
                            // The staging folder is deleted only after a complete ZIP; on failure
                            // it is kept and its path shown.
                            Directory.Delete(zipPath, true);
                            MessageBox.Show(this, String.Format("The issue has been packed in the ZIP file named \"{0}\" on your Windows desktop.",
                                Path.GetFileName(resZip)), this.Title,
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(this,
                                "Failed to pack issue report in ZIP file. They are currently saved in the following path: " + zipPath,
                                this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // Hides the window in both outcomes; in passive mode btnSave_Click then
                        // closes it.
                        Hide();
                    }
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter saves; the modifier check is exact, so Ctrl+Shift+Enter does nothing.
            // btnSave_Click ignores its event arguments, so passing null is harmless.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                btnSave_Click(btnSave, null);
            }
        }
    }
}
