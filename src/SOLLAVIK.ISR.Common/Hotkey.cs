using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SOLLAVIK.ISR.Common
{
    /// <summary>
    /// A system-wide hotkey, registered with user32 on a hidden window of its own. The window
    /// belongs to the thread that creates the Hotkey, so OnHotkey is raised on that (UI) thread.
    /// modifiers are the MOD_ flags of RegisterHotKey: 1 Alt, 2 Ctrl, 4 Shift, 8 Win.
    /// </summary>
    public class Hotkey : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;
        private const int HOTKEY_ID = 1;

        private HotkeyWindow m_window;

        public event EventHandler OnHotkey;

        public Hotkey(NativeKey key, int modifiers)
        {
            m_window = new HotkeyWindow(this);
            m_window.CreateHandle(new CreateParams());
            if (!RegisterHotKey(m_window.Handle, HOTKEY_ID, modifiers, (int)key))
            {
                int error = Marshal.GetLastWin32Error();
                m_window.DestroyHandle();
                String name = ((modifiers & 2) != 0 ? "Ctrl+" : "") + ((modifiers & 1) != 0 ? "Alt+" : "")
                    + ((modifiers & 4) != 0 ? "Shift+" : "") + ((modifiers & 8) != 0 ? "Win+" : "") + key;
                throw new Win32Exception(error, String.Format(
                    "The hotkey {0} could not be registered. Another program may be using it.", name));
            }
        }

        public void Dispose()
        {
            UnregisterHotKey(m_window.Handle, HOTKEY_ID);
            m_window.DestroyHandle();
        }

        private class HotkeyWindow : NativeWindow
        {
            private Hotkey m_owner;

            public HotkeyWindow(Hotkey owner)
            {
                m_owner = owner;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY && (int)m.WParam == HOTKEY_ID && m_owner.OnHotkey != null)
                    m_owner.OnHotkey(m_owner, EventArgs.Empty);
                base.WndProc(ref m);
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);
        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
