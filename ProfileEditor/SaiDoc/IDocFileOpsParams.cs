using System.Windows.Forms;

namespace SaiDoc
{
	/// <summary>
	/// What the document file operations need from the editor: the document, the file dialog
	/// settings, and the callbacks for prompting, failures, and the document's life cycle.
	/// </summary>
	public interface IDocFileOpsParams
	{
		IDoc Doc { get; }

		IFileDialogSettings FileDialogSettings { get; }

		bool FileOpenFailed();

		bool FileSaveFailed();

		void OnClosingDoc();

		void OnNewDoc();

		void OnSavingDoc(string path);

		DialogResult PromptWantSaveDirtyDoc();
	}
}
