using System;
using Zalvazo.Interfaces;
using System.IO;
using System.Xml;
using System.Drawing.Text;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RotationalView
{
    /// <summary>
    /// Holds fonts loaded from embedded resources so layouts can name fonts that are not installed.
    /// </summary>
    class Fonts
    {
        PrivateFontCollection m_fonts; // better collection in case you need more than one font

        public Fonts()
        {
            m_fonts = new PrivateFontCollection();
        }

        public void XmlReadFonts(XmlDocument xmlDoc,IGetStreamData resources)
        {
            XmlNodeList xmlEmbeddedfonts = xmlDoc.GetElementsByTagName("embeddedfont");

            if (xmlEmbeddedfonts != null && xmlEmbeddedfonts.Count > 0)
            {
                for (int i = 0; i < xmlEmbeddedfonts.Count; i++)
                {
                    // open the font.
                    //  and copy the font into unmanaged memory so the GC does not try to move it.
                    using (Stream s = resources.OpenStream(xmlEmbeddedfonts[i].InnerText))
                    if (s != null)
                    {
                        // Reads the whole stream in one call and assumes the stream reports its
                        // length.
                        byte[] fontData = new byte[s.Length];
                        s.Read(fontData, 0, (int)s.Length);
                        // The copy is never freed: the collection reads it for as long as it lives.
                        IntPtr fd = Marshal.AllocCoTaskMem(fontData.Length);
                        Marshal.Copy(fontData, 0, fd, fontData.Length);
                        m_fonts.AddMemoryFont(fd, fontData.Length);
                    }
                }
            }
        }

        public Font CreateFont(string fontName, float fontSize)
        {
            bool foundFont = false;
            Font font = null;

            FontFamily[] ff = m_fonts.Families;

            foreach (FontFamily f in ff)
            {
                // Names match ignoring case and surrounding spaces; a name not found here is
                // passed to the system font lookup.
                if (fontName.ToLower().Trim().Equals(f.Name.ToLower().Trim()))
                {
                    font = new Font(f, fontSize);
                    foundFont = true;
                    break;
                }
            }

            if (!foundFont)
            {
                font = new Font(fontName, fontSize);
            }

            return font;
        }
    }
}
