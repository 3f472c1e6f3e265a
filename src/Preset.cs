using System;
using System.Collections.Generic;
using System.IO;

namespace CommandMenu
{
    /// <summary>
    /// One set of panel buttons with its place, stored in its own XML file under presets.
    /// </summary>
    public class Preset : ICloneable
    {
        public string name = "";
        public string fileName = "";
        public string positionMode = "absolute";
        public int x;
        public int y;
        public List<CommandItem> commandList = new List<CommandItem>();

        /// <summary>
        /// A file name that no preset in the list uses and no file in the presets folder has yet,
        /// so a file that is about to be deleted as disused is not reused.
        /// </summary>
        public static string generateFileName(List<Preset> presetList)
        {
            for (int i = 1; ; i++)
            {
                string fileName = "preset" + i + ".xml";
                if (!presetList.Exists(p => p.fileName == fileName)
                    && !File.Exists(ConfigManager.UserAppDataPath + @"\presets\" + fileName))
                {
                    return fileName;
                }
            }
        }

        /// <summary>
        /// The buttons are cloned too, so the clone can be edited without touching this preset.
        /// </summary>
        public Object Clone()
        {
            Preset preset = (Preset)MemberwiseClone();
            preset.commandList = commandList.ConvertAll(item => (CommandItem)item.Clone());
            return preset;
        }
    }
}
