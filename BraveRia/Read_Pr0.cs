/*
 * Parses a stream of bracketed elements such as [tag key=value [child]] with a recursive-descent
 * parser and reports them as events to an IElementHandler. NextChar feeds one character at a time
 * into ch, NextToken turns those characters into tokens, and Start, Elements, Element,
 * XMLAttributes and XmlAttribute follow the grammar, consuming tokens through Match. All parser
 * state lives in fields shared by every method: the current character, the two characters before
 * it, the current token and its text, and the attribute dictionary. The first error stops reading,
 * is kept in ErrorString, and makes Read return false.
 */
using System;
using System.Collections.Generic;

namespace BraveRia
{
    public class Read_Pr0 : IReader
    {
        /// <summary>
        /// EOI is returned at end of input and after any error. LT, EQ and GT stand for '[', '='
        /// and ']'. NAME covers both bare words and quoted strings, with the text left in txt.
        /// </summary>
        private enum EnumTokens { EOI, LT, NAME, EQ, GT }
        private string m_errorString;                   // on error this is made non null
        private System.IO.StreamReader input;
        private EnumTokens token;
        private string txt;
        private char ch;
        /// <summary>
        /// prech and preprech hold the two characters read before ch; the quoted-string scanner
        /// uses them to recognise backslash escapes.
        /// </summary>
        private char prech;
        private char preprech;
        private IElementHandler elementHandler;
        /// <summary>
        /// Reused for every element: it is cleared when each element's attributes are parsed, so
        /// the dictionary passed to StartElement only holds that element's values until the next
        /// element starts.
        /// </summary>
        private Dictionary<string, string> attributes = new Dictionary<string, string>(new KeyComparer());


        //---------------------------------------------------------------------
        // string comparer used for the attribute keys
        //
        private class KeyComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// Case-sensitive comparison, so "Color" and "color" are distinct keys.
            /// </summary>
            public bool Equals(string x, string y) { return (0 == String.Compare(x, y, false)); }
            public int GetHashCode(string obj) { return (obj.GetHashCode()); }
        };

        //---------------------------------------------------------------------
        // the "main" routine
        // this essentially acts like a proxy for Start, it also stores the input
        // and element handler into fields
        public bool Read(System.IO.StreamReader input, IElementHandler elementHandler)
        {
            this.elementHandler = elementHandler;
            this.input = input;
            return Start();
        }

        public string ErrorString
        {
            get { return m_errorString; }
        }

        private void Error(string errorString)
        {
            // Setting ch to '\0' makes NextChar stop reading, and forcing EOI ends every grammar
            // loop; only the first message is kept.
            ch = '\0';
            token = Read_Pr0.EnumTokens.EOI;
            if (m_errorString == null)
                m_errorString = errorString;
        }

        private void NextChar()
        {
            // '\0' marks end of input, so once it is reached no further reads happen; the history
            // shifts only on a successful read.
            if ('\0' != ch)
            {
                char ch_local = ch;
                ch = '\0';

                int res = input.Read();
                if (res != -1)
                {
                    preprech = prech;
                    prech = ch_local;
                    ch = (char)res;
                }
            }
        }

        private bool IsSpace() { return (' ' == ch || '\t' == ch || '\n' == ch || '\r' == ch); }
        private bool IsName() { return !IsSpace() && '\0' != ch && '[' != ch && '=' != ch && ']' != ch; }

        private void EatWhitespace()
        {
            while (IsSpace()) NextChar();
        }

        private void NextToken()
        {
            if (null != m_errorString) return;

            if ('\0' != ch) EatWhitespace();
            switch (ch)
            {
                case ('\0'):
                    token = Read_Pr0.EnumTokens.EOI;
                    return;
                case ('['):
                    token = Read_Pr0.EnumTokens.LT;
                    NextChar();
                    return;
                case ('='):
                    token = Read_Pr0.EnumTokens.EQ;
                    NextChar();
                    return;
                case (']'):
                    token = Read_Pr0.EnumTokens.GT;
                    NextChar();
                    return;
                // Quoted string: \' yields a literal quote, \\' yields one backslash and ends the
                // string, and other backslashes are kept as they are. Example: 'it\'s' gives it's.
                case ('\''):
                    NextChar();
                    txt = "";
                    while ('\0' != ch)
                    {
                        if ('\'' == ch)
                            if ('\\' != prech)
                                break;
                            else
                            {
                                // The backslash was appended on the previous step, so txt is
                                // non-empty here; it is dropped before the quote is handled.
                                txt = txt.Remove(txt.Length - 1);

                                // Trace of 'a\\': txt is a\\ when the quote arrives with prech and
                                // preprech both backslashes; one backslash is removed and the
                                // string ends as a\.
                                if ('\\' == preprech)
                                    break;

                                txt += ch;
                                NextChar();
                                continue;
                            }

                        txt += ch;
                        NextChar();
                    }

                    if ('\'' == ch)
                    {
                        token = Read_Pr0.EnumTokens.NAME;
                        NextChar();
                        return;
                    }
                    // Reached when input ends before the closing quote.
                    Error("Invalid syntax - Missing ' from end of string");
                    return;
                default:
                    txt = "";
                    // Bare names run until whitespace, '[', '=', ']' or end of input, so a quote
                    // inside a bare name is kept.
                    while (IsName())
                    {
                        txt += ch;
                        NextChar();
                    }
                    token = Read_Pr0.EnumTokens.NAME;
                    return;
            }
        }

