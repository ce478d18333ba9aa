/*
 * One image piece read from from, to and size children. from is the top-left of its area in a
 * shared bitmap, to is where it is drawn and hit tested, and size is its extent. The constructor
 * only parses. InitSectionPiece later copies the area out and makes one colour transparent, so
 * image stays null until it runs.
 */
using System.Xml;
using System.Drawing;
using Zalvazo.Exceptions;

namespace RotationalView
{
    class SectionPiece
    {
        // all the data.
        Point m_from = Point.Empty;
        Point m_to = Point.Empty;
        Size m_size = Size.Empty;
        /// <summary>
        /// These flags record which children appeared, because Point.Empty and Size.Empty are valid
        /// parsed values and cannot signal absence.
        /// </summary>
        bool m_from_set = false;
        bool m_to_set = false;
        bool m_size_set = false;
        Bitmap m_section;
        Color m_alphaColour;

        // constructor.
        public SectionPiece(XmlNode sectionPiece)
        {
            int x, y, width, height;

            XmlNodeList xmlChildren = sectionPiece.ChildNodes;

            // go through all elements and pars the stuff we find.  
            foreach (XmlNode xmlChild in xmlChildren)
            {
                if (xmlChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Names match case-insensitively; a repeated child overwrites the earlier value.
                if (string.Compare(xmlChild.Name, "to", true) == 0)
                {
                    x = XmlHelpers.GetIntAttrib("x", xmlChild);
                    y = XmlHelpers.GetIntAttrib("y", xmlChild);

                    if (x == int.MinValue || y == int.MinValue)
                    {
                        throw new GeneralException("One of the attributes for the 'to' node is wrong or missing");
                    }
                    m_to = new Point(x, y);
                    m_to_set = true;

                    continue;
                }

                if (string.Compare(xmlChild.Name, "from", true) == 0)
                {
                    x = XmlHelpers.GetIntAttrib("x", xmlChild);
                    y = XmlHelpers.GetIntAttrib("y", xmlChild);

                    if (x == int.MinValue || y == int.MinValue)
                    {
                        throw new GeneralException("One of the attributes for the 'from' node is wrong or missing");
                    }
                    m_from = new Point(x, y);
                    m_from_set = true;

                    continue;
                }

                if (string.Compare(xmlChild.Name, "size", true) == 0)
                {
                    width = XmlHelpers.GetIntAttrib("width", xmlChild);
                    height = XmlHelpers.GetIntAttrib("height", xmlChild);

                    if (width == int.MinValue || height == int.MinValue)
                    {
                        throw new GeneralException("One of the attributes for the 'size' node is wrong or missing");
                    }
                    m_size = new Size(width, height);
                    m_size_set = true;

                    continue;
                }
            }

            // All three children are required, in any order.
            if (!m_size_set || !m_from_set || !m_to_set)
            {
                throw new GeneralException("One of the nodes (size, from, to) is missing for section piece node (active,static).");
            }
        }

        /// <summary>
        /// Example: from (0,40) and size (30,20) copy the pixels x 0-29, y 40-59. The colour key is
        /// read from pixel (0,0) of the whole bitmap, not of the piece, so all pieces cut from one
        /// bitmap share it.
        /// </summary>
        public bool InitSectionPiece(Bitmap image)
        {
            m_section = image.Clone(new Rectangle(m_from, m_size), image.PixelFormat);
            m_alphaColour = image.GetPixel(0, 0);
            m_section.MakeTransparent(m_alphaColour);
            return true;
        }

        // access methods.
        public Point to { get { return m_to; } }
        public Size size { get { return m_size; } }
        public Bitmap image { get { return m_section; } }
        public Color alphaColour { get { return m_alphaColour; } }

    }
}
