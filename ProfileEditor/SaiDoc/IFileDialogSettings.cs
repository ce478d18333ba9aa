using System.Windows.Forms;

namespace SaiDoc
{
	/// <summary>
	/// Prepares the open and save dialogs before they are shown and reads them back after the
	/// user confirmed a file.
	/// </summary>
	public interface IFileDialogSettings
	{
		void BeforeShowFileOpenDialog(OpenFileDialog ofd);

		void AfterShowFileOpenDialog(OpenFileDialog ofd);

		void BeforeShowFileSaveDialog(SaveFileDialog sfd);

		void AfterShowFileSaveDialog(SaveFileDialog sfd);
	}
}
