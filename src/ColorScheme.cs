using System;
using System.Drawing;

namespace CommandMenu
{
    /// <summary>
    /// The brushes the panel is drawn with; ConfigManager.init fills the Light and Dark schemes.
    /// </summary>
    public class ColorScheme
    {
        public string name;
        public SolidBrush textColor;
        public SolidBrush panelBorder;
        public SolidBrush bgBrush;
        public SolidBrush buttonFill;
        public SolidBrush buttonBorder;
        public SolidBrush buttonHover;
        public SolidBrush buttonPush;
    }
}