        private void Match(Read_Pr0.EnumTokens required)
        {
            // On a mismatch NextToken still runs, but it returns at once because the error is now
            // set.
            if (token != required) Error("Invalid syntax - Match failed");
            NextToken();
        }

        //---------------------------------------------------------------------
        // the first production
        private bool Start()
        {
            m_errorString = null;
            if (null != elementHandler) elementHandler.Starting();
            
            // Priming ch with a space lets NextChar read (it does nothing on '\0'), and that space
            // is then skipped as whitespace; resetting the history clears escape state left by a
            // previous Read.
            preprech = prech = ch = ' ';

            NextToken();
            if (EnumTokens.LT == token)
            {
                Elements();
                // Trailing text or a stray ']' after the last element is a syntax error too.
                Match(Read_Pr0.EnumTokens.EOI);
            }
            else
            {
                // Empty or whitespace-only input succeeds here; any other input that does not
                // start with '[' fails.
                Match(Read_Pr0.EnumTokens.EOI);
            };
            // Starting and Finished are called even when parsing fails.
            if (null != elementHandler) elementHandler.Finished();
            return null == m_errorString;
        }
    
        //---------------------------------------------------------------------
        private void Elements()
        {
            while (null == m_errorString && EnumTokens.LT == token)
                Element();
        }

        //---------------------------------------------------------------------
        // this methods advances to the next token
        private void Element()
        {
            Match(Read_Pr0.EnumTokens.LT);
            // Captured before Match because the next NextToken overwrites txt.
            string tagName = txt;
            Match(Read_Pr0.EnumTokens.NAME);
            XMLAttributes();
            if (null == m_errorString && null != elementHandler) 
                elementHandler.StartElement(tagName, attributes);
            Elements();
            Match(Read_Pr0.EnumTokens.GT);
            if (null == m_errorString && null != elementHandler) 
                elementHandler.EndElement();
        }

        //---------------------------------------------------------------------
        // this method will invoke the parsing of the attributes
        private void XMLAttributes()
        {
            attributes.Clear();            

            // After the tag name, txt still holds that name when '=' follows, since EQ leaves txt
            // unchanged; so [color=red] stores the attribute color=red keyed by the tag name.
            if (EnumTokens.EQ == token)
            {
                string attribName = txt;
                Match(Read_Pr0.EnumTokens.EQ);
                string attribValue = txt;                
                // The dictionary was just cleared, so this first key cannot be a repeat; XmlAttribute
                // reports a repeated name as a syntax error.
                attributes.Add(attribName, attribValue);
                Match(Read_Pr0.EnumTokens.NAME);                
            }

            while (null == m_errorString && Read_Pr0.EnumTokens.NAME == token)
            {
                XmlAttribute();                          
            }

            // For [a x=y followed by end of input, the token here is EOI and this reports the
            // error.
            if (Read_Pr0.EnumTokens.LT != token && Read_Pr0.EnumTokens.GT != token)
                Error("Syntax error - attributes should end with '[' or ']'");
        }

        //---------------------------------------------------------------------
        // if the token is a name, parse an attribute
        private void XmlAttribute()
        {
            if (Read_Pr0.EnumTokens.NAME == token)
            {
                string attribName = txt;
                Match(Read_Pr0.EnumTokens.NAME);
                // Matching EQ advances to the value token, whose text replaces txt, which is why
                // attribValue is read only afterwards.
                Match(Read_Pr0.EnumTokens.EQ);
                string attribValue = txt;
                if (attributes.ContainsKey(attribName))
                    Error("Invalid syntax - Attribute " + attribName + " repeated");
                else
                    attributes.Add(attribName, attribValue);
                Match(Read_Pr0.EnumTokens.NAME);               
            }
        }
    }
}
