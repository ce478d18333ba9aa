/*
 * Builds one page of clickable regions from an XML element. It reads the integer imageid attribute
 * and loads a shared bitmap from the resource stream named by an imageparts child. It creates a
 * font through the shared Fonts object from a font child, and makes an ActiveSection for each
 * activesection child. Only after all children are read does it cut every section's active and
 * static pieces from the bitmap and give every section the same font. A missing imageid,
 * imageparts or font node raises GeneralException.
 */
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using Zalvazo.Interfaces;
using Zalvazo.Exceptions;


namespace RotationalView
{
    class ActiveImage
    {
        /// <summary>
        /// Taken from the imageid attribute; int.MinValue from XmlHelpers is treated as absent.
        /// </summary>
        int m_pageId;
        /// <summary>
        /// Filled in document order, one entry per activesection child.
        /// </summary>
        public List<ActiveSection> activeSection;
        Fonts m_fonts;

        public int pageId { get { return m_pageId; } }

        // constructor.
        public ActiveImage(XmlNode activePage, IGetStreamData resources,Fonts fonts)
        {
            XmlNodeList xmlChildren = activePage.ChildNodes;
            activeSection = new List<ActiveSection>();
            m_fonts = fonts;

            // A node with no attributes at all gets its own message; a node with other attributes
            // but no imageid reaches the int.MinValue check below.
            if (activePage.Attributes.Count == 0)
            {
                throw new GeneralException("No attributes set on activeimage. Expecting 'imageid'");
            }

            m_pageId = XmlHelpers.GetIntAttrib("imageid", activePage);
            if (m_pageId == int.MinValue)
            {
                throw new GeneralException("No attribute 'imageid' set on activeimage.");
            }

            // go through all elements and pars the stuff we find.  
            Bitmap imageParts = null;
            Font font = null;
            // If imageparts or font appears more than once, the later child replaces the earlier
            // one.
            foreach (XmlNode xmlChild in xmlChildren)
            {
                if (xmlChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // The third argument makes the name match case-insensitive, so "ImageParts"
                // matches too.
                if (string.Compare(xmlChild.Name, "imageparts", true) == 0)
                {
                    // The element text is the resource name handed to OpenStream.
                    if (xmlChild.InnerText == string.Empty)
                    {
                        throw new GeneralException("error imageparts does not contain any text");
                    }

                    imageParts = new Bitmap(resources.OpenStream(xmlChild.InnerText));
                    if (imageParts == null)
                    {
                        throw new GeneralException("error reading imageparts 'image' from the resources");
                    }
                    continue;
                }

                if (string.Compare(xmlChild.Name, "font", true) == 0)
                {
                    // An empty font element falls back to the system default font name, but the
                    // size attribute is still required.
                    string fontName = SystemFonts.DefaultFont.Name;
                    if (xmlChild.InnerText != string.Empty)
                    {
                        fontName = xmlChild.InnerText;
                    }

                    float fontSize = XmlHelpers.GetFloatAttrib("size", xmlChild);
                    if (float.IsNaN(fontSize))
                    {
                        throw new GeneralException("No attribute 'size' set on font.");
                    }

                    // we pass the string and the fontsize here, if we do not do this
                    // we will have an high cpu load due to a memory leak in the code of .net. 
                    font = m_fonts.CreateFont(fontName, fontSize);
                    continue;
                }

                // Elements with any other name are skipped without error.
                if (string.Compare(xmlChild.Name, "activesection", true) == 0)
                {
                    // add a new section and let it initialize itself
                    ActiveSection section = new ActiveSection(xmlChild);
                    activeSection.Add(section);
                    continue;
                }
            }

            // check if img is correctly set.
            if (imageParts != null)
            {
                // Pieces are cut only after the loop, so imageparts may come before or after the
                // activesection nodes.
                foreach (ActiveSection section in activeSection)
                {
                    // A false result from either piece aborts the whole page, with its id in the
                    // message.
                    if (section.activeSection.InitSectionPiece(imageParts) == false)
                    {
                        throw new GeneralException("Page: " + m_pageId + " ,Failed to initalize a SectionPiece");
                    }

                    if (section.staticSection.InitSectionPiece(imageParts) == false)
                    {
                        throw new GeneralException("Page: " + m_pageId + " ,Failed to initalize a SectionPiece");
                    }
                }
            }
            else
            {
                throw new GeneralException("Page: " + m_pageId + " ,Missing imageparts node.");
            }

            // check of the font is set.
            if (font != null)
            {
                // Every section on the page receives the same Font instance.
                foreach (ActiveSection section in activeSection)
                {
                    section.font = font;
                }
            }
            else
            {
                throw new GeneralException("Page: " + m_pageId + " ,Missing font node.");
            }

            return;

        }
    }
}
