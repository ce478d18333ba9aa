/*
 * One clickable region of a page, parsed from an activesection element into a hex hid, a command
 * rectangle for its label, and static and active image pieces. HitTest and Paint read the active
 * piece's image and the font, so InitSectionPiece on both pieces and the font assignment must come
 * first; ActiveImage does both. HitTest checks a point against the opaque pixels of the active
 * image and, once a cell has been painted, against the cell area below the command rectangle.
 * HitTestRequiresRedraw turns the hit into an active or inactive draw state and reports whether a
 * repaint is needed. Paint draws the image for the state, the label and any visible ViewCell.
 */
using System;
using System.Xml;
using System.Drawing;
using Zalvazo.Exceptions;
using System.Windows.Forms;
using Pr0fileEditorForms;

namespace RotationalView
{
    class ActiveSection
    {

        /// <summary>
        /// disabled blocks hit testing and painting; active and inactive are set by
        /// HitTestRequiresRedraw; nostate is what re-enabling leaves.
        /// </summary>
        public enum State
        {
            nostate,
            active,
            inactive,
            disabled
        }

        /// <summary>
        /// Records which part matched in the most recent HitTest.
        /// </summary>
        public enum Section
        {
            none,
            header,
            cell
        }

        // all the data.
        int m_hid;
        /// <summary>
        /// Raw commandrect attributes; after parsing, only m_commandRect is read.
        /// </summary>
        int x;
        int y;
        int width;
        int height;

        Rectangle m_commandRect;
        /// <summary>
        /// The active piece's destination rectangle, and the same rectangle extended downward by
        /// the cell's height.
        /// </summary>
        Rectangle m_hitRectangle = Rectangle.Empty;
        Rectangle m_hitRectangleWithCell = Rectangle.Empty;
        Font m_font;

        SectionPiece m_staticSection;
        SectionPiece m_activeSection;
        State m_drawState;
        Section m_lastSection;
        ViewCell m_cellData;
        /// <summary>
        /// Set by Paint when it draws the cell. HitTest tests the cell rectangle only while this is
        /// true.
        /// </summary>
        bool m_cellDataPainted;
        Rectangle m_cellDataRectange;
        /// <summary>
        /// Set by HitTest when the cell reports a change; HitTestRequiresRedraw reads and clears
        /// it.
        /// </summary>
        bool m_forceRedraw;

        public int hid { get { return m_hid; } }
        public Rectangle commandRect { get { return m_commandRect; } }
        public Font font { get { return m_font; } set { m_font = value; } }
        public SectionPiece staticSection { get { return m_staticSection; } }
        public SectionPiece activeSection { get { return m_activeSection; } }

        /// <summary>
        /// Returns the taller rectangle while the cell is visible or was drawn by the last Paint,
        /// so the cell area counts as part of the section.
        /// </summary>
        public Rectangle hitRectange
        {
            get
            {
                if(m_cellData != null)
                {
                    if(m_cellDataPainted || m_cellData.Visible)
                    {
                        return m_hitRectangleWithCell;
                    }
                }
                return m_hitRectangle; 
            }
        }


        public State drawState 
        {
            get { return m_drawState; }
            set { m_drawState = value; }
        }

        public Section lastSection { get { return m_lastSection; } }
        public ViewCell cellData { get { return m_cellData; } }

        public bool cellDataVisible
        {
            get 
            {
                return (m_cellData != null && m_cellData.Visible);
            }
            // Showing the cell sizes it to the command rectangle's width and the grid body height
            // and places it directly below the command rectangle. Hiding only clears Visible.
            // Without a cell, nothing happens.
            set
            {
                if (m_cellData == null)
                {
                    return;
                }

                m_cellData.Visible = value;

                if (m_cellData.Visible)
                {
                    m_cellData.Size = new Size(m_commandRect.Width, m_cellData.Grid.BodySize.Height);
                    m_cellData.Location = new Point(m_commandRect.Left, m_commandRect.Bottom);
                }
            }
        }


