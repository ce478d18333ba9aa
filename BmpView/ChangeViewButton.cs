/*
 * Button that, after the normal mouse-down handling, closes the shared in-place editor.
 */
using System.Windows.Forms;
using Zalvazo.CustomButton;

namespace BmpView
{
  class ChangeViewButton : CustomButton
  {
		public ChangeViewButton()
		{
		}

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown (e);
      NorvaDor.InplaceEditManager.Instance.Close(true);
    }
  }
}
