/*
 * Finds which cell region contains the cursor. The caller sets CursorPosition and then calls
 * HitTestRectangle for each candidate rectangle. Each hit stores the cursor, token and rectangles,
 * so after several calls the last hit wins, and a miss keeps the previous values.
 */
using System;
using Zalvazo.ViewData;
using System.Windows.Forms;
using System.Drawing;

namespace RotationalView
{
    class CellHitTest : IHitTestCells
    {
        private Point m_cursorLocation;
        private Cursor m_cursor;
        private int m_token;
        private Rectangle m_hitRectangle;
        private Rectangle m_cellRectangle;

        public Point CursorPosition
        { 
            get 
            { 
                return m_cursorLocation;
            }
            set
            {
                m_cursorLocation = value;
            }
        }

        public Cursor cursorType { get { return m_cursor; } }
        public int token { get { return m_token; } }
        public Rectangle hitRectangle { get { return m_hitRectangle; } }
        public Rectangle cellRectangle { get { return m_cellRectangle; } }

        public bool HitTestRectangle(Rectangle hitRectangle, ICell cell, Rectangle cellRectangle, int token, Cursor cursor)
        {
            bool result = false;
            if (hitRectangle.Contains(m_cursorLocation))
            {
                m_cursor = cursor;
                m_token = token;
                m_hitRectangle = hitRectangle;
                m_cellRectangle = cellRectangle;
                result = true;
            }

            return result;
        }
    }
}
