/*
 * Keeps the application's settings, color schemes and preset list in one shared instance, and
 * reads and writes them as XML under the user's roaming application data folder. init sets the
 * defaults: the font, the Ctrl+Shift+A hotkey and the light and dark schemes. load then overwrites
 * them from config.xml when that file exists. loadConfig hands the <general> element to
 * parseGeneralNode and the <presets> element to parsePresetNode, which calls loadPreset once for
 * each listed file. save does the reverse: saveConfig writes config.xml and savePreset writes one
 * file for each preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;

namespace CommandMenu
{
    public class ConfigManager
    {
        /// <summary>
        /// Created eagerly. Some methods write fields through instance and others through this, and
        /// both name the same object only when called on the instance from getInstance.
        /// </summary>
        private static ConfigManager instance = new ConfigManager();

        public bool gridSnap;
        public bool lockPosition;
        public bool visibleFlag = true;
        public bool autosaveFlag = true;
        public Preset currentPreset;
        /// <summary>
        /// Read by loadConfig from the default attribute of &lt;presets&gt;. saveConfig does not
        /// use this field; it recomputes the index from currentPreset.
        /// </summary>
        public int defaultPresetIndex;

        /// <summary>
        /// Stored rounded to two decimals by saveConfig, so 0.856 is saved as 0.86.
        /// </summary>
        public double opacity = 1.0;
        public float scale = 0.5f;

        /// <summary>
        /// Current registration object. setHotKey disposes it and makes a new one whenever the key
        /// changes.
        /// </summary>
        public HotKey hotKey;
        public MOD_KEY modkey;
        public Keys keys;

        public List<Preset> presetList = new List<Preset>();

        public Font font;

        // layout parameters
        public int canvasMargin = 20;
        public int headerHeight = 40;
        public int paddingX = 12;
        public int paddingY = 12;
        public int space = 8;
        public int menuWidth = 300;
        public int menuHeight = 60;
        /// <summary>
        /// Saved and loaded verbatim as the horizontal and vertical attributes of &lt;layout&gt;.
        /// </summary>
        public string horizontalLayout = "right";
        public string verticalLayout = "bottom";

        // colors
        public ColorScheme currentScheme;
        public ColorScheme schemeLight;
        public ColorScheme schemeDark;

        public static ConfigManager getInstance()
        {
            return instance;
        }

        public void init()
        {
            // An 18-point font in the system default font family.
            font = new Font(SystemFonts.DefaultFont.Name, 18.0f);

            // Defaults only; parseGeneralNode replaces them when config.xml has a <hotkey>
            // element.
            instance.modkey = MOD_KEY.CONTROL_SHIFT;
            instance.keys = Keys.A;

            // light theme
            schemeLight = new ColorScheme();
            schemeLight.name = "Light";
            // The four-argument FromArgb takes alpha first, so FromArgb(180, 200, 200, 200) is
            // light gray at alpha 180 of 255.
            schemeLight.textColor = new SolidBrush(Color.FromArgb(50, 50, 50));
            schemeLight.panelBorder = new SolidBrush(Color.FromArgb(180, 200, 200, 200));
            schemeLight.bgBrush = new SolidBrush(Color.FromArgb(200, 255, 255, 255));
            schemeLight.buttonFill = new SolidBrush(Color.FromArgb(220, 255, 255, 255));
            schemeLight.buttonBorder = new SolidBrush(Color.FromArgb(180, 100, 100, 100));
            schemeLight.buttonHover = new SolidBrush(Color.FromArgb(255, 230, 240, 255));
            schemeLight.buttonPush = new SolidBrush(Color.FromArgb(255, 180, 220, 255));
            instance.schemeLight = schemeLight;

            // dark theme
            schemeDark = new ColorScheme();
            schemeDark.name = "Dark";
            schemeDark.textColor = new SolidBrush(Color.LightGray);
            schemeDark.panelBorder = new SolidBrush(Color.FromArgb(40, 200, 200, 200));
            schemeDark.bgBrush = new SolidBrush(Color.FromArgb(200, 20, 20, 20));
            schemeDark.buttonFill = new SolidBrush(Color.FromArgb(220, 0, 0, 0));
            schemeDark.buttonBorder = new SolidBrush(Color.FromArgb(40, 200, 200, 200));
            schemeDark.buttonHover = new SolidBrush(Color.FromArgb(255, 60, 60, 120));
            schemeDark.buttonPush = new SolidBrush(Color.FromArgb(255, 60, 160, 120));
            instance.schemeDark = schemeDark;

            // The dark scheme is made current right after both schemes are built.
            instance.currentScheme = instance.schemeDark;

        }

        public void save()
        {
            // The config is written first, then each preset in list order. An exception while
            // saving one preset stops the presets after it from being written.
            saveConfig();
            foreach (Preset p in instance.presetList)
            {
                savePreset(p);
            }
        }

        /// <summary>
        /// A null preset means the current preset. An empty saveTo means preset.fileName, in the
        /// presets folder unless it is rooted, as loadPreset reads it. An existing file is
        /// overwritten.
        /// </summary>
        public void savePreset(Preset preset, string saveTo = "")
        {
            string fileName;
            // A null preset falls back to currentPreset. If that is also null, reading its
            // fileName throws.
            if (preset == null)
            {
                preset = currentPreset;
                fileName = currentPreset.fileName;
            }
            else
            {
                fileName = preset.fileName;
            }

            if(saveTo == "") {
                // The presets folder is created only on the default-path branch; an explicit
                // saveTo must point at an existing folder.
                if (!Directory.Exists(UserAppDataPath + @"\presets\")) Directory.CreateDirectory(UserAppDataPath + @"\presets\");
                // For example, fileName "a.xml" becomes <UserAppDataPath>\presets\a.xml, while a
                // rooted fileName is used as it is.
                saveTo = Path.IsPathRooted(fileName) ? fileName : UserAppDataPath + @"\presets\" + fileName;
            }

            // create xml doc
            // preset xml structure:
            // <?xml version="1.0" encoding="UTF-8"?>
            // <setting>
            //     <properties>
            //         <name value="..." />
            //         <position mode="..." x="0" y="0" />
            //     </properties>
            //     <buttonset>
            //         <button label="..." action="..." closeOnClick="...">
            //             <input>
            //                 <key><![CDATA[...]]></key>
            //                 <mod><![CDATA[...]]></mod>
            //             </input>
            //         </button>
            //     </buttonset>
            // </setting>

            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            XmlElement setting = xmldoc.CreateElement("setting");
            xmldoc.AppendChild(setting);

            XmlElement properties = xmldoc.CreateElement("properties");
            setting.AppendChild(properties);

            XmlElement presetName = xmldoc.CreateElement("name");
            presetName.SetAttribute("value", preset.name);
            properties.AppendChild(presetName);

            XmlElement presetPosition = xmldoc.CreateElement("position");
            presetPosition.SetAttribute("mode", preset.positionMode);
            presetPosition.SetAttribute("x", preset.x.ToString());
            presetPosition.SetAttribute("y", preset.y.ToString());
            properties.AppendChild(presetPosition);

            XmlElement buttonset = xmldoc.CreateElement("buttonset");
            setting.AppendChild(buttonset);

            foreach (CommandItem item in preset.commandList)
            {
                XmlElement button = xmldoc.CreateElement("button");
                button.SetAttribute("label", item.keyLabel);
                button.SetAttribute("action", item.action);
                // bool.ToString gives "True" or "False", which bool.Parse in loadPreset reads
                // back.
                button.SetAttribute("closeOnClick", item.closeOnClick.ToString());

                XmlElement input = xmldoc.CreateElement("input");
                XmlElement keyNode = xmldoc.CreateElement("key");
                XmlElement modNode = xmldoc.CreateElement("mod");

                // CDATA keeps the key text exactly, even characters such as < or &. fullpath,
                // workDir and arguments are not written, so loadPreset leaves them empty.
                XmlCDataSection keyContent = xmldoc.CreateCDataSection(item.keyValue);
                XmlCDataSection modContent = xmldoc.CreateCDataSection(item.keyMod);

                keyNode.AppendChild(keyContent);
                modNode.AppendChild(modContent);

                input.AppendChild(keyNode);
                input.AppendChild(modNode);

                button.AppendChild(input);
                buttonset.AppendChild(button);
            }

            // XmlDocument.Save replaces any file already at saveTo.
            xmldoc.Save(saveTo);
        }

        public void saveConfig()
        {
            // create xml doc
            // config xml structure:
            // <?xml version="1.0" encoding="UTF-8"?>
            // <config>
            //     <general>
            //         <layout horizontal="right" vertical="bottom" />
            //         <opacity value="0.9" />
            //         <scale value="0.5" />
            //         <hotkey mod="..." key="..." />
            //         <visible value="false" />
            //         <lockPosition value="false" />
            //     </general>
            //     <presets default="0">
            //         <preset src="preset_file_name.xml" />
            //     </presets>
            // </config>
            string fileName = UserAppDataPath + @"\config.xml";

            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            // general setting
            XmlElement config = xmldoc.CreateElement("config");
            xmldoc.AppendChild(config);

            XmlElement general = xmldoc.CreateElement("general");
            config.AppendChild(general);

            XmlElement layout = xmldoc.CreateElement("layout");
            layout.SetAttribute("horizontal", instance.horizontalLayout);
            layout.SetAttribute("vertical", instance.verticalLayout);
            general.AppendChild(layout);

            XmlElement opacity = xmldoc.CreateElement("opacity");
            // Both ToString here and double.Parse in parseGeneralNode use the current culture, so
            // the value reads back correctly when the culture does not change between runs.
            opacity.SetAttribute("value", Math.Round(instance.opacity, 2).ToString());
            general.AppendChild(opacity);

            XmlElement scale = xmldoc.CreateElement("scale");
            scale.SetAttribute("value", instance.scale.ToString());
            general.AppendChild(scale);

            XmlElement hotkey = xmldoc.CreateElement("hotkey");
            // Enum names such as "CONTROL_SHIFT" and "A", which Enum.Parse in parseGeneralNode
            // turns back into values.
            hotkey.SetAttribute("mod", this.modkey.ToString());
            hotkey.SetAttribute("key", this.keys.ToString());
            general.AppendChild(hotkey);

            XmlElement visible = xmldoc.CreateElement("visible");
            visible.SetAttribute("value", instance.visibleFlag.ToString());
            general.AppendChild(visible);

            XmlElement lockPosition = xmldoc.CreateElement("lockPosition");
            lockPosition.SetAttribute("value", this.lockPosition.ToString());
            general.AppendChild(lockPosition);

            // presets
            XmlElement presets = xmldoc.CreateElement("presets");
            config.AppendChild(presets);
            // -1 when currentPreset's file is not in presetList. At the next startup Main1 reacts
            // to that by adding a fresh Default preset.
            int defaultPresetIndex = this.getDefaultPresetIndex();

            presets.SetAttribute("default", defaultPresetIndex.ToString());
            foreach (Preset p in this.presetList)
            {
                XmlElement preset = xmldoc.CreateElement("preset");
                // Only the file name is listed here; each preset's content goes to its own file
                // through savePreset.
                preset.SetAttribute("src", p.fileName);
                presets.AppendChild(preset);
            }

            xmldoc.Save(fileName);
            Console.WriteLine(fileName);
        }

        public void load()
        {
            loadConfig();
        }

        public void loadConfig()
        {
            string fileName = UserAppDataPath + @"\config.xml";

            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched.
            xmldoc.XmlResolver = null;
            // With no config.xml the init defaults stay and presetList stays empty.
            if (!File.Exists(fileName)) return;
            xmldoc.Load(fileName);

            // If the file has no <config> element, config is null and the loop below throws.
            XmlElement config = (XmlElement)xmldoc.GetElementsByTagName("config").Item(0);

            // The foreach casts each child to XmlElement, so a comment or text node directly under
            // <config> throws InvalidCastException.
            foreach (XmlElement item in config.ChildNodes)
            {
                string nodeName = item.Name;
                switch (nodeName)
                {
                    case "general":
                        {
                            this.parseGeneralNode(item);
                        }
                        break;
                    case "presets":
                        {
                            // A missing default attribute gives "", and int.Parse throws
                            // FormatException.
                            this.defaultPresetIndex = int.Parse(item.GetAttribute("default"));
                            this.parsePresetNode(item);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public void parseGeneralNode(XmlElement elem)
        {
            // Unknown child elements are ignored. A missing or malformed attribute on a known one
            // makes its Parse call throw and ends the load.
            foreach (XmlElement item in elem)
            {
                string nodeName = item.Name;
                switch (nodeName)
                {
                    case "layout":
                        {
                            instance.horizontalLayout = item.GetAttribute("horizontal");
                            instance.verticalLayout = item.GetAttribute("vertical");
                        }
                        break;
                    case "opacity":
                        instance.opacity = double.Parse(item.GetAttribute("value"));
                        break;
                    case "scale":
                        instance.scale = float.Parse(item.GetAttribute("value"));
                        break;
                    case "hotkey":
                        // Enum.Parse here is case-sensitive, so the names must match what
                        // saveConfig wrote.
                        instance.modkey = (MOD_KEY)Enum.Parse(typeof(MOD_KEY), item.GetAttribute("mod"));
                        instance.keys = (Keys)Enum.Parse(typeof(Keys), item.GetAttribute("key"));
                        break;
                    case "visible":
                        this.visibleFlag = bool.Parse(item.GetAttribute("value"));
                        break;
                    case "lockPosition":
                        this.lockPosition = bool.Parse(item.GetAttribute("value"));
                        break;
                    default:
                        break;
                }
            }
        }

        public void parsePresetNode(XmlElement elem)
        {
            // Parsed again into a local that shadows the field; loadConfig has already stored the
            // same value in the field.
            int defaultPresetIndex = int.Parse(elem.GetAttribute("default"));
            List<Preset> presetList_ = new List<Preset>();
            foreach (XmlElement item in elem.ChildNodes)
            {
                string src = item.GetAttribute("src");
                // Entries without a src are skipped rather than loaded.
                if (src == "") continue;
                // loadPreset throws when the file is missing, so one bad entry aborts the whole
                // config load.
                Preset p = this.loadPreset(src);
                presetList_.Add(p);
            }
            // The list is replaced only when at least one preset loaded; otherwise the existing
            // list, empty at startup, is kept.
            if (presetList_.Count() > 0)
            {
                presetList = null;
                presetList = presetList_;
            }
            // An out-of-range index leaves currentPreset unchanged. For example, default="3" with
            // two presets selects nothing here.
            if (0 <= defaultPresetIndex && defaultPresetIndex < presetList.Count)
            {
                currentPreset = presetList[defaultPresetIndex];
            }
        }

        public Preset loadPreset(string src)
        {
            Preset preset = new Preset();
            string fileName = "";
            // Paths resolve the same way savePreset resolves them, so a preset saved under a name
            // reloads from the same place.
            if (Path.IsPathRooted(src))
            {
                fileName = src;
            }
            else
            {
                fileName = UserAppDataPath + @"\presets\" + src;
            }
            if (!File.Exists(fileName)) throw new Exception("File not found.");

            // The unresolved src is kept, so saving writes back to the same relative or rooted
            // location.
            preset.fileName = src;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.Load(fileName);
            }
            catch (Exception e)
            {
                throw e;
            }

            // A file without <properties> gives null here, and the loop throws.
            XmlElement properties = (XmlElement)xmldoc.GetElementsByTagName("properties").Item(0);
            foreach (XmlElement node in properties.ChildNodes)
            {
                // ToLower makes these element names case-insensitive, unlike the names in
                // parseGeneralNode.
                switch (node.Name.ToLower())
                {
                    case "name":
                        preset.name = node.GetAttribute("value");
                        break;
                    case "position":
                        preset.positionMode = node.GetAttribute("mode");
                        preset.x = int.Parse(node.GetAttribute("x"));
                        preset.y = int.Parse(node.GetAttribute("y"));
                        break;
                    default:
                        break;
                }
            }

            // Finds <button> elements at any depth in document order, so buttons keep the order
            // savePreset wrote them in.
            XmlNodeList buttons = xmldoc.GetElementsByTagName("button");
            foreach (XmlElement item in buttons)
            {
                CommandItem cmItem = new CommandItem();
                cmItem.keyLabel = item.GetAttribute("label");
                cmItem.action = item.GetAttribute("action");
                // bool.Parse ignores case. A missing attribute gives "" and throws.
                cmItem.closeOnClick = bool.Parse(item.GetAttribute("closeOnClick"));

                XmlNodeList childs = item.ChildNodes;
                foreach (XmlElement c in childs)
                {
                    string name = c.Name.ToLower();
                    switch (name)
                    {
                        case "input":
                            // An <input> without both <key> and <mod> leaves a null here, and
                            // reading InnerText throws.
                            XmlElement key = (XmlElement)c.GetElementsByTagName("key").Item(0);
                            XmlElement mod = (XmlElement)c.GetElementsByTagName("mod").Item(0);
                            cmItem.keyValue = key.InnerText;
                            cmItem.keyMod = mod.InnerText;
                            break;
                        default:
                            break;
                    }
                }

                preset.commandList.Add(cmItem);
            }

            return preset;

        }

        private CommandItem parseProcess(XmlElement elem, CommandItem menuItem)
        {
            foreach (XmlElement item in elem.ChildNodes)
            {
                switch (item.Name.ToLower())
                {
                    case "loc":
                        menuItem.fullpath = item.GetAttribute("value");
                        break;
                    case "workdir":
                        menuItem.workDir = item.GetAttribute("value");
                        break;
                    case "args":
                        menuItem.arguments = item.GetAttribute("value");
                        break;
                }
            }

            return menuItem;
        }

        /// <summary>
        /// Matches on fileName, not on object identity, and returns the first match. A null
        /// currentPreset throws.
        /// </summary>
        public int getDefaultPresetIndex()
        {
            for (int i = 0; i < this.presetList.Count; i++)
            {
                Preset p = this.presetList[i];
                if (p.fileName == this.currentPreset.fileName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each read builds the path again and creates the folder if it does not exist.
        /// </summary>
        public static string UserAppDataPath
        {
            get
            {
                return GetFileSystemPath(Environment.SpecialFolder.ApplicationData);
            }
        }
        private static string GetFileSystemPath(Environment.SpecialFolder folder)
        {
            // The layout is <ApplicationData>\<CompanyName>\<ProductName>, taken from the
            // application's assembly attributes.
            string path = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(folder), Application.CompanyName, Application.ProductName);
            // Serializes the exists-then-create check between threads that use this path.
            lock (typeof(Application))
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            }
            return path;
        }

    }
}
