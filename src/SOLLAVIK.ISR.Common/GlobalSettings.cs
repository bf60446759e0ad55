using System;

namespace SOLLAVIK.ISR.Common
{
    /// <summary>
    /// The settings the program was started with. App creates the instance from the command line:
    /// no arguments is tray mode, "/passive [text]" is passive mode, with the text to show.
    /// </summary>
    public class GlobalSettings
    {
        /// <summary>
        /// The text each new report starts with. [br] splits lines, and the part between
        /// [SelStart] and [SelEnd] is selected, so that typing overwrites it.
        /// </summary>
        public static String DefaultIssueText
        {
            get { return "[SelStart]Please describe the issue here.[SelEnd][br][br]Steps to reproduce:[br]"; }
        }

        public static GlobalSettings SingletonInstance { get; set; }

        public bool IsPassiveMode { get; private set; }

        public String IssueText { get; private set; }

        /// <summary>
        /// Where the ZIP file goes: the user's desktop.
        /// </summary>
        public String StorageFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        public GlobalSettings(String[] args)
        {
            IsPassiveMode = args.Length > 0 && String.Equals(args[0], "/passive", StringComparison.OrdinalIgnoreCase);
            IssueText = (IsPassiveMode && args.Length > 1) ? args[1] : DefaultIssueText;
        }
    }
}
