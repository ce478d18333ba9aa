using System;
using System.Collections.Generic;
using System.Drawing;

namespace SaiPrint
{
	/// <summary>
	/// Lays out the printed profile: lines of a name and its assignment, split over as many
	/// pages as they need, with the page number at the foot of each page.
	/// </summary>
	public class Pr0fileArtist
	{
		private const float IndentWidth = 16f;

		private readonly List<Line> m_lines = new List<Line>();
		private int m_nextLine;
		private int m_page;
		private Font m_font;
		private Font m_boldFont;

		// Text is not clipped to its box: on a printer, Mono clips it to a box it has not moved
		// along with the text, which loses the lower lines of a page.
		private readonly StringFormat m_format = new StringFormat(StringFormatFlags.NoClip);

		/// <summary>
		/// Format of the page footer; {0} is the page number.
		/// </summary>
		public string PageNumberString { get; set; }

		public string MouseString { get; set; }

		public string MouseXString { get; set; }

		public string MouseYString { get; set; }

		public string DocumentName { get; set; }

		internal void AddLine(int indent, string name, string assignment, bool bold)
		{
			m_lines.Add(new Line(indent, name, assignment, bold));
		}

		internal void ClearLines()
		{
			m_lines.Clear();
		}

		internal void BeginPrint()
		{
			m_nextLine = 0;
			m_page = 0;
			m_font = new Font(FontFamily.GenericSansSerif, 10f);
			m_boldFont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
		}

		internal void EndPrint()
		{
			m_font.Dispose();
			m_boldFont.Dispose();
		}

		/// <summary>
		/// Draws the next page inside bounds and returns whether more pages follow.
		/// </summary>
		internal bool DrawPage(Graphics g, Rectangle bounds)
		{
			m_page++;
			float footerHeight = 2 * m_font.GetHeight(g);
			float bottom = bounds.Bottom - footerHeight;
			float assignmentLeft = bounds.Left + bounds.Width * 0.45f;
			float y = bounds.Top;

			while (m_nextLine < m_lines.Count)
			{
				Line line = m_lines[m_nextLine];
				Font font = line.Bold ? m_boldFont : m_font;
				float nameLeft = bounds.Left + line.Indent * IndentWidth;
				float nameWidth = (line.Assignment == null ? bounds.Right : assignmentLeft) - nameLeft;
				float assignmentWidth = bounds.Right - assignmentLeft;

				float height = Math.Max(font.GetHeight(g), g.MeasureString(line.Name, font, (int)nameWidth).Height);
				if (line.Assignment != null)
					height = Math.Max(height, g.MeasureString(line.Assignment, font, (int)assignmentWidth).Height);

				// A line that does not fit goes to the next page, unless the page is still empty.
				if (y + height > bottom && y > bounds.Top)
					break;

				g.DrawString(line.Name, font, Brushes.Black, new RectangleF(nameLeft, y, nameWidth, height), m_format);
				if (line.Assignment != null)
					g.DrawString(line.Assignment, font, Brushes.Black, new RectangleF(assignmentLeft, y, assignmentWidth, height), m_format);

				y += height;
				m_nextLine++;
			}

			if (!string.IsNullOrEmpty(PageNumberString))
			{
				string footer = string.Format(PageNumberString, m_page);
				SizeF size = g.MeasureString(footer, m_font);
				g.DrawString(footer, m_font, Brushes.Black, bounds.Left + (bounds.Width - size.Width) / 2, bounds.Bottom - size.Height);
			}

			return m_nextLine < m_lines.Count;
		}

		private class Line
		{
			public readonly int Indent;
			public readonly string Name;
			public readonly string Assignment;
			public readonly bool Bold;

			public Line(int indent, string name, string assignment, bool bold)
			{
				Indent = indent;
				Name = name ?? string.Empty;
				Assignment = assignment;
				Bold = bold;
			}
		}
	}
}
