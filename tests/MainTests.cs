using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace CommandMenu.Tests
{
    public class MainTests
    {
        [Fact]
        public void hotKeyTogglesPanel()
        {
            Ui.clean();
            Ui.start(main =>
            {
                MenuWindow panel = Ui.panel(main);
                Assert.True(panel.Visible);
                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => !panel.Visible);
                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => panel.Visible);
            });
        }

        [Fact]
        public void buttonClickSendsKeysAndClosesOnClick()
        {
            Ui.clean();
            Ui.writePreset("keys.xml", "Keys", "absolute", 100, 100, "stay", "abc", false, "close", "xyz", true);
            Ui.writeConfig(0, "keys.xml");
            Ui.start(main =>
            {
                MenuWindow panel = Ui.panel(main);
                Form target = new Form();
                TextBox box = new TextBox();
                target.Controls.Add(box);
                target.StartPosition = FormStartPosition.Manual;
                target.Location = new Point(600, 500);
                target.Show();
                target.Activate();
                box.Focus();
                Ui.waitFor(() => box.Focused);
                // Mono may still hold Ctrl and Shift of an earlier hotkey as pressed: one press
                // and release of each in the focused form clears them.
                Ui.xdotool("key ctrl shift");

                Ui.waitFor(() => panel.Visible);
                clickItem(panel, 0);
                Ui.waitFor(() => box.Text == "abc");
                Assert.True(panel.Visible);

                clickItem(panel, 1);
                Ui.waitFor(() => box.Text == "abcxyz");
                Ui.waitFor(() => !panel.Visible);
                target.Dispose();
            });
        }

        private static void clickItem(MenuWindow panel, int index)
        {
            Rectangle r = ConfigManager.getInstance().currentPreset.commandList[index].hotSpot;
            Point p = panel.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
            Ui.xdotool("mousemove " + p.X + " " + p.Y);
            Ui.pump(100);
            Ui.xdotool("click 1");
        }

        /// <summary>
        /// The tray shows a "cursor" preset at its stored place; the hotkey shows it by the cursor,
        /// on the side the layout names.
        /// </summary>
        [Fact]
        public void placementAbsoluteAndCursor()
        {
            Ui.clean();
            Ui.writePreset("cursor.xml", "Cursor", "cursor", 50, 60, "a", "a", true);
            Ui.writeConfig(0, "cursor.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                MenuWindow panel = Ui.panel(main);
                Ui.waitFor(() => panel.Visible);
                Assert.Equal(new Point(50, 60), panel.Location);
                Ui.click(main, "表示する");
                Assert.False(panel.Visible);

                Ui.xdotool("mousemove 500 400");
                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => panel.Visible);
                Assert.Equal(new Point(500, 400), panel.Location);

                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => !panel.Visible);
                config.horizontalLayout = "left";
                config.verticalLayout = "top";
                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => panel.Visible);
                Assert.Equal(new Point(500 - panel.Width, 400 - panel.Height), panel.Location);

                Ui.click(main, "表示する");
                Ui.click(main, "表示する");
                Assert.Equal(new Point(50, 60), panel.Location);
                Assert.Equal("cursor", config.currentPreset.positionMode);
            });
        }

        [Fact]
        public void dragIsStoredInPresetUnlessLocked()
        {
            Ui.clean();
            Ui.writePreset("drag.xml", "Drag", "absolute", 100, 100);
            Ui.writeConfig(0, "drag.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                MenuWindow panel = Ui.panel(main);
                Ui.waitFor(() => panel.Visible);
                drag(110, 105, 210, 155);
                Ui.waitFor(() => config.currentPreset.x == 200 && config.currentPreset.y == 150);
                Assert.Equal(new Point(200, 150), panel.Location);

                Ui.click(main, "位置をロック");
                Assert.True(config.lockPosition);
                drag(210, 155, 310, 255);
                Ui.pump(300);
                Assert.Equal(200, config.currentPreset.x);
                Assert.Equal(new Point(200, 150), panel.Location);
            });
        }

        private static void drag(int fromX, int fromY, int toX, int toY)
        {
            Ui.xdotool("mousemove " + fromX + " " + fromY);
            Ui.pump(100);
            Ui.xdotool("mousedown 1");
            Ui.pump(100);
            Ui.xdotool("mousemove " + toX + " " + toY);
            Ui.pump(100);
            Ui.xdotool("mouseup 1");
            Ui.pump(100);
        }

        /// <summary>
        /// 終了 saves config.xml and every preset, and the next start reads them back.
        /// </summary>
        [Fact]
        public void exitSavesAndNextStartLoads()
        {
            Ui.clean();
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                config.opacity = 0.876;
                config.scale = 1.0f;
                config.horizontalLayout = "left";
                config.verticalLayout = "top";
                config.lockPosition = true;
                config.visibleFlag = false;
                Preset p = config.currentPreset;
                p.positionMode = "cursor";
                p.x = 30;
                p.y = 40;
                CommandItem item = new CommandItem();
                item.keyLabel = "a<&b";
                item.keyMod = "^";
                item.keyValue = "{+}x";
                item.closeOnClick = false;
                p.commandList.Add(item);
            });
            Assert.Contains("<opacity value=\"0.88\" />", File.ReadAllText(Path.Combine(Ui.dataPath, "config.xml")));
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Assert.Equal(0.88, config.opacity);
                Assert.Equal(1.0f, config.scale);
                Assert.Equal("left", config.horizontalLayout);
                Assert.Equal("top", config.verticalLayout);
                Assert.True(config.lockPosition);
                Assert.False(Ui.panel(main).Visible);
                Assert.Equal(MOD_KEY.CONTROL_SHIFT, config.modkey);
                Assert.Equal(Keys.A, config.keys);
                Preset p = Assert.Single(config.presetList);
                Assert.Same(p, config.currentPreset);
                Assert.Equal(new object[] { "Default", "cursor", 30, 40 }, new object[] { p.name, p.positionMode, p.x, p.y });
                CommandItem item = Assert.Single(p.commandList);
                Assert.Equal(new object[] { "a<&b", "^", "{+}x", false }, new object[] { item.keyLabel, item.keyMod, item.keyValue, item.closeOnClick });

                // A logoff saves at once, and the program still works if it is cancelled.
                config.opacity = 0.5;
                typeof(Main1).GetMethod("SystemEvents_SessionEnding", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(main, new object[] { null, new SessionEndingEventArgs(SessionEndReasons.Logoff) });
                Assert.Contains("<opacity value=\"0.5\" />", File.ReadAllText(Path.Combine(Ui.dataPath, "config.xml")));
                Ui.click(main, "表示する");
                Assert.True(Ui.panel(main).Visible);
            });

            // A preset listed by its full path is written back to that path.
            Ui.writePreset("full.xml", "Full", "absolute", 10, 10);
            string full = Path.Combine(Ui.dataPath, "full.xml");
            File.Move(Path.Combine(Ui.dataPath, "presets", "full.xml"), full);
            Ui.writeConfig(0, full);
            Ui.start(main => ConfigManager.getInstance().currentPreset.x = 70);
            Assert.Contains("x=\"70\"", File.ReadAllText(full));
        }

        [Fact]
        public void startUpWithNoConfigOrNoUsableDefault()
        {
            // No config: a Default preset is made, shown, and both files are written.
            Ui.clean();
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Assert.Equal("Default", Assert.Single(config.presetList).name);
                Assert.True(File.Exists(Path.Combine(Ui.dataPath, "config.xml")));
                Assert.True(File.Exists(Path.Combine(Ui.dataPath, "presets", config.currentPreset.fileName)));
                Assert.True(Ui.panel(main).Visible);
            });

            // A default index past the end falls back to the first preset.
            Ui.clean();
            Ui.writePreset("one.xml", "One", "absolute", 0, 0);
            Ui.writePreset("two.xml", "Two", "absolute", 0, 0);
            Ui.writeConfig(5, "one.xml", "two.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Assert.Equal(2, config.presetList.Count);
                Assert.Equal("One", config.currentPreset.name);
            });

            // A negative default adds a Default preset beside the others, with a file name of its own.
            Ui.writeConfig(-1, "one.xml", "two.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Assert.Equal(new[] { "One", "Two", "Default" }, config.presetList.Select(p => p.name));
                Assert.Same(config.presetList[2], config.currentPreset);
                Assert.Equal(3, config.presetList.Select(p => p.fileName).Distinct().Count());
            });
        }
    }
}
