using System;
using System.Drawing;
using BraveRia;
using BraveRia.Schema.SD;
using TorvavoPaint;
using Zalvazo.ViewData;

namespace TorvavoEdit
{
    /// <summary>
    /// Paints an axis's bands and finds the band under a point. Band values are upper bounds in
    /// percent, ascending, and a band starts at the value of the band before it. With
    /// DividerToRight 0 % lies at the bottom of the band area, otherwise at the top.
    /// </summary>
    public static class BandedEditor
    {
        /// <summary>
        /// The band whose range holds y in the band area, or null when y lies outside it.
        /// </summary>
        public static Band BandFromY(Rectangle rectangle, Bands bands, int y, ControlAxis.EnumAxisOrientation orientation)
        {
            if (bands == null || rectangle.Height <= 0 || y < rectangle.Top || y >= rectangle.Bottom)
            {
                return null;
            }
            float percent = (orientation == ControlAxis.EnumAxisOrientation.DividerToRight) ?
                (rectangle.Bottom - y) * 100f / rectangle.Height :
                (y - rectangle.Top) * 100f / rectangle.Height;
            foreach (Base b in bands)
            {
                Band band = b as Band;
                if (band != null && percent <= band.Value)
                {
                    return band;
                }
            }
            return null;
        }

        public static void DrawData(Graphics graphics, Rectangle rectangle, int cellHeight, Brush background, Color backgroundColor,
            CommandList commandList, NodeControl template, ControlProgrammable assignment, Bands bands,
            ControlAxis.EnumAxisOrientation orientation, Brush dataBackground, Color dataColor,
            bool leftTicks, bool editing, int tickWidth, bool hot, bool fallback)
        {
            DrawData(graphics, rectangle, cellHeight, background, backgroundColor, commandList, template, assignment, bands,
                orientation, dataBackground, dataColor, leftTicks, editing, tickWidth, hot, fallback, -1);
        }

        /// <summary>
        /// Draws the bands below the cell's header row (cellHeight high, which is left alone): each
        /// band with its command's name, and its keys too when the band has room for two rows,
        /// then the dividers between the bands. Editing adds a tick strip (tickWidth wide, on the
        /// left with leftTicks) marking every 10 %, and draws the dividers thicker so they read as
        /// handles. A hot cell shows the bands on dataBackground, a cold one on a blend, and a
        /// fallback cell (bands of another shift) on a stronger blend with grey text. An
        /// axisValue of 0 to 100 draws the live value marker.
        /// </summary>
        public static void DrawData(Graphics graphics, Rectangle rectangle, int cellHeight, Brush background, Color backgroundColor,
            CommandList commandList, NodeControl template, ControlProgrammable assignment, Bands bands,
            ControlAxis.EnumAxisOrientation orientation, Brush dataBackground, Color dataColor,
            bool leftTicks, bool editing, int tickWidth, bool hot, bool fallback, int axisValue)
        {
            Rectangle area = DataRectangle(rectangle, cellHeight);
            Rectangle bandArea = area;
            graphics.DrawLine(SystemPens.WindowFrame, rectangle.Left, area.Top - 1, rectangle.Right, area.Top - 1);

            if (editing)
            {
                Rectangle tickArea = new Rectangle(area.X, area.Y, tickWidth, area.Height);
                bandArea.Width -= tickWidth;
                if (leftTicks)
                {
                    bandArea.X += tickWidth;
                }
                else
                {
                    tickArea.X = bandArea.Right;
                }
                graphics.FillRectangle(background, tickArea);
                for (uint percent = 10; percent < 100; percent += 10)
                {
                    int y = YFromPercent(area, percent, orientation);
                    int length = (percent == 50) ? tickWidth : tickWidth / 2;
                    int x = leftTicks ? tickArea.Right - length : tickArea.Left;
                    graphics.DrawLine(SystemPens.ControlDark, x, y, x + length - 1, y);
                }
            }

            Brush fill = fallback ? UIColors.WindowBlendBrush : (hot ? dataBackground : UIColors.WindowBlendBrushLess);
            Color textColor = fallback ? SystemColors.GrayText : SystemColors.WindowText;
            uint previous = 0;
            Band last = null;
            foreach (Base b in bands)
            {
                Band band = b as Band;
                if (band != null)
                {
                    int from = YFromPercent(area, previous, orientation);
                    int to = YFromPercent(area, band.Value, orientation);
                    Rectangle bandRectangle = new Rectangle(bandArea.X, Math.Min(from, to), bandArea.Width, Math.Abs(to - from));
                    graphics.FillRectangle(fill, bandRectangle);
                    DrawBandCommand(graphics, bandRectangle, cellHeight, commandList, band.Command, textColor);
                    previous = band.Value;
                    last = band;
                }
            }

            using (Pen divider = new Pen(editing ? SystemColors.ControlDarkDark : SystemColors.ControlDark, editing ? 3 : 1))
            {
                foreach (Base b in bands)
                {
                    Band band = b as Band;
                    if (band != null && band != last)
                    {
                        int y = YFromPercent(area, band.Value, orientation);
                        graphics.DrawLine(divider, bandArea.Left, y, bandArea.Right - 1, y);
                    }
                }
            }

            if (axisValue >= 0)
            {
                int y = Math.Min(Math.Max(YFromPercent(area, (uint)axisValue, orientation), area.Top), area.Bottom - 2);
                using (Pen marker = new Pen(SystemColors.Highlight, 2))
                {
                    graphics.DrawLine(marker, bandArea.Left, y, bandArea.Right - 1, y);
                }
                Point[] arrow = new Point[] {
                    new Point(bandArea.Right - 1, y - 4),
                    new Point(bandArea.Right - 1, y + 4),
                    new Point(bandArea.Right - 6, y) };
                graphics.FillPolygon(SystemBrushes.Highlight, arrow);
            }
        }

        /// <summary>
        /// The band area of a cell: everything below the header row and its separator line.
        /// </summary>
        internal static Rectangle DataRectangle(Rectangle rectangle, int cellHeight)
        {
            return new Rectangle(rectangle.X, rectangle.Y + cellHeight + 1, rectangle.Width, rectangle.Height - cellHeight - 1);
        }

        internal static int YFromPercent(Rectangle area, uint percent, ControlAxis.EnumAxisOrientation orientation)
        {
            int offset = (int)Math.Round(area.Height * percent / 100f);
            return (orientation == ControlAxis.EnumAxisOrientation.DividerToRight) ? area.Bottom - offset : area.Top + offset;
        }

        internal static int PercentFromY(Rectangle area, int y, ControlAxis.EnumAxisOrientation orientation)
        {
            int offset = (orientation == ControlAxis.EnumAxisOrientation.DividerToRight) ? area.Bottom - y : y - area.Top;
            return (int)Math.Round(offset * 100f / area.Height);
        }

        private static void DrawBandCommand(Graphics graphics, Rectangle rectangle, int cellHeight, CommandList commandList, Guid guid, Color color)
        {
            Command command = SDDataManipulation.FindCommand(commandList, guid);
            if (command != null)
            {
                Rectangle row = new Rectangle(rectangle.X + 2, rectangle.Y, rectangle.Width - 2, Math.Min(rectangle.Height, cellHeight));
                ActionCommandEditor.DrawText(graphics, row, command.Name, color);
                CommandAction action = command as CommandAction;
                if (action != null && rectangle.Height >= 2 * cellHeight)
                {
                    row.Y += cellHeight;
                    ActionCommandEditor.DrawText(graphics, row, ActionCommandEditor.KeysText(action), color);
                }
            }
        }
    }
}
