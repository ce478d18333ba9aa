using System.Collections.Generic;
using System.IO;
using BraveRia;
namespace BraveRia
{
	/// <summary>
	/// MLWriter, writes <see cref="Base"/> object hierarchies to streams 
	/// in the Ml Language format
	/// </summary>
	public class WritePr0
	{
		private StreamWriter sw = null;
		private bool firstLine = false;
		private int indent = 0;
		/// <summary>
		/// Writes the given node to the given stream
		/// </summary>
		/// <param name="root">Node to write</param>
		/// <param name="sw">Stream to write node to</param>
		public void Write(Base root, StreamWriter sw)
		{
			if (root != null && sw != null) 
			{
				this.sw = sw;
				// State is reset on every call, so one writer can be reused; null root or stream
				// writes nothing.
				this.firstLine = true;
				this.indent = 0;
				ProcessNode(root);
				sw.Flush();
				this.sw = null;
			}
		}
		#region [ -- Private helper methods -- ]
		/*
		 * Will write the given node as an Ml element with sub nodes to the current stream
		 */
		private void ProcessNode(Base node)
		{
			PersistAttributes attributes = new PersistAttributes(PersistAttributes.Flag.KeepNullAttributes, false);
			node.PersistNode(attributes, null);
			WriteNodeBody(node.Tag, attributes.Attributes);
			foreach (Base idx in node) 
			{
				ProcessNode(idx);
			}
			WriteNodeEnd(node.Tag);
		}
		/*
		 * Will return true if the given string contains dodgy characters which must
		 * be escaped in Ml (for instance whitespace, "[", "]" and "=")
		 */
		private static bool ContainsDodgyChars(string stri)
		{
			char[] characters = stri.ToCharArray();
			for (int idx=0;idx<characters.Length;idx++) 
			{
				if (characters[idx] == ' ' || characters[idx] == '\t' || characters[idx] == '\r' || characters[idx] == '\n' || characters[idx] == '[' || characters[idx] == ']' || characters[idx] == '=') 
				{
					return true;
				}
			}
			return false;
		}
		/*
		 * Will escape all characters in the given string that needs to be escaped before being persisted
		 */
		private static string Prepare(string str)
		{
			if (!string.IsNullOrEmpty(str))
			{
				string retVal = str;
				if (ContainsDodgyChars(retVal)) 
				{
					// Quoting and escaping only happen when a space, tab, line break, bracket or
					// equals sign is present; a plain value is written unchanged.
					retVal = retVal.Replace("'", @"\'");
					// A trailing backslash is doubled so it cannot escape the closing quote added
					// next; e.g. a\ becomes 'a\\'.
					if (retVal.LastIndexOf('\\') == retVal.Length - 1)
					{
						retVal += '\\';
					}
					retVal = "'" + retVal + "'";
				}
				return retVal;
			}
			// Null and empty both come out as a quoted empty string, so the value still takes up a
			// token.
			return "''";
		}
		/*
		 * Will start a node element, and all pertinent "sub functions"
         * thats needed for this
		 */
		private void WriteNodeBody(string element, Dictionary<string, string> attributes)
		{
			string spaces = "";
			for (int idx = 0; idx < indent; idx++)
			{
				spaces += "  ";
			}
			indent++;
			// Only the first node starts without a line break, so the output never opens with an
			// empty line.
			if (this.firstLine) 
			{
				firstLine = false;
				sw.Write("[" + Prepare(element));
			} 
			else 
			{
				sw.Write("\r\n" + spaces + "[" + Prepare(element));
			}
			// An attribute keyed by the node's own tag is written as the node's value right after
			// the name, and the loop below skips it.
			if (attributes.ContainsKey(element))
			{
				sw.Write("=" + Prepare(attributes[element]));
			}
			foreach (KeyValuePair<string, string> idx in attributes) 
			{
				if (idx.Key != element)
				{
					sw.Write(" " + Prepare(idx.Key) + "=" + Prepare(idx.Value));
				}
			}
		}
		/*
		 * Will write the close element tag (if any) for the given element
		 */
		private void WriteNodeEnd(string element)
		{
			indent--;
			sw.Write("]");
		}
		#endregion
	}
}	
