/*
 * Loads a validation schema tree from an embedded resource, a file or a stream by parsing it with
 * Read_Pr0 into a StrictTreebuilder set up with the VD schema, and keeps the root as a
 * ValidNodeRecord. To validate, the caller calls Starting to clear the cursor and reset every
 * record, then walks the document with MoveToChild and ReturnToParent. StartElement and EndElement
 * are handed to the current record, so they need a prior successful MoveToChild.
 */
using System;
using System.IO;
using System.Reflection;
using BraveRia.StrictTreebuilder;
using BraveRia.Schema.VD;

namespace BraveRia.Validator {
		/// <summary>
		/// . . . . Need this to parse ODPs from sources other than the local file system.
		/// </summary>
		public class ValidatorInContext: IValidateNodes {
				//--------------  .Data  --------------
				private ValidNodeRecord		m_root;
				private ValidNodeRecord		m_cur;
				private bool			m_verbose = false;
				//--------------  .Ops  ---------------
			public ValidatorInContext(Assembly assembly, string resID) {
				// With a null assembly or no resource name ending in resID, nothing is read and
				// m_root stays null.
				if (assembly != null) {
					Stream		sStm;
					String [] saSummary = assembly.GetManifestResourceNames();
					foreach (string s in saSummary) {
						if (s.EndsWith(resID)) {
							sStm = assembly.GetManifestResourceStream(s);
							if (sStm != null) {
								using (sStm) ReadSchema(sStm);
							}
							// Only the first matching name is tried, even if its stream is null.
							break;
						}
					}
				}
			}
			public ValidatorInContext(string path) {
				ReadSchema(path);
			}
			public ValidatorInContext(Stream stream) {
				ReadSchema(stream);
			}
			public bool Verbose {
				get { return m_verbose; }
				set { m_verbose = value; }
			}
			public bool ReadSchema(string path) {
				using (FileStream fs = new FileStream(path,FileMode.Open,FileAccess.Read)) {
					StrictTreebuilder.StrictTreebuilder		tb = new StrictTreebuilder.StrictTreebuilder();
					tb.LoadSchemaProperties(BraveRia.Schema.VD.Schema.Instance);
					Read_Pr0		pr0 = new Read_Pr0();
					StreamReader	sr = new StreamReader(fs,true);
					bool			fRslt = pr0.Read(sr,tb);
					if (fRslt) {
						m_root = tb.Root as ValidNodeRecord;
					}
					else {
						return false;
					}
				}
				// A failed read keeps any root from an earlier load but returns false.
				return (m_root != null);
			}
			public bool ReadSchema(Stream stream) {
				StrictTreebuilder.StrictTreebuilder		tb = new StrictTreebuilder.StrictTreebuilder();
				tb.LoadSchemaProperties(BraveRia.Schema.VD.Schema.Instance);
				Read_Pr0		pr0 = new Read_Pr0();
				StreamReader	sr = new StreamReader(stream,true);
				bool			fRslt = pr0.Read(sr,tb);
				if (fRslt) {
					// A root that is not a ValidNodeRecord sets m_root to null and discards any
					// earlier schema.
					m_root = tb.Root as ValidNodeRecord;
				}
				return fRslt && (m_root != null);
			}
			/// <summary>
			/// Resets records depth first; non-record children are skipped along with their
			/// subtrees.
			/// </summary>
			private static void RecurseResetChild(ValidNodeRecord child) {
				if (child != null) {
					child.Reset();
					ValidNodeRecord		cvt;
					foreach (Base c in child) {
						cvt = c as ValidNodeRecord;
						if (cvt != null) {
							RecurseResetChild(cvt);
						}
					}
				}
			}
			#region IValidateNodes Members
				//------------  .IValidateNodes  ------------
			public void Starting() {
					m_cur = null;
					RecurseResetChild(m_root);
				}
			public bool MoveToChild(ParseParams pp) {
					bool		fRslt = false;
					if (pp == null) throw new ArgumentNullException("pp");
					// A null cursor means the walk is at the document top, where only the root tag
					// fits.
					if (m_cur == null) {
						if (m_root != null && m_root.Tag == pp.Tag) {
							fRslt = true;
							m_cur = m_root;
						}
					}
					else {
						ValidNodeRecord		vt;
						// The first child with a matching tag wins.
						foreach (Base c in m_cur) {
							vt = c as ValidNodeRecord;
							if (vt != null && vt.Tag == pp.Tag) {
								fRslt = true;
								m_cur = vt;
								break;
							}
						}
					}
					if (!fRslt) {
						if (pp.MsgList != null) {
							// On failure the cursor stays where it was.
							pp.MsgList.AppendError(null,(pp.Tag + " doesn't belong here"));
						}
					}
					else {
						m_cur.MovedTo();
					}
					return fRslt;
				}
			public bool StartElement(ParseParams pp) {
					return m_cur.StartElement(pp);
				}
			public bool EndElement(ParseParams pp) {
					return m_cur.EndElement(pp);
				}
			public void ReturnToParent() {
					// A parent that is not a ValidNodeRecord leaves the cursor null, so the next
					// MoveToChild matches against the root.
					m_cur = m_cur.Parent as ValidNodeRecord;
				}
			public void Finishing() {
				}
			#endregion
		}
}
