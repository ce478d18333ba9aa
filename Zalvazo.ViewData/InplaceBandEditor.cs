/*
 * Lets the user reshape an axis's bands with the mouse on a separate Bands copy, then puts that
 * copy in place of the control's own Bands node on save. The properties and SetManager have to be
 * set before use, since painting, saving and the Enter and Escape keys all read them. Mouse down
 * finds or makes a divider and starts a drag, mouse move clamps the dragged bound between its
 * neighbours, and mouse up ends the drag. Every edit goes through Changed, whose dirty flag
 * decides whether SaveInplaceEdits writes anything, and the Bands children are kept in ascending
 * Value order, which the drag limits and the divider search rely on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BraveRia;
using BraveRia.Schema.SD;
using NorvaDor;
using TorvavoEdit;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// In-place editor laid over a banded axis cell; it edits its own copy of the bands. A left
    /// click on a band adds a divider there (the new lower band keeps the band's command) and
    /// dragging moves it, a divider can be dragged between its neighbours, and a right click on
    /// one removes it (the band above takes over its range). The last band always ends at its
    /// value. Enter saves and closes every open editor, Escape cancels them.
    /// </summary>
    public class InplaceBandEditor : Control, IInplaceEdit
    {
        private Notifications m_notifications;
        /// <summary>
        /// Set by SetManager; Enter and Escape ask it to close the open editors.
        /// </summary>
        private ICloseInplaceEdits m_inplaceManager;
        private ControlAxis.EnumAxisOrientation m_orientation;
        private Bands m_bands;
        /// <summary>
        /// The control whose Bands child is replaced on save.
        /// </summary>
        private ControlProgrammable m_editedControl;
        private NodeControl m_templateControl;
        private CommandList m_commandList;
        private bool m_leftTicks;
        private int m_tickWidth;
        /// <summary>
        /// Height of one grid row: the header strip's height, and the value DataArea is measured
        /// with.
        /// </summary>
        private int m_cellHeight;
        /// <summary>
        /// The band whose upper bound is being dragged, or null when no drag is under way.
        /// </summary>
        private Band m_dragBand = null;
        /// <summary>
        /// Set by Changed; while false, SaveInplaceEdits leaves the control's bands untouched.
        /// </summary>
        private bool m_dirty = false;

        // A divider is hit within this many pixels.
        private const int s_grip = 3;

        public InplaceBandEditor(Notifications notifications)
        {
            m_notifications = notifications;
            // UserPaint with AllPaintingInWmPaint and double buffering let OnPaint draw the whole
            // face in one pass without flicker while a divider moves; ResizeRedraw repaints on
            // every resize.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;
        }

        #region Properties
        public ControlAxis.EnumAxisOrientation Orientation
        {
            get { return m_orientation; }
            set { m_orientation = value; }
        }
        public Bands Bands
        {
            get { return m_bands; }
            set { m_bands = value; }
        }
        public ControlProgrammable EditedControl
        {
            get { return m_editedControl; }
            set { m_editedControl = value; }
        }
        public NodeControl TemplateControl
        {
            get { return m_templateControl; }
            set { m_templateControl = value; }
        }
        public CommandList Commandlist
        {
            get { return m_commandList; }
            set { m_commandList = value; }
        }
        public bool LeftTicks
        {
            get { return m_leftTicks; }
            set { m_leftTicks = value; }
        }
        public int TickWidth
        {
            get { return m_tickWidth; }
            set { m_tickWidth = value; }
        }
        public int CellHeight
        {
            get { return m_cellHeight; }
            set { m_cellHeight = value; }
        }
        #endregion

        #region IInplaceEdit Members

        /// <summary>
        /// An unchanged copy is not written back. Otherwise the copy replaces the control's bands.
        /// </summary>
        public void SaveInplaceEdits()
        {
            // True only after a divider was added, moved or removed.
            if (m_dirty)
            {
                // The old Bands node is detached before the copy is attached, so the copy takes
                // its place rather than sitting beside it.
                Base old = m_editedControl.FindChild(Bands.StaticTag);
                if (old != null)
                {
                    old.Parent = null;
                }
                m_bands.Parent = m_editedControl;
                m_notifications.CallDataChanged(m_bands);
            }
        }

        public void CloseInplaceEditor(bool cancelled)
        {
            // The cancelled flag is not read here: closing only unregisters and disposes the
            // editor, and writing back is left to SaveInplaceEdits.
            CellBase.RemoveEditor(this);
            Dispose();
        }

        public void SetManager(InplaceEditManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            m_inplaceManager = manager;
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rectangle = ClientRectangle;
            using (Brush background = new SolidBrush(BackColor))
            {
                Rectangle header = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, m_cellHeight);
                e.Graphics.FillRectangle(background, header);
                // Without a template control the header shows only the localized label.
                string name = (m_templateControl == null) ? string.Empty : m_templateControl.Name + " = ";
                ActionCommandEditor.DrawText(e.Graphics, header, name + Pr0fileEditorForms.Localize.EditBands, SystemColors.WindowText);

                if (m_bands != null)
                {
                    BandedEditor.DrawData(e.Graphics, rectangle, m_cellHeight, background, BackColor, m_commandList,
                        m_templateControl, m_editedControl, m_bands, m_orientation, SystemBrushes.Window, SystemColors.Window,
                        m_leftTicks, true, m_tickWidth, true, false);
                }
            }
            // Width - 1 and Height - 1 keep the frame's right and bottom edges inside the client
            // area.
            e.Graphics.DrawRectangle(SystemPens.Highlight, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1);
            base.OnPaint(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                // Takes focus when shown, so Enter and Escape reach this editor.
                Focus();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Without this, Return and Escape would be handled as dialog keys and never reach
            // OnKeyDown.
            return keyData == Keys.Return || keyData == Keys.Escape || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    m_inplaceManager.Close(false);
                    return;
                case Keys.Escape:
                    m_inplaceManager.Close(true);
                    return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // Presses outside DataArea, or with no bands to edit, are ignored.
            Rectangle area = DataArea;
            if (m_bands == null || !area.Contains(e.Location))
            {
                return;
            }
            List<Band> bands = BandList();
            // Looked up before the button is checked, so both buttons act on the divider within
            // s_grip pixels of the press.
            Band divider = DividerAt(bands, e.Y);

            if (e.Button == MouseButtons.Right)
            {
                if (divider != null)
                {
                    // DividerAt never returns the last band, so the top bound can never be removed
                    // this way.
                    divider.Parent = null;
                    Changed();
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (divider == null)
                {
                    // A press between dividers splits the band there and drags the new divider at
                    // once; on an existing bound this returns null and no drag starts.
                    divider = AddDivider(bands, BandedEditor.PercentFromY(area, e.Y, m_orientation));
                }
                if (divider != null)
                {
                    m_dragBand = divider;
                    // Capture keeps mouse moves coming while the pointer is outside the control,
                    // until OnMouseUp releases it.
                    Capture = true;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_dragBand != null)
            {
                List<Band> bands = BandList();
                int index = bands.IndexOf(m_dragBand);
                // The limits leave each neighbour at least one percent: with bounds 30, 60 and 100
                // and 60 dragged, it moves within 31 to 99, and the first band's bound stays at 1
                // or more. bands[index + 1] always exists because the last band is never dragged.
                int lowest = (index > 0) ? (int)bands[index - 1].Value + 1 : 1;
                int highest = (int)bands[index + 1].Value - 1;
                int percent = BandedEditor.PercentFromY(DataArea, e.Y, m_orientation);
                percent = Math.Max(lowest, Math.Min(highest, percent));
                // Only a real change marks the copy dirty and repaints, so a still mouse costs
                // nothing.
                if (m_dragBand.Value != (uint)percent)
                {
                    m_dragBand.Value = (uint)percent;
                    Changed();
                }
            }
            else if (m_bands != null)
            {
                // With no drag, the HSplit cursor shows that a divider can be grabbed under the
                // pointer.
                Cursor = (DividerAt(BandList(), e.Y) != null && DataArea.Contains(e.Location)) ? Cursors.HSplit : Cursors.Default;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button's release ends the drag.
            m_dragBand = null;
            Capture = false;
        }

        private Rectangle DataArea
        {
            get { return BandedEditor.DataRectangle(ClientRectangle, m_cellHeight); }
        }

        /// <summary>
        /// Non-Band children are skipped; the order is the child order, which AddDivider keeps
        /// ascending.
        /// </summary>
        private List<Band> BandList()
        {
            List<Band> bands = new List<Band>();
            foreach (Base b in m_bands)
            {
                Band band = b as Band;
                if (band != null)
                {
                    bands.Add(band);
                }
            }
            return bands;
        }

        /// <summary>
        /// The band whose upper bound is the divider at y; the last band's bound is no divider.
        /// </summary>
        private Band DividerAt(List<Band> bands, int y)
        {
            // Stops before the last band, and the first divider within s_grip pixels wins: a
            // divider drawn at y 50 is hit from 47 to 53.
            for (int i = 0; i < bands.Count - 1; i++)
            {
                if (Math.Abs(BandedEditor.YFromPercent(DataArea, bands[i].Value, m_orientation) - y) <= s_grip)
                {
                    return bands[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Splits the band holding percent in two at percent. A point on an existing bound adds
        /// nothing and returns null.
        /// </summary>
        private Band AddDivider(List<Band> bands, int percent)
        {
            // The bound below the current band, zero for the first, so a percent of zero or less
            // is refused.
            uint previous = 0;
            for (int i = 0; i < bands.Count; i++)
            {
                if (percent <= bands[i].Value)
                {
                    // Example: with bounds 40 and 100 and percent 25, band 40 holds it, a band of
                    // 25 with band 40's command is inserted before it, and band 40 then covers 26
                    // to 40.
                    if (percent <= previous || percent == bands[i].Value)
                    {
                        return null;
                    }
                    Band band = Band.CreateNode(null);
                    band.Value = (uint)percent;
                    band.Command = bands[i].Command;
                    band.Save = true;
                    bands.Insert(i, band);
                    // Children are appended, so all bands are put back in order.
                    bands.ForEach(delegate (Band b) { b.Parent = null; });
                    bands.ForEach(delegate (Band b) { b.Parent = m_bands; });
                    Changed();
                    return band;
                }
                previous = bands[i].Value;
            }
            // A percent above the last bound lies in no band, so nothing is added.
            return null;
        }

        private void Changed()
        {
            // Every add, move and remove ends here, so this is the one place the copy becomes
            // savable.
            m_dirty = true;
            Invalidate();
        }
    }
}
