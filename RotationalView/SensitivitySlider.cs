/*
 * A TrackBar with a localized caption label that serves one or more hids. On mouse release it
 * raises ValueUpdated once per hid with the current Value. The hid list is null until the first
 * AddHid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalvazo.Interfaces;
using System.Drawing;
using Pr0fileEditorForms;

namespace RotationalView
{
    class SensitivitySlider : TrackBar
    {
        List<int> m_hids = null;
        public int hid
        {
            get
            {
                // First added hid, or 0 when the list is empty.
                if (m_hids.Count > 0)
                {
                    return m_hids[0];
                }

                return 0;
            }
        }

        Label label;

        public SensitivitySlider(IProfileEvents events)
        {
            TabStop = false;
            TickStyle = TickStyle.None;
            Minimum = 0;

            label = new Label();
            this.label.Text = Localize.Sensitivity;
            this.label.TextAlign = ContentAlignment.BottomCenter;
            this.Controls.Add(label);
        }

        public delegate void ValueUpdatedDelegate(int hid, int value);
        public event ValueUpdatedDelegate ValueUpdated;

        /// <summary>
        /// Fires only on mouse release, so values passed while dragging are not reported.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (ValueUpdated == null)
            {
                return;
            }

            foreach(int hid in m_hids)
            {
                ValueUpdated(hid, Value);
            }
        }

        public void AddHid(int hid)
        {
            if (m_hids == null)
            {
                m_hids = new List<int>();
            }

            m_hids.Add(hid);
        }

        public bool HasHid(int hid)
        {
            return m_hids.Contains(hid);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Passes focus on to the parent, so the slider never keeps it.
            this.Parent.Focus();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Centres the label at the bottom; >> 1 halves the spare width, e.g. width 200 and
            // label 100 give x 50.
            label.Location = new Point((this.Width - label.Width) >> 1, this.Height - label.Height);
        }
    }
}
