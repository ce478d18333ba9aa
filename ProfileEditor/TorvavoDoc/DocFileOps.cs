using System.Windows.Forms;

using SaiDoc;

namespace TorvavoDoc
{
	/// <summary>
	/// The New, Open, Save, Save As and Close commands of a document. Each asks to save a dirty
	/// document before it is replaced or closed, and returns false when the user cancelled or
	/// the file could not be read or written.
	/// </summary>
	public static class DocFileOps
	{
		public static bool New(IDocFileOpsParams p)
		{
			if (!SaveIfDirty(p))
				return false;

			if (!p.Doc.File.New())
				return false;

			p.OnNewDoc();
			return true;
		}

		public static bool Open(IDocFileOpsParams p)
		{
			if (!SaveIfDirty(p))
				return false;

			string path;
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				p.FileDialogSettings.BeforeShowFileOpenDialog(ofd);
				if (ofd.ShowDialog(Form.ActiveForm) != DialogResult.OK)
					return false;
				p.FileDialogSettings.AfterShowFileOpenDialog(ofd);
				path = ofd.FileName;
			}

			if (!p.Doc.File.Open(path))
			{
				p.FileOpenFailed();
				return false;
			}

			p.OnNewDoc();
			return true;
		}

		/// <summary>
		/// Saves to the document's file, or asks for one when the document is untitled.
		/// </summary>
		public static bool Save(IDocFileOpsParams p)
		{
			if (!p.Doc.Title.HasTitle)
				return SaveAs(p);

			return SaveTo(p, p.Doc.Title.Path);
		}

		public static bool SaveAs(IDocFileOpsParams p)
		{
			string path;
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				p.FileDialogSettings.BeforeShowFileSaveDialog(sfd);
				if (sfd.ShowDialog(Form.ActiveForm) != DialogResult.OK)
					return false;
				p.FileDialogSettings.AfterShowFileSaveDialog(sfd);
				path = sfd.FileName;
			}

			return SaveTo(p, path);
		}

		/// <summary>
		/// Returns false when the user cancelled closing, or chose to save and the save did not
		/// happen.
		/// </summary>
		public static bool Close(IDocFileOpsParams p)
		{
			if (!SaveIfDirty(p))
				return false;

			p.OnClosingDoc();
			p.Doc.File.Close();
			return true;
		}

		private static bool SaveTo(IDocFileOpsParams p, string path)
		{
			p.OnSavingDoc(path);
			if (p.Doc.File.Save(path))
				return true;

			p.FileSaveFailed();
			return false;
		}

		/// <summary>
		/// True when the document may be replaced: it is clean, the user chose not to save it,
		/// or it was saved.
		/// </summary>
		private static bool SaveIfDirty(IDocFileOpsParams p)
		{
			if (!p.Doc.Title.IsDirty)
				return true;

			switch (p.PromptWantSaveDirtyDoc())
			{
				case DialogResult.Yes:
					return Save(p);
				case DialogResult.No:
					return true;
				default:
					return false;
			}
		}
	}
}
