using System.Windows.Forms;

namespace TorvavoProfileCommon
{
    /// <summary>
    /// Base of the views a device plug-in returns. The host gives each view an id, by which it
    /// can be chosen later.
    /// </summary>
    public class ViewBase : UserControl
    {
        private string m_id;

        public string Id
        {
            get { return m_id; }
        }

        public void SetId(string id)
        {
            m_id = id;
        }
    }
}
