/*
 * Reads typed values from XML attributes and inner text: numbers, anchors, padding, points,
 * rectangles, font styles, fonts and colours. The numeric attribute readers return a sentinel when
 * an attribute is missing or empty, and throw on malformed text. The inner-text readers split on
 * commas, and the enum readers ignore words they do not recognise.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;


namespace RotationalView
{
    class XmlHelpers
    {
        /// <summary>
        /// Returns int.MinValue when the attribute is missing or empty. Malformed text makes
        /// Int32.Parse throw.
        /// </summary>
        public static int GetIntAttrib(string attribName, XmlNode node)
        {
            int attribVal = int.MinValue;
            string val = GetAttrib(attribName, node);
            
            if (!string.IsNullOrEmpty(val))
                attribVal = Int32.Parse(val);
            
            return attribVal;
        }
        /// <summary>
        /// Reads base-16 text, such as "1F" giving 31. Convert.ToInt32 with base 16 also accepts a
        /// leading 0x.
        /// </summary>
        public static int GetHexIntAttrib(string attribName, XmlNode node)
        {
            int attribVal = int.MinValue;
            string val = GetAttrib(attribName, node);

            if (!string.IsNullOrEmpty(val))
                attribVal = Convert.ToInt32(val, 16);

            return attribVal;
        }
        /// <summary>
        /// Returns float.NaN when the attribute is absent. float.Parse uses the current culture's
        /// decimal separator.
        /// </summary>
        public static float GetFloatAttrib(string attribName, XmlNode node)
        {
            float attribVal = float.NaN;
            string val = GetAttrib(attribName, node);

            if (!string.IsNullOrEmpty(val))
                attribVal = float.Parse(val);

            return attribVal;
        }

        /// <summary>
        /// Matches names without regard to case and takes the first match. Returns an empty string
        /// when there is none. XmlNode.Attributes is null for nodes other than elements, so node
        /// must be an element.
        /// </summary>
        public static string GetAttrib(string attribName, XmlNode node)
        {
            string attribVal = string.Empty;

            foreach (XmlAttribute att in node.Attributes)
            {
                if (string.Compare(att.Name, attribName, true) == 0)
                {
                    attribVal = att.Value;
                    break;
                }
            }
            return attribVal;
        }

        public static AnchorStyles ReadAnchorNode(XmlNode node)
        {
            // Each token is lowercased and compared exactly, so a token with spaces, such as "
            // top", is ignored.
            string[] nodestrings = node.InnerText.Split(',');
            AnchorStyles at = AnchorStyles.None;

            foreach (string s in nodestrings)
            {
                switch (s.ToLower())
                {
                    case "left": at |= AnchorStyles.Left; break;
                    case "right": at |= AnchorStyles.Right; break;
                    case "top": at |= AnchorStyles.Top; break;
                    case "bottom": at |= AnchorStyles.Bottom; break;
                }
            }

            return at;
        }

        /// <summary>
        /// A single value applies to all four sides. Otherwise the order is left, top, right,
        /// bottom, and missing sides stay 0. For example, "1,2" gives left 1, top 2, right 0,
        /// bottom 0. Empty text splits into one empty token, which Int32.Parse rejects.
        /// </summary>
        public static Padding ReadPadding(XmlNode node)
        {
            string[] nodestrings = node.InnerText.Split(',');
            int l=0, r=0, t=0, b=0;
              
            if(nodestrings.Length == 1)
            {
                int v = Int32.Parse(nodestrings[0]);
                b=v;
                t=v;
                r=v;
                l=v;
            }
            else
            {
                l = Int32.Parse(nodestrings[0]);
                if(nodestrings.Length >= 2)
                    t = Int32.Parse(nodestrings[1]);
                if(nodestrings.Length >= 3)
                    r = Int32.Parse(nodestrings[2]);
                if(nodestrings.Length >= 4)
                    b = Int32.Parse(nodestrings[3]);
            }

            return new Padding(l, t, r, b);
        }

        /// <summary>
        /// Both x and y attributes are required, since the indexer returns null for a missing one.
        /// </summary>
        public static Point ReadPoint(XmlNode node)
        {
            return new Point(
             Convert.ToInt32(node.Attributes["x"].Value),
             Convert.ToInt32(node.Attributes["y"].Value));
        }

        /// <summary>
        /// Returns Rectangle.Empty unless there are at least four comma-separated values. Any
        /// values past the fourth are ignored.
        /// </summary>
        public static Rectangle ReadRectangle(XmlNode node)
        {
            string[] nodestrings = node.InnerText.Split(',');
            Rectangle rect = Rectangle.Empty;

            if(nodestrings.Length >= 4)
            {
                int l = 0, t = 0, r = 0, b = 0;

                l = Int32.Parse(nodestrings[0]);
                t = Int32.Parse(nodestrings[1]);
                r = Int32.Parse(nodestrings[2]);
                b = Int32.Parse(nodestrings[3]);
                
                rect = new Rectangle(l, t, r, b);
            }

            return rect;
        }


        public static FontStyle ReadFontStyle(XmlNode node)
        {
            string[] nodestrings = node.InnerText.Split(',');
            FontStyle style = FontStyle.Regular;

            if (nodestrings.Length > 0)
            {
                foreach (string s in nodestrings)
                {
                    switch (s.ToLower())
                    {
                        case "bold": style |= FontStyle.Bold; break;
                        case "italic": style |= FontStyle.Italic; break;
                        // Regular is zero, so OR-ing it changes nothing. Regular is returned only
                        // when no other style word matches.
                        case "regular": style |= FontStyle.Regular; break;
                        case "underline": style |= FontStyle.Underline; break;
                        case "strikeout": style |= FontStyle.Strikeout; break;
                    }
                }
            }
            return style;
        }

        /// <summary>
        /// The size attribute is required and parsed with the current culture.
        /// </summary>
        public static Font ReadFont(XmlNode node, Fonts fonts, FontStyle style)
        {
            Font newFont = SystemFonts.DefaultFont;

            string fontName = node.InnerText;
            float fontSize = float.Parse(node.Attributes["size"].Value);

            Font baseFont = fonts.CreateFont(fontName, fontSize);

            // A non-regular style is applied on top of the base font. If the base font is null,
            // the default font is returned whatever the style.
            if (baseFont != null && style != FontStyle.Regular)
                baseFont = new Font(baseFont, style);

            if (baseFont != null)
                newFont = baseFont;
            return newFont;
        }

        /// <summary>
        /// Falls back to Transparent when the text does not parse. Text shorter than ten characters
        /// gets full alpha, so "0xFF0000" (eight characters) gives a=255, r=255, g=0, b=0. A full
        /// "0x" followed by eight digits keeps its top byte as alpha.
        /// </summary>
        public static Color ReadColorCode(XmlNode node)
        {
            Color newColour = Color.Transparent;

            int colCode;
            string colourText = node.InnerText;
            
            if (StringToInt(colourText, out colCode))
            {
                int a = (colCode >> 24) & 0xFF;
                int r = (colCode >> 16) & 0xFF;
                int g = (colCode >> 8) & 0xFF;
                int b = colCode & 0xFF;

                if ( colourText.Length < 10)
                {
                    a = 255;
                }

                newColour = Color.FromArgb(a, r, g, b);
            }
            

            return newColour;
        }

        /// <summary>
        /// Text with a 0x prefix is built one hex digit at a time and always reports success.
        /// Characters that are not hex digits are skipped, and digits past the eighth shift out the
        /// high bits. For example, "0x1A" gives 1, then 1*16+10 = 26. Other text goes to
        /// int.TryParse.
        /// </summary>
        private static bool StringToInt(string inputString, out int value)
        {
            value = 0;
            
            int chVal;
            bool parsed = false;

            if (inputString.StartsWith("0x",StringComparison.CurrentCultureIgnoreCase))
            {
                for (int i = 2; i < inputString.Length; i++)
                {
                    // 48 to 57 are the codes of '0' to '9', and 65 to 70 are 'A' to 'F'.
                    // Upper-casing first lets lowercase digits match the second range.
                    chVal = inputString.ToUpper()[i];
                    if ((chVal > 47)	//is number
                        && (chVal < 58))
                    {
                        value = value << 4;
                        value += chVal - 48;
                    }
                    if ((chVal > 64)    //is uppercase hex character
                        && (chVal < 71))
                    {
                        value = value << 4;
                        value += chVal - 55;
                    }
                }

                parsed = true;
            }
            else
            {
                parsed = int.TryParse(inputString, out value);
            }

            return parsed;
        }


    }

}
