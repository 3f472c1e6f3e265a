/*
 * Holds one menu button's data: label, key and modifier strings, action kind, process fields and
 * close-on-click. savePreset never writes hotSpot, removeOnCancel or selected.
 */
using System;
using System.Drawing;

namespace CommandMenu
{
    public class CommandItem : ICloneable
    {
        public string keyLabel = "";
        public string keyMod = "";
        public string keyValue = "";
        public string action = "input";
        public string fullpath = "";    // action
        public string workDir = "";     // action
        public string arguments = "";   // action
        public bool closeOnClick = true;

        public Rectangle hotSpot;
        public bool removeOnCancel;
        public bool selected;

        public CommandItem()
        {
        }

        /// <summary>
        /// Field-by-field copy; every field is a string, bool or Rectangle struct, so a clone
        /// shares no mutable state.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }
        
    }
}
