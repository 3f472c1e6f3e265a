using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommandMenu
{
    /// <summary>
    /// The always-on-top panel: a header band to drag it by and one button per item of the current
    /// preset. It never takes activation, so the keys it sends go to the window the user works in.
    /// </summary>
    class MenuWindow : Form
    {
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private Main1 main;
        private ConfigManager config;

        private bool isPressed;
        private CommandItem pushedItem;
        private bool dragging;
        private Point dragOffset;

        public MenuWindow(Main1 main)
        {
            this.main = main;
            config = ConfigManager.getInstance();

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            DoubleBuffered = true;
            BackColor = Color.Black;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // A popup without caption is not focused by a click; under Mono on X11 it is an
                // override-redirect window, which the window manager does not focus either.
                cp.Style |= WS_POPUP;
                cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
                return cp;
            }
        }

        /// <summary>
        /// Sizes the panel to the current preset, then places it at the preset's x, y, or by the
        /// cursor on the side that horizontalLayout and verticalLayout name.
        /// </summary>
        public void adjustPosition()
        {
            Preset preset = config.currentPreset;
            layoutButtons();
            if (preset.positionMode == "cursor")
            {
                Point cursor = Cursor.Position;
                int x = config.horizontalLayout == "left" ? cursor.X - Width : cursor.X;
                int y = config.verticalLayout == "top" ? cursor.Y - Height : cursor.Y;
                Location = new Point(x, y);
            }
            else
            {
                Location = new Point(preset.x, preset.y);
            }
        }

        /// <summary>
        /// Marks the item under the cursor and whether it is pressed, then repaints.
        /// </summary>
        public void drawPerform()
        {
            layoutButtons();
            Point p = PointToClient(Cursor.Position);
            foreach (CommandItem item in config.currentPreset.commandList)
            {
                item.selected = item.hotSpot.Contains(p);
            }
            isPressed = (Control.MouseButtons & MouseButtons.Left) != 0;
            Invalidate();
        }

        /// <summary>
        /// Size, opacity and each button's hotSpot from the layout fields times scale.
        /// </summary>
        private void layoutButtons()
        {
            float scale = config.scale;
            int y = config.headerHeight;
            foreach (CommandItem item in config.currentPreset.commandList)
            {
                item.hotSpot = new Rectangle((int)(config.canvasMargin * scale), (int)(y * scale),
                    (int)(config.menuWidth * scale), (int)(config.menuHeight * scale));
                y += config.menuHeight + config.space;
            }
            Size = new Size((int)((config.canvasMargin * 2 + config.menuWidth) * scale), (int)((y - config.space + config.canvasMargin) * scale));
            if (Opacity != config.opacity) Opacity = config.opacity;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ColorScheme scheme = config.currentScheme;
            float scale = config.scale;
            Graphics g = e.Graphics;

            g.Clear(BackColor);
            g.FillRectangle(scheme.bgBrush, ClientRectangle);
            g.FillRectangle(scheme.panelBorder, 0, 0, Width, (int)(config.headerHeight * scale));
            using (Pen border = new Pen(scheme.panelBorder))
            using (Pen buttonBorder = new Pen(scheme.buttonBorder))
            using (Font font = new Font(config.font.FontFamily, config.font.Size * scale))
            {
                g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
                foreach (CommandItem item in config.currentPreset.commandList)
                {
                    Brush fill = scheme.buttonFill;
                    if (item.selected) fill = isPressed ? scheme.buttonPush : scheme.buttonHover;
                    g.FillRectangle(fill, item.hotSpot);
                    g.DrawRectangle(buttonBorder, item.hotSpot);
                    g.DrawString(item.keyLabel, font, scheme.textColor,
                        item.hotSpot.X + config.paddingX * scale, item.hotSpot.Y + config.paddingY * scale);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            pushedItem = itemAt(e.Location);
            // The header drags the panel unless its position is locked.
            dragging = pushedItem == null && e.Y < config.headerHeight * config.scale && !config.lockPosition;
            dragOffset = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging) return;
            Point cursor = Cursor.Position;
            Location = new Point(cursor.X - dragOffset.X, cursor.Y - dragOffset.Y);
            config.currentPreset.x = Left;
            config.currentPreset.y = Top;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            if (e.Button == MouseButtons.Right)
            {
                main.contextMenu1.Show(this, e.Location);
                return;
            }
            CommandItem item = itemAt(e.Location);
            if (e.Button != MouseButtons.Left || item == null || item != pushedItem) return;
            pushedItem = null;
            SendKeys.Send(item.keyMod + item.keyValue);
            if (item.closeOnClick) Hide();
        }

        private CommandItem itemAt(Point p)
        {
            foreach (CommandItem item in config.currentPreset.commandList)
            {
                if (item.hotSpot.Contains(p)) return item;
            }
            return null;
        }
    }
}
