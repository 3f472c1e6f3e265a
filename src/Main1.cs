/*
 * Runs the tray application. The constructor loads settings, makes sure a current preset exists,
 * registers the global hotkey, builds the MenuWindow panel and the tray icon menu, and starts a 30
 * ms timer that redraws the panel while it is visible. The hotkey, a left double-click on the icon
 * and the Show menu item all toggle the panel. Several paths set the current preset's positionMode
 * to "absolute" for one positioning call and then restore it. Settings are saved when the session
 * ends and again when the application exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace CommandMenu
{
    class Main1 : ApplicationContext
    {
        [System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        private static extern short GetAsyncKeyState(Keys vKey);

        private MenuWindow commandPanel;
        private ConfigManager config;

        private NotifyIcon notifyicon1;
        public ContextMenuStrip contextMenu1;
        private ToolStripMenuItem miShow;
        private ToolStripMenuItem miPresets;
        private ToolStripMenuItem miPresetEdit;
        private ToolStripMenuItem miPreferences;
        private ToolStripMenuItem miLockPosition;
        private ToolStripMenuItem miAbout;
        private ToolStripMenuItem miExit;
        public List<Keys> allowedKeys = new List<Keys>();

        private DateTime lastPressed;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed Main1.
        /// </summary>
        public static Main1 mainHandle;

        private bool isPressed = false;

        public bool keyLocked = false;
        public bool clickLocked = false;

        public Main1()
        {
            mainHandle = this;
            config = ConfigManager.getInstance();
            // init must come before load so that values read from config.xml overwrite the
            // defaults.
            config.init();
            config.load();

            // Covers a first run with no config, and a config whose default index was saved as -1.
            // A new Default preset is added, made current and saved at once so config.xml lists
            // it.
            if (config.presetList.Count == 0 || config.defaultPresetIndex < 0)
            {
                Preset p = new Preset();
                p.name = "Default";
                p.fileName = Preset.generateFileName(config.presetList);
                config.presetList.Add(p);
                setCurrentPreset(p);
                config.save();
            }
            else
            {
                // An index past the end falls back to the first preset, so a current preset is
                // always set on this branch.
                if (config.defaultPresetIndex < config.presetList.Count)
                {
                    setCurrentPreset(config.presetList[config.defaultPresetIndex]);
                }
                else
                {
                    setCurrentPreset(config.presetList[0]);
                }
            }
            // setHotKey ignores Keys.None, so a config with key None starts with no hotkey
            // registered.
            setHotKey(config.modkey, config.keys);
            commandPanel = new MenuWindow(this);

            ThreadExit += new EventHandler(Main_ThreadExit);

            // find embedded resouce stream
            Assembly thisExe = Assembly.GetExecutingAssembly();
            // The icon must be embedded under this manifest name, or objStream is null.
            Stream objStream = thisExe.GetManifestResourceStream("CommandMenu.16x16.ico");
            // The icon resource is loaded as a bitmap; GetHicon converts it for the tray icon
            // below.
            Bitmap bmp = new Bitmap(objStream);

            miShow = new ToolStripMenuItem("表示する");
            miShow.Click += new EventHandler(miShow_Click);
            miLockPosition = new ToolStripMenuItem("位置をロック");
            miLockPosition.Click += new EventHandler(miLockPosition_Click);
            miPresets = new ToolStripMenuItem("プリセット");
            miPresetEdit = new ToolStripMenuItem("プリセット管理");
            miPresetEdit.Click += new EventHandler(miPresetEdit_Click);
            miPreferences = new ToolStripMenuItem("環境設定");
            miPreferences.Click += new EventHandler(miPreferences_Click);
            miAbout = new ToolStripMenuItem("About");
            miAbout.Click += new EventHandler(miAbout_Click);

            // コンテキストメニュー生成
            contextMenu1 = new ContextMenuStrip();
            contextMenu1.Opening +=new System.ComponentModel.CancelEventHandler(contextMenu1_Opening);
            miExit = new ToolStripMenuItem("終了(&E)");
            miExit.Click += new EventHandler(miExit_Click);

            contextMenu1.Items.Add(miShow);
            contextMenu1.Items.Add(miLockPosition);
            contextMenu1.Items.Add(new ToolStripSeparator());
            contextMenu1.Items.Add(miPresets);
            contextMenu1.Items.Add(miPresetEdit);
            contextMenu1.Items.Add(new ToolStripSeparator());
            contextMenu1.Items.Add(miAbout);
            contextMenu1.Items.Add(miPreferences);
            contextMenu1.Items.Add(new ToolStripSeparator());
            contextMenu1.Items.Add(miExit);

            // タスクトレイアイコン生成

            notifyicon1 = new NotifyIcon();
            notifyicon1.Icon = Icon.FromHandle(bmp.GetHicon());
            notifyicon1.ContextMenuStrip = contextMenu1;
            notifyicon1.MouseDoubleClick += new MouseEventHandler(notifyicon1_MouseDoubleClick);
            notifyicon1.Text = Application.ProductName;
            notifyicon1.Visible = true;

            // initial show
            if (config.visibleFlag)
            {
                // adjustPosition runs with positionMode forced to "absolute", then the stored mode
                // is put back, so the preset keeps its own mode for later saves.
                string positionMode = config.currentPreset.positionMode;
                config.currentPreset.positionMode = "absolute";
                commandPanel.adjustPosition();
                config.currentPreset.positionMode = positionMode;
                commandPanel.Show();
            }

            timer1 = new System.Windows.Forms.Timer();
            // About 33 ticks a second; each tick redraws only while the panel is visible.
            timer1.Interval = 30; // ms
            timer1.Tick += new EventHandler(timer1_Tick);
            timer1.Start();


            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // Logoff or shutdown also saves the config and presets. The panel and timer stay,
            // since another application may still cancel the logoff.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
            // SystemEvents are static, so both handlers are removed when its thread shuts down and
            // no longer keep this object referenced.
            SystemEvents.EventsThreadShutdown += new EventHandler(SystemEvents_EventsThreadShutdown);
        }

        private void miLockPosition_Click(object sender, EventArgs e)
        {
            // Only flips the flag; it is written to config.xml at the next save.
            config.lockPosition = !config.lockPosition;
        }

        private void SystemEvents_EventsThreadShutdown(object sender, EventArgs e)
        {
            SystemEvents.EventsThreadShutdown -= SystemEvents_EventsThreadShutdown;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
        }

        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            config.save();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (commandPanel.Visible)
                commandPanel.drawPerform();
        }

        private void miAbout_Click(object sender, EventArgs e)
        {
            About about = new About();
            // The context menu strip is the dialog owner; the dialog is disposed once it closes.
            about.ShowDialog(contextMenu1);
            about.Dispose();
        }

        private void miShow_Click(object sender, EventArgs e)
        {
            // Same temporary "absolute" override as at startup, so a toggle from the menu
            // repositions the panel the same way.
            string positionMode = config.currentPreset.positionMode;
            config.currentPreset.positionMode = "absolute";
            this.toggleVisible();
            config.currentPreset.positionMode = positionMode;
        }

        private void notifyicon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only double-clicks that include the left button toggle the panel.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                string positionMode = config.currentPreset.positionMode;
                config.currentPreset.positionMode = "absolute";
                this.toggleVisible();
                config.currentPreset.positionMode = positionMode;
            }
        }

        private void contextMenu1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // preset list
            miPresets.DropDownItems.Clear();

            miShow.Text = commandPanel.Visible ? "パネルを非表示" : "パネルを表示";
            miLockPosition.Checked = config.lockPosition;
            foreach (Preset p in config.presetList)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(p.name);
                // Compared by reference, so only the object that is currentPreset gets the check
                // mark.
                item.Checked = (config.currentPreset == p);
                item.Tag = p;
                item.Click += new EventHandler(miPreset_Click);
                miPresets.DropDownItems.Add(item);
            }
        }

        private void miPreset_Click(object sender, EventArgs e)
        {
            Preset preset = (Preset)((ToolStripMenuItem)sender).Tag;
            // Switches and repositions only; the new current preset reaches config.xml at the next
            // save.
            this.loadPreset(preset);
        }

        private void miPreferences_Click(object sender, EventArgs e)
        {
            Preferences pref = new Preferences();
            // Turned off while the modal dialog is open so the dialog can appear above the panel;
            // turned back on afterwards.
            commandPanel.TopMost = false;

            pref.ShowDialog(contextMenu1);

            // Settings change only on OK. setHotKey registers the new combination and save writes
            // config.xml and every preset.
            if (pref.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                MOD_KEY mod = pref.hotKey_Mod;
                Keys k = pref.hotKey_Keys;
                this.setHotKey(mod, k);
                config.opacity = pref.opacity;
                config.scale = pref.scale;
                config.horizontalLayout = pref.horizontalLayout;
                config.verticalLayout = pref.verticalLayout;
                config.save();
            }
            pref.Dispose();

            commandPanel.TopMost = true;

        }

        private void miPresetEdit_Click(object sender, EventArgs e)
        {

            PresetManager manager = new PresetManager();
            commandPanel.TopMost = false;

            manager.ShowDialog(contextMenu1);

            if (manager.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // The manager returns a cloned list of new objects, so the current preset is found
                // again by file name. If that file is gone, the first preset becomes current, or
                // null when the list is empty.
                string currentPresetFileName = config.currentPreset.fileName;
                config.presetList.Clear();
                config.presetList = manager.presetListClone;

                this.setCurrentPreset(currentPresetFileName);
                config.save();

                // Files dropped in the manager are deleted after the new list is saved. A file
                // already missing is skipped, and a delete that fails is ignored.
                foreach (string fileName in manager.disusedFiles)
                {
                    string targetPath = System.IO.Path.Combine(ConfigManager.UserAppDataPath, @"presets\" + fileName);
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            File.Delete(targetPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            manager.Dispose();
            commandPanel.TopMost = true;

            lastPressed = DateTime.Now;

        }

        private void miExit_Click(object sender, EventArgs e)
        {
            // Raises ApplicationExit, whose handler calls exit and saves the settings.
            Application.Exit();
       }

        void Main_ThreadExit(object sender, EventArgs e)
        {
            // Releases the hotkey registration when the application's thread ends.
            if (config.hotKey != null) config.hotKey.Dispose();

            notifyicon1.Icon = null;
        }

        public void toggleVisible()
        {
            // Hiding does not save; showing first and then positioning places the panel once it is
            // visible.
            if (commandPanel.Visible)
            {
                commandPanel.Hide();
            }
            else
            {
                commandPanel.Show();
                commandPanel.adjustPosition();
            }
        }

        public void hotKey_HotKeyPush(Object sender, EventArgs e)
        {
            toggleVisible();
        }

        /// <summary>
        /// Keys.None leaves the current registration in place. Otherwise the old registration is
        /// disposed before the new one is made, so at most one is active.
        /// </summary>
        public void setHotKey(MOD_KEY mod, Keys keys)
        {
            if (keys == Keys.None) return;

            if (config.hotKey != null) config.hotKey.Dispose();
            config.modkey = mod;
            config.keys = keys;
            config.hotKey = new HotKey(mod, keys);
            config.hotKey.HotKeyPush += new EventHandler(hotKey_HotKeyPush);
        }

        public void loadPreset(Preset preset)
        {
            setCurrentPreset(preset);
            // Same temporary "absolute" override used at startup, applied to the newly selected
            // preset.
            string originalPosMode = preset.positionMode;
            preset.positionMode = "absolute";
            commandPanel.adjustPosition();
            preset.positionMode = originalPosMode;
        }

        public void setCurrentPreset(Preset preset)
        {
            config.currentPreset = preset;
        }

        public void setCurrentPreset(string fileName)
        {
            // The first preset with a matching fileName wins; otherwise the first preset becomes
            // current, or null when the list is empty.
            foreach (Preset p in config.presetList)
            {
                if (p.fileName == fileName)
                {
                    config.currentPreset = p;
                    return;
                }
            }

            if (config.presetList.Count > 0)
            {
                config.currentPreset = config.presetList[0];
            }
            else
            {
                config.currentPreset = null;
            }
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Unsubscribed first so exit runs only once even if the event fires again.
            Application.ApplicationExit -= Application_ApplicationExit;
            this.exit();
        }

        private void exit()
        {
            commandPanel.Dispose();
            // Removes the tray icon while the display is open: under Mono, Application.Run ends
            // without ThreadExit, and the icon's finalizer fails the process after the display closes.
            notifyicon1.Dispose();
            // Saving comes last, after the panel, tray icon and timer are released.
            timer1.Stop();
            timer1.Dispose();
            config.save();
        }

    }
}
