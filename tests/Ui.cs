using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommandMenu.Tests
{
    /// <summary>
    /// Runs every test on one STA thread, where all the forms live, and starts the program as
    /// Program does, from a settings folder the test has laid out.
    /// </summary>
    static class Ui
    {
        private static BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                // Opens and closes the first display connection before any form, which keeps
                // Xvfb from dropping the next one.
                using (new Bitmap(1, 1)) { }
                Thread.Sleep(250);
                foreach (Action a in work.GetConsumingEnumerable()) a();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void run(Action body)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            work.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.WaitOne();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static string dataPath { get { return ConfigManager.UserAppDataPath; } }

        /// <summary>
        /// Empties the settings folder, for a start with no config.
        /// </summary>
        public static void clean()
        {
            Directory.Delete(dataPath, true);
            Directory.CreateDirectory(Path.Combine(dataPath, "presets"));
        }

        public static void writeConfig(int defaultIndex, params string[] presetFiles)
        {
            File.WriteAllText(Path.Combine(dataPath, "config.xml"), "<config><presets default=\"" + defaultIndex + "\">"
                + string.Concat(presetFiles.Select(f => "<preset src=\"" + f + "\" />")) + "</presets></config>");
        }

        /// <summary>
        /// A preset file with a button for each label, keys and closeOnClick given in turn.
        /// </summary>
        public static void writePreset(string fileName, string name, string mode, int x, int y, params object[] buttons)
        {
            string xml = "<setting><properties><name value=\"" + name + "\" /><position mode=\"" + mode + "\" x=\"" + x + "\" y=\"" + y + "\" /></properties><buttonset>";
            for (int i = 0; i < buttons.Length; i += 3)
            {
                xml += "<button label=\"" + buttons[i] + "\" action=\"input\" closeOnClick=\"" + buttons[i + 2] + "\"><input><key><![CDATA[" + buttons[i + 1] + "]]></key><mod><![CDATA[]]></mod></input></button>";
            }
            File.WriteAllText(Path.Combine(dataPath, "presets", fileName), xml + "</buttonset></setting>");
        }

        /// <summary>
        /// Starts the program on the settings folder as it is, with a fresh ConfigManager and the
        /// last start's hotkey released, runs the body, then quits through 終了 in the program's
        /// own message loop, as Program runs it.
        /// </summary>
        public static void start(Action<Main1> body)
        {
            run(() =>
            {
                ConfigManager old = ConfigManager.getInstance();
                if (old.hotKey != null) old.hotKey.Dispose();
                typeof(ConfigManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ConfigManager());
                Main1 main = new Main1();
                try
                {
                    body(main);
                }
                finally
                {
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Interval = 10;
                    timer.Tick += (s, e) => { timer.Dispose(); click(main, "終了(&E)"); };
                    timer.Start();
                    Application.Run(main);
                }
            });
        }

        public static T field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static MenuWindow panel(Main1 main)
        {
            return field<MenuWindow>(main, "commandPanel");
        }

        public static void click(Main1 main, string text)
        {
            main.contextMenu1.Items.OfType<ToolStripItem>().First(i => i.Text == text).PerformClick();
        }

        /// <summary>
        /// Pumps messages until the condition holds, or fails after a few seconds.
        /// </summary>
        public static void waitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Pumps messages for a while, for events that may or may not come.
        /// </summary>
        public static void pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void xdotool(string arguments)
        {
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Opens a dialog and acts on it from inside its modal loop; what the act throws closes
        /// the dialog and is thrown here.
        /// </summary>
        public static void dialog<T>(Action open, Action<T> act) where T : Form
        {
            Exception error = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Dispose();
                try { act(form); }
                catch (Exception x) { error = x; form.Close(); }
            };
            timer.Start();
            open();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void press(Form form, string buttonText)
        {
            form.Controls.OfType<Button>().First(b => b.Text == buttonText).PerformClick();
        }
    }
}
