/*
 * Loads and saves a tree of nodes in a bracketed text format. Open parses the file with Read_Pr0
 * into a StrictTreebuilder that holds the schema properties. Only when parsing succeeds does it
 * keep the built root and the encoding the stream detected. Save writes that root back through
 * PrettyPrint, using the remembered encoding. PrettyPrint walks the tree depth first and writes
 * each node as "[tag", its attributes, its children, then "]".
 */
using System;
using System.IO;
using System.Text;
using BraveRia;
using BraveRia.StrictTreebuilder;
using BraveRia.Schema.SD;

namespace RalroRo
{
	public class Pr0file : IFile
	{
		private BraveRia.Base m_root;
		public BraveRia.Base Root
		{
			get	{ return m_root; }
			set	{ m_root = value; }
		}

		/// <summary>
		/// Save falls back to this when nothing has been opened; a successful Open replaces it, so
		/// saving keeps the file's encoding.
		/// </summary>
		private Encoding m_encoding = Encoding.Unicode;

		public bool New()
		{
			m_root = null;
			return true;
		}

		public bool Open( string path )
		{
			bool retval = false;

			using(FileStream fs = File.Open( path , FileMode.Open , FileAccess.Read ))
			{
				Read_Pr0 reader = new Read_Pr0();
				// true turns on byte order mark detection, so CurrentEncoding is only meaningful
				// after the read.
				StreamReader sr = new StreamReader(fs,true);
				StrictTreebuilder builder = new StrictTreebuilder();
				builder.LoadSchemaProperties( Schema.Instance );
				try
				{
					retval = reader.Read( sr , builder );
				}
				catch( InvalidNodeException )
				{
					// A schema violation becomes a false result; any other exception still
					// propagates.
					retval = false;
				}
				catch( UnknownNodeException )
				{
					retval = false;
				}
				// On failure the previous root and encoding stay unchanged.
				if( retval )
				{
					m_encoding = sr.CurrentEncoding;
					m_root = builder.Root;
				}
			}

			return retval;
		}

		public bool Save( string path )
		{
			using( FileStream fs = File.Open( path , FileMode.Create ) )
			{
				StreamWriter sw = new StreamWriter(fs,m_encoding);
				new PrettyPrint().Write(sw , m_root );
			}
			return true;
		}

		public virtual void Print( System.Windows.Forms.Control control )
		{
		}

		public void Close()
		{
			m_root = null;
		}
	}

	internal class PrettyPrint
	{
		private StreamWriter 	output;
		private bool			firstLine;
		private int				indent;

		/// <summary>
		/// These characters delimit tokens, so a value containing any of them must be quoted.
		/// </summary>
		private static bool ContainsDodgyChars( string stri )
		{
			char[]  c = stri.ToCharArray();
			for( int i = 0; i < c.Length; ++ i )
			{
				if(
						' '  == c[i] || '\t' == c[i]
					||	'\r' == c[i] || '\n' == c[i]
					||	'['  == c[i] || ']' == c[i] || '=' == c[i]
					)
				{
					return true;
				}
			}
			return false;
		}

		private static string Prepare( string str )
		{
			if( !string.IsNullOrEmpty( str ) )
			{
				string f = str;
				if( ContainsDodgyChars( f ) )
				{
					// For example, "a b\" becomes 'a b\\'; the trailing backslash is doubled so it
					// cannot escape the closing quote.
					f = f.Replace( "'" , "\\'" );
					if( f.LastIndexOf( '\\' ) == ( f.Length - 1 ) )
						f = f + '\\';
					f = '\'' + f + '\'';
				}
				return f;
			}
			// Null or empty is written as '' so the token still appears.
			return "''";
		}

		public void Write( StreamWriter sw , BraveRia.Base root )
		{
			if( (null != sw) && (null != root) )
			{
				output		= sw;
				firstLine	= true;
				indent		= 0;

				WriteRecord( root );

				output.Flush();
			}
		}

		private void WriteRecord( BraveRia.Base node )
		{
			// A node that is not saved is skipped together with all of its children.
			if(node.Save)
			{
				WriteRecord( node.Tag , node.GetAttributes( PersistAttributes.Flag.Torvavo , false ) );

				foreach(BraveRia.Base child in node)
				{
					WriteRecord( child );
				}

				// Undoes the increment made by the header overload, so each child is indented one
				// level deeper than its parent.
				--indent;

				output.Write( "]" );
			}
		}

		private void WriteRecord( string element , System.Collections.Generic.Dictionary<string,string> attributes )
		{
			string dent = "";
			for( int i = 0; i < indent; ++ i )
			{
				dent = dent + "  ";
			}

			++indent;

			if( firstLine )
			{
				firstLine = false;
				output.Write( "[" + Prepare( element ) );
			}
			else
			{
				output.Write( "\r\n" + dent + "[" + Prepare( element ) );
			}

			// An attribute keyed by the tag itself becomes the record's value, as in [name=x a=b].
			if( attributes.ContainsKey( element ) )
			{
				output.Write( "=" + Prepare( attributes[element] ) );
			}

			foreach( System.Collections.Generic.KeyValuePair<string,string> kv in attributes )
			{
				if( kv.Key != element )
				{
					output.Write( " " + Prepare(kv.Key) + "=" + Prepare(kv.Value) );
				}
			}
		}
	}
}
