using System;
using System.Windows.Forms;

using RalroRo;

namespace SaiDoc
{
	/// <summary>
	/// A document over an IFile. Its File is a wrapper around that IFile: a successful Open or
	/// Save sets the title path and clears the dirty flag, New and Close clear both, and a file
	/// that throws while it is read or written counts as a failed open or save.
	/// </summary>
	public class Doc : IDoc
	{
		private readonly DocTitle m_title = new DocTitle();
		private readonly DocFile m_file;

		public Doc(IFile file)
		{
			m_file = new DocFile(file, m_title);
		}

		public ITitle Title
		{
			get { return m_title; }
		}

		public IFile File
		{
			get { return m_file; }
		}

		public void Dirty()
		{
			m_title.IsDirty = true;
		}

		public bool IsDirty
		{
			get { return m_title.IsDirty; }
		}

		public bool HasTitle
		{
			get { return m_title.HasTitle; }
		}

		public string Path
		{
			get { return m_title.Path; }
		}

		private class DocTitle : ITitle
		{
			public bool IsDirty { get; set; }

			public bool HasTitle
			{
				get { return !string.IsNullOrEmpty(Path); }
			}

			public string Path { get; set; }
		}

		private class DocFile : IFile
		{
			private readonly IFile m_inner;
			private readonly DocTitle m_title;

			public DocFile(IFile inner, DocTitle title)
			{
				m_inner = inner;
				m_title = title;
			}

			public bool New()
			{
				if (!m_inner.New())
					return false;

				Reset(null);
				return true;
			}

			public bool Open(string path)
			{
				bool opened;
				try
				{
					opened = m_inner.Open(path);
				}
				catch (Exception)
				{
					// Missing, unreadable or malformed files (a bad number throws
					// FormatException) all end as a failed open; the document is unchanged.
					opened = false;
				}

				if (opened)
					Reset(path);
				return opened;
			}

			public bool Save(string path)
			{
				bool saved;
				try
				{
					saved = m_inner.Save(path);
				}
				catch (Exception)
				{
					saved = false;
				}

				if (saved)
					Reset(path);
				return saved;
			}

			public void Print(Control control)
			{
				m_inner.Print(control);
			}

			public void Close()
			{
				m_inner.Close();
				Reset(null);
			}

			private void Reset(string path)
			{
				m_title.Path = path;
				m_title.IsDirty = false;
			}
		}
	}
}
