/*
 * FlatButton closes any in-place edit on mouse down. Its subclasses add only a stored page number
 * or string value.
 */
using BraveRia.Schema;
using BraveRia.Schema.SD;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using NorvaDor;

namespace RotationalView
{
    class FlatButton : Zalvazo.CustomButton.CustomButton
    {
        public FlatButton()
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Runs after the base handling, so any press on one of these buttons ends an open
            // in-place edit.
            InplaceEditManager.Instance.Close(true);
        }
    }

    class FlatButtonView : FlatButton
    {
        private int m_page;
        public int page { get { return m_page; } set { m_page = value; } }

        public FlatButtonView()
            : base()
        {
        }
    }


    class FlatButtonWithString : FlatButton
    {
        private string m_value;
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        public FlatButtonWithString()
            : base()
        {
        }


    }
}