        //constructor
        public ActiveSection(XmlNode activeSection)
        {
            XmlNodeList xmlChildren = activeSection.ChildNodes;

            if (activeSection.Attributes.Count == 0)
            {
                throw new GeneralException("No attributes set on activesection. Expecting 'hid'");
            }

            // hid is read as a hexadecimal attribute, unlike the decimal coordinates.
            m_hid = XmlHelpers.GetHexIntAttrib("hid", activeSection);
            if (m_hid == int.MinValue)
            {
                throw new GeneralException("No attribute 'hid' set on activesection.");
            }


            // go through all elements and parse the stuff we find.  
            foreach (XmlNode xmlChild in xmlChildren)
            {
                if (xmlChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (string.Compare(xmlChild.Name, "commandrect", true) == 0)
                {
                    x = XmlHelpers.GetIntAttrib("x", xmlChild);
                    y = XmlHelpers.GetIntAttrib("y", xmlChild);
                    width = XmlHelpers.GetIntAttrib("width", xmlChild);
                    height = XmlHelpers.GetIntAttrib("height", xmlChild);

                    // Any one missing coordinate rejects the node, and the message names the hid.
                    if (x == int.MinValue || y == int.MinValue || width == int.MinValue || height == int.MinValue)
                    {
                        throw new GeneralException("One of the attributes for commandpos is wrong or missing for hid: " + m_hid);
                    }
                    m_commandRect = new Rectangle(x, y, width, height);
                    continue;
                }

                // Without a commandrect child, m_commandRect stays Rectangle.Empty.
                if (string.Compare(xmlChild.Name, "static", true) == 0)
                {
                    m_staticSection = new SectionPiece(xmlChild);
                    continue;
                }

                if (string.Compare(xmlChild.Name, "active", true) == 0)
                {
                    m_activeSection = new SectionPiece(xmlChild);
                    continue;
                }
            }

            // use the section from active to hit test.
            m_hitRectangle = new Rectangle(m_activeSection.to, m_activeSection.size);
        }

        /// <summary>
        /// Must follow the constructor, because both rectangles are built from m_hitRectangle and
        /// m_commandRect; cellData must be non-null since its Height is read. Example: a 100x40 hit
        /// rectangle and a 60-high cell give 100x100, and the cell rectangle starts at the command
        /// rectangle's bottom edge.
        /// </summary>
        public void SetCellData(ViewCell cellData)
        {
            m_cellData = cellData;
            m_hitRectangleWithCell = new Rectangle(m_hitRectangle.Left, m_hitRectangle.Top,  m_hitRectangle.Width, m_hitRectangle.Height + m_cellData.Height);
            m_cellDataRectange = new Rectangle(m_commandRect.Left, m_commandRect.Bottom, m_commandRect.Width, m_cellData.Height);
        }

        /// <summary>
        /// Re-enabling returns to nostate, which Paint draws with the static image.
        /// </summary>
        public void Disabled(bool disable)
        {
            if (disable)
            {
                m_drawState = State.disabled;
            }
            else
            {
                m_drawState = State.nostate;
            }
        }

        /// <summary>
        /// m_lastSection and m_forceRedraw are reset first, so they describe only this call.
        /// </summary>
        public bool HitTest(Point testPoint)
        {
            bool inHitTest = true;
            m_lastSection = Section.none;
            m_forceRedraw = false;

            if (m_drawState == State.disabled)
            {
                return false;
            }

            // Converts to coordinates inside the active image: with to at (10,20), point (15,25)
            // checks pixel (5,5).
            int x = testPoint.X - m_activeSection.to.X;
            int y = testPoint.Y - m_activeSection.to.Y;

            // is it inside a rectangle ?
            if (x >= 0 && y >= 0 && x < m_activeSection.size.Width && y < m_activeSection.size.Height)
            {
                Color alpha = m_activeSection.image.GetPixel(x, y);
                // Pixels cleared by MakeTransparent in InitSectionPiece have alpha 0, so they
                // count as a miss even inside the rectangle.
                if (alpha.A != 0)
                {
                    m_lastSection = Section.header;
                }
                else
                {
                    inHitTest = false;
                }
            }
            else
            {
                inHitTest = false;
            }

            // A hit in the painted cell overrides a header miss and marks the section as cell.
            if (m_cellDataPainted && m_cellDataRectange.Contains(testPoint))
            {
                m_lastSection = Section.cell;
                if (m_cellData.MouseMoveInCell(testPoint))
                {
                    m_forceRedraw = true;
                }

                inHitTest = true;
            }

            // update position for the redraw
            if (inHitTest && m_cellData != null)
            {
                if (m_cellData.Location.X != m_commandRect.Left || m_cellData.Location.Y != m_commandRect.Bottom)
                {
                    m_cellData.Location = new Point(m_commandRect.Left, m_commandRect.Bottom);
                    m_cellData.Size = new Size(m_commandRect.Width, m_cellData.Height);
                }
            }

            return inHitTest;

        }

        /// <summary>
        /// The disabled check comes before HitTest so a disabled section is not switched to
        /// inactive. The result is true when the state flips or HitTest forced a redraw.
        /// </summary>
        public bool HitTestRequiresRedraw(Point testPoint)
        {
            if (m_drawState == State.disabled)
            {
                return false;
            }
            State inHitTest = HitTest(testPoint) ? State.active : State.inactive;
            bool redraw = false;

            if (inHitTest != m_drawState)
            {   
                m_drawState = inHitTest;
                redraw = true;
            }

            if (m_forceRedraw)
            {
                // Cleared here so a forced redraw is reported only once.
                m_forceRedraw = false;
                return true;
            }

            return redraw;
        }

        public void Paint(Graphics graphics, string commandName)
        {
            // nostate and inactive also hide the cell; disabled draws nothing at all, not even the
            // label.
            switch (m_drawState)
            {
                case State.active:
                    graphics.DrawImage(m_activeSection.image, m_activeSection.to);
                    break;
                case State.nostate:
                case State.inactive:
                    graphics.DrawImage(m_staticSection.image, m_staticSection.to);
                    cellDataVisible = false;
                    break;
                case State.disabled:
                    return;
            }

            StringFormat stringFormat = new StringFormat();
            // Text is centred only when it fits. Example: text measuring 120 in a 100-wide
            // rectangle keeps the default near alignment, so the start stays visible.
            if (TextRenderer.MeasureText(commandName, m_font).Width < m_commandRect.Width)
            {
                stringFormat.Alignment = StringAlignment.Center;
            }
            stringFormat.Trimming = StringTrimming.None;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.DisplayFormatControl | StringFormatFlags.NoWrap;


            string name = string.Empty;
            // The label is commandName for a BUTTON cell, the localized sensitivity text for
            // MOUSE, and empty when there is no cell or the type is any other value.
            if (m_cellData != null)
            {
                switch (m_cellData.cellType)
                {
                    case ViewCell.CellType.BUTTON:
                        name = commandName;
                        break;
                    case ViewCell.CellType.MOUSE:
                        name = Localize.Sensitivity;
                        break;      
                }
            }

            graphics.DrawString(name, m_font, Brushes.Black, m_commandRect, stringFormat);
            stringFormat.Dispose();

            // Reflects only the latest Paint; HitTest and hitRectange rely on it.
            m_cellDataPainted = false;
            if (cellDataVisible && m_cellData != null)
            {
                m_cellData.PaintCell(graphics);
                m_cellDataPainted = true;
            }
        }

        /// <summary>
        /// Sets the state before painting, so passing disabled here suppresses drawing.
        /// </summary>
        public void Paint(Graphics graphics, string commandName, State drawState)
        {
            m_drawState = drawState;
            Paint(graphics, commandName);
        }
    }
}
