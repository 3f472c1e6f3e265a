using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CommandMenu.Tests
{
    public class DialogTests
    {
        [Fact]
        public void preferencesOkAppliesAndSaves()
        {
            Ui.clean();
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                MenuWindow panel = Ui.panel(main);
                object[] opened = null;
                Ui.dialog<Preferences>(() => Ui.click(main, "環境設定"), pref =>
                {
                    opened = new object[] { pref.hotKey_Mod, pref.hotKey_Keys, pref.opacity, pref.scale, pref.horizontalLayout, pref.verticalLayout };
                    Ui.field<ComboBox>(pref, "modBox").SelectedItem = MOD_KEY.ALT_SHIFT;
                    Ui.field<ComboBox>(pref, "keyBox").SelectedItem = Keys.F2;
                    Ui.field<NumericUpDown>(pref, "opacityBox").Value = 0.8m;
                    Ui.field<NumericUpDown>(pref, "scaleBox").Value = 1.0m;
                    Ui.field<ComboBox>(pref, "horizontalBox").SelectedItem = "left";
                    Ui.field<ComboBox>(pref, "verticalBox").SelectedItem = "top";
                    Ui.press(pref, "OK");
                });
                Assert.Equal(new object[] { MOD_KEY.CONTROL_SHIFT, Keys.A, 1.0, 0.5f, "right", "bottom" }, opened);

                string xml = File.ReadAllText(Path.Combine(Ui.dataPath, "config.xml"));
                Assert.Contains("<layout horizontal=\"left\" vertical=\"top\" />", xml);
                Assert.Contains("<opacity value=\"0.8\" />", xml);
                Assert.Contains("<scale value=\"1\" />", xml);
                Assert.Contains("<hotkey mod=\"ALT_SHIFT\" key=\"F2\" />", xml);

                Ui.waitFor(() => panel.Width == 340 && panel.Opacity == 0.8);
                Ui.xdotool("key alt+shift+F2");
                Ui.waitFor(() => !panel.Visible);
                Ui.xdotool("key ctrl+shift+a");
                Ui.pump(300);
                Assert.False(panel.Visible);
            });
        }

        [Fact]
        public void preferencesWithEmptyKeyKeepTheHotKey()
        {
            Ui.clean();
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Ui.dialog<Preferences>(() => Ui.click(main, "環境設定"), pref =>
                {
                    Ui.field<ComboBox>(pref, "keyBox").SelectedIndex = 0;
                    Ui.press(pref, "OK");
                });
                Assert.Equal(Keys.A, config.keys);
                Ui.xdotool("key ctrl+shift+a");
                Ui.waitFor(() => !Ui.panel(main).Visible);
            });
        }

        /// <summary>
        /// Adds, renames and sets the mode of one preset and deletes another: config.xml, the
        /// files and the tray submenu follow, and the submenu switches to the new preset.
        /// </summary>
        [Fact]
        public void presetManagerOkReplacesThePresets()
        {
            Ui.clean();
            Ui.writePreset("a.xml", "A", "absolute", 10, 10);
            Ui.writePreset("b.xml", "B", "absolute", 10, 10);
            Ui.writeConfig(0, "a.xml", "b.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Ui.dialog<PresetManager>(() => Ui.click(main, "プリセット管理"), manager =>
                {
                    Ui.press(manager, "追加");
                    Ui.field<TextBox>(manager, "nameBox").Text = "C";
                    Ui.field<ComboBox>(manager, "modeBox").SelectedItem = "cursor";
                    Ui.field<ListBox>(manager, "presetBox").SelectedIndex = 1;
                    Ui.press(manager, "削除");
                    Ui.press(manager, "OK");
                });
                Assert.Equal(new[] { "A", "C" }, config.presetList.Select(p => p.name));
                Assert.Same(config.presetList[0], config.currentPreset);
                string added = config.presetList[1].fileName;
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(Ui.dataPath, "config.xml"));
                Assert.Equal(new[] { "a.xml", added }, doc.GetElementsByTagName("preset").Cast<XmlElement>().Select(e => e.GetAttribute("src")));
                Assert.False(File.Exists(Path.Combine(Ui.dataPath, "presets", "b.xml")));
                Assert.Contains("mode=\"cursor\"", File.ReadAllText(Path.Combine(Ui.dataPath, "presets", added)));

                ToolStripMenuItem presets = Ui.field<ToolStripMenuItem>(main, "miPresets");
                main.contextMenu1.Show(0, 0);
                main.contextMenu1.Close();
                ToolStripMenuItem[] items = presets.DropDownItems.OfType<ToolStripMenuItem>().ToArray();
                Assert.Equal(new[] { "A", "C" }, items.Select(i => i.Text));
                Assert.Equal(new[] { true, false }, items.Select(i => i.Checked));

                // Choosing the new preset shows it at its own place, whatever its mode.
                Assert.Equal(new System.Drawing.Point(10, 10), Ui.panel(main).Location);
                items[1].PerformClick();
                Assert.Equal("C", config.currentPreset.name);
                Assert.Equal(new System.Drawing.Point(0, 0), Ui.panel(main).Location);
            });
        }

        /// <summary>
        /// キャンセル leaves the presets as they were; 削除 never removes the only preset.
        /// </summary>
        [Fact]
        public void presetManagerCancelChangesNothing()
        {
            Ui.clean();
            Ui.writePreset("a.xml", "A", "absolute", 10, 10);
            Ui.writeConfig(0, "a.xml");
            Ui.start(main =>
            {
                ConfigManager config = ConfigManager.getInstance();
                Preset before = config.currentPreset;
                int left = 0;
                Ui.dialog<PresetManager>(() => Ui.click(main, "プリセット管理"), manager =>
                {
                    Ui.press(manager, "削除");
                    left = manager.presetListClone.Count;
                    Ui.field<TextBox>(manager, "nameBox").Text = "X";
                    Ui.press(manager, "キャンセル");
                });
                Assert.Equal(1, left);
                Assert.Same(before, Assert.Single(config.presetList));
                Assert.Equal("A", before.name);
                Assert.True(File.Exists(Path.Combine(Ui.dataPath, "presets", "a.xml")));
            });
        }
    }
}
