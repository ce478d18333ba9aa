/*
 * Loads a schema-format text document into a tree of Base nodes and writes it back out in
 * bracketed form. Open passes the stream through Read_Pr0 into a StrictTreebuilder set up from the
 * schema, then keeps the builder's root and the encoding it detected. Save reuses that encoding
 * and hands the root to PrettyPrint. PrettyPrint walks the tree recursively, writing an indented
 * "[tag attrs" line for each saved node and closing it with "]".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

using RalroRo;
using BraveRia;
using BraveRia.StrictTreebuilder;
using BraveRia.Schema;

namespace BraveRia.Schema
{
[CLSCompliant(false)]
public class GenericSchemaReader : IFile
{
	Base m_root;
	ISchema m_schema;
	/// <summary>
	/// Save uses this until an Open succeeds, which replaces it with the detected encoding.
	/// </summary>
	Encoding m_encoding = Encoding.Unicode;

	public GenericSchemaReader(ISchema inSchema)
	{
		Schema = inSchema;
	}

	public Base						Root
	{
		get {return m_root;}
		set {m_root = value;}
	}

	public ISchema					Schema
	{
		get {return m_schema;}
		set {m_schema = value;}
	}

	public bool						New()
	{
		m_root = null;
		return true;
	}

	public bool						Open(string path)
	{
		using (FileStream input = File.Open(path, FileMode.Open, FileAccess.Read))
			return Open(input);
	}

	public bool						Open(Stream input)
	{
		bool succeeded = false;
		
		Read_Pr0 reader = new Read_Pr0();
		// Passing true turns on byte order mark detection, so CurrentEncoding read after parsing
		// reflects the file.
		StreamReader stream = new StreamReader(input, true);
		BraveRia.StrictTreebuilder.StrictTreebuilder builder = new BraveRia.StrictTreebuilder.StrictTreebuilder();
		builder.LoadSchemaProperties(m_schema);

		try
		{
			succeeded = reader.Read(stream, builder);
		}
		catch (InvalidNodeException)
		{
			succeeded = false;
		}
		catch (UnknownNodeException)
		{
			succeeded = false;					// can't be the schema, so must be some other format
		}

		// If parsing fails, the previous root and encoding are kept.
		if (succeeded)
		{
			m_encoding = stream.CurrentEncoding;
			m_root = builder.Root;
		}
		
		return succeeded;
	}

	public bool						Save(string path)
	{
		using (FileStream stream = File.Open(path, FileMode.Create))
		{
			StreamWriter output = new StreamWriter(stream, m_encoding);

			PrettyPrint writer = new PrettyPrint();
			writer.Write(output, m_root);
		}

		return true;
	}

	public virtual void				Print(Control control)
	{
	}

	public void						Close()
	{
		m_root = null;
	}
};

internal class PrettyPrint
{
	public void Write(StreamWriter sw, Base root)
	{
		// A null writer or root writes nothing; the state reset lets one instance be reused.
		if (sw != null && root != null)
		{
			output      = sw;
			firstLine   = true;
			indent      = 0;
			WriteRecord(root);
			output.Flush();
		}
	}

	static bool ContainsDodgyChars(string stri)
	{
		char[] chars = stri.ToCharArray();
		for (int i = 0; i < chars.Length; ++i)
			if (chars[i] == ' ' || chars[i] == '\t' || chars[i] == '\r' || chars[i] == '\n' || chars[i] == '[' || chars[i] == ']' ||chars[i] == '=')
				return true;

		return false;
	}

	// This converts an arbitrary character string into a single schema token
	static string Prepare(string str)
	{
		if (!String.IsNullOrEmpty(str))
		{
			string result = str;

			// (could remove this to make the output more readable, but need a way to get multi-line
			// strings to work)
			if (ContainsDodgyChars(result))
			{
				// A trailing backslash is doubled so it does not escape the closing quote, so "a
				// b\" becomes 'a b\\'.
				result = result.Replace("'", "\\'");

				// trailing backslashes can mess things up
				if (result.LastIndexOf('\\') == result.Length - 1)
					result += '\\';
 
				result = "'" + result + "'";		// enclose it in quotes
			}
		
			return result;
		}
		else
			return "''";
	}

	void WriteRecord(Base node)
	{
		// Nodes with Save false are skipped along with their whole subtree. The overload below
		// increments indent and this decrement balances it once the children are written.
		if (node.Save)
		{
			WriteRecord(node.Tag, node.GetAttributes(PersistAttributes.Flag.Permanent, false));
			
			foreach (Base child in node)
			{
				WriteRecord(child);
			}

			indent--;
			output.Write("]");
		}
	}

	void WriteRecord(string element, Dictionary<string, string> attributes)
	{
		string indent_str = "";
		for (int i = 0; i < indent; ++i)
			indent_str += "  ";
		++indent;

		if (firstLine)
		{
			firstLine = false;
			output.Write("[" + Prepare(element));
		}
		else
			output.Write("\r\n" + indent_str + "[" + Prepare(element));

		// OutputTags and InputTags both concat any string value to the tag so we do
		// that here to get more compact output
		if (attributes.ContainsKey(element))
			output.Write("=" + Prepare(attributes[element]));

		foreach (KeyValuePair<string, string> entry in attributes)
		{
			if (entry.Key != element)
				output.Write(" " + Prepare(entry.Key) + "=" + Prepare(entry.Value));
		}
	}

	/// <summary>
	/// State shared by the recursive calls during one Write.
	/// </summary>
	StreamWriter	output;
	bool			firstLine;
	int				indent;
};

}		// namespace BraveRia.Schema
