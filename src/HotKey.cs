using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CommandMenu
{
    /// <summary>
    /// Windows' MOD_ flags and their combinations. The member names are written to config.xml.
    /// </summary>
    public enum MOD_KEY
    {
        ALT = 1,
        CONTROL = 2,
        SHIFT = 4,
        ALT_CONTROL = 3,
        ALT_SHIFT = 5,
        CONTROL_SHIFT = 6,
        ALT_CONTROL_SHIFT = 7,
    }

    /// <summary>
    /// A global hotkey, registered on a hidden window of its own; HotKeyPush is raised on each
    /// press until Dispose unregisters it.
    /// </summary>
    public class HotKey : IDisposable
    {
        [DllImport("user32")]
        private static extern int RegisterHotKey(IntPtr hWnd, int id, MOD_KEY modKey, Keys key);
        [DllImport("user32")]
        private static extern int UnregisterHotKey(IntPtr hWnd, int id);

        private const int WM_HOTKEY = 0x0312;
        private const int id = 1;

        public event EventHandler HotKeyPush;

        private HotKeyWindow window;

        public HotKey(MOD_KEY modKey, Keys key)
        {
            window = new HotKeyWindow(this);
            RegisterHotKey(window.Handle, id, modKey, key);
        }

        public void Dispose()
        {
            UnregisterHotKey(window.Handle, id);
            window.Dispose();
        }

        /// <summary>
        /// A form that is never shown: it only receives WM_HOTKEY.
        /// </summary>
        private class HotKeyWindow : Form
        {
            private HotKey owner;

            public HotKeyWindow(HotKey owner)
            {
                this.owner = owner;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY && owner.HotKeyPush != null)
                {
                    owner.HotKeyPush(owner, EventArgs.Empty);
                }
                base.WndProc(ref m);
            }
        }
    }
}
