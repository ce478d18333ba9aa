using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;		// used by NumberFormatInfo

namespace BraveRia
{
    /// <summary>
    /// Bidirectional attribute stream. The same Persist calls read into fields or write from them,
    /// depending on the mode.
    /// </summary>
    public class PersistAttributes : IPersistAttributes
    {
        public enum Flag { Reading, WriteDefaults, SkipDefaults, Permanent = SkipDefaults, Torvavo = SkipDefaults, KeepNullAttributes = SkipDefaults };

        Flag m_flags;
        Dictionary<string, string> m_attributes = null;
        // Indicates whether we rethrow exceptions for bad data when parsing XML
        bool m_throwExceptions;
        // MsgSink gets invalid data errors posted to it, too, if it's not null.
        IMsgSink m_msgSink = null;
        // Current node being disected or serialized.
        // Used primarily for error messages, but can be used to communicate node-to-node
        // Consider this read-only
        Base m_curNode = null;

        // If this is false, this is a writing bean.  If this is true, this is
        // a reading bean.
        public bool Reading { get { return Flag.Reading == m_flags; } set { m_flags = value ? Flag.Reading : Flag.SkipDefaults; } }

        public PersistAttributes(Dictionary<string, string> attributes, bool throwExceptions)
        {
            if (attributes != null)
            {
                m_throwExceptions = throwExceptions;
                m_attributes = attributes;
                // The reading constructor uses the caller's dictionary directly.
                m_flags = Flag.Reading;
            }
            else
            {
                throw new ArgumentNullException("attributes");
            }
        }

        public PersistAttributes(Flag flag, bool throwExceptions)
        {
            m_throwExceptions = throwExceptions;
            m_flags = flag;
            // The flag-only constructor starts with an empty dictionary. Passing Reading makes
            // every read leave values unchanged.
            m_attributes = new Dictionary<string, string>();
        }

        // Returns the attribute collection being read or written
        public Dictionary<string, string> Attributes { get { return this.m_attributes; } }

        // If this is the reading bean, this is true.  This is the default mode
        // for this bean.
        public bool IsReading { get { return Flag.Reading == m_flags; } }

        // If this is the writing bean, this is true.
        public bool IsWriting { get { return !IsReading; } }

        // If this is writing, the skipDefaults value is used to determine whether
        // or not to write an XML attribute that that is the same value as the default
        // value
        public bool SkipDefaults { get { return Flag.SkipDefaults == m_flags; } }

        // If this is writing, the writeDefaults value is used to determine whether
        // or not to write an XML attribute that that is the same value as the default
        // value
        public bool WriteDefaults { get { return Flag.WriteDefaults == m_flags; } }

        // Sink for error messages
        public IMsgSink MsgSink { get { return m_msgSink; } set { m_msgSink = value; } }
        // Access to m_curNode
        public Base CurNode { get { return m_curNode; } }

        // When reading, the supplied attributes receive a copy of our m_attributes field;
        // when writing, m_attributes becomes a copy of the supplied attributes.
        public void Persist(Base curNode, ref Dictionary<string, string> attributes)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                // Both directions copy the dictionary, so later edits on either side do not affect
                // the other.
                attributes = new Dictionary<string, string>(m_attributes);
            }
            else
            {
                m_attributes = new Dictionary<string, string>(attributes);
            }
        }

        // I/O for bools; default value isn't stored in XML unless it should be.
        public void Persist(Base curNode, string name, ref bool value, bool defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string s = m_attributes[name];
                    // Only the exact lowercase string "true" reads as true. Any other present
                    // value, including "True", gives false.
                    value = ("true" == s);
                }
            }
            else
            {
                if (value != defaultValue || WriteDefaults)
                {
                    // Add throws on a duplicate name, so each attribute may be written only once
                    // per stream.
                    m_attributes.Add(name, value ? "true" : "false");
                }
            }
        }

        // I/O for uints.  Values are parsed as unsigned hex, with or without the '0x' prefix.
        // It will write ALL unsigned hex values as 8 char hex strings.
        public void Persist(Base curNode, string name, ref uint value, uint defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string uintString = m_attributes[name];
                    // Convert.ToUInt32 with base 16 accepts an optional 0x prefix. Bad text or
                    // overflow throws whatever the value of m_throwExceptions.
                    value = Convert.ToUInt32(uintString, 16);
                }
            }
            else
            {
                if (value != defaultValue || WriteDefaults)
                {
                    // The value is padded to 8 hex digits. For example, 255 is written as
                    // "0x000000FF".
                    m_attributes.Add(name, "0x" + value.ToString("X8", NumberFormatInfo.InvariantInfo));
                }
            }
        }

        // Variant of the above which stores uint 32 values as decimal numbers
        public void PersistDecimal(Base curNode, string name, ref uint value, uint defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string uintString = m_attributes[name];
                    // An empty string resets the value to the default instead of failing.
                    if (uintString.Length == 0) { value = defaultValue; return; }
                    if (uintString.Length > 1 && '-' == uintString[0])
                    {
                        int i = Convert.ToInt32(uintString, 10);
                        // A negative value wraps around. For example, "-1" gives 0xFFFFFFFF.
                        value = (uint)i;
                    }
                    else if (uintString.Length > 2 && '0' == uintString[0] && ('x' == uintString[1] || 'X' == uintString[1]))
                    {
                        // Hex value
                        value = Convert.ToUInt32(uintString, 16);
                    }
                    else
                    {
                        // Writing always uses decimal, so a hex value that is read is written back
                        // in decimal.
                        value = Convert.ToUInt32(uintString, 10);
                    }
                }
            }
            else
            {
                if (value != defaultValue || WriteDefaults)
                {
                    m_attributes.Add(name, value.ToString("D", NumberFormatInfo.InvariantInfo));
                }
            }
        }

        // I/O for signed decimal numbers
        public void Persist(Base curNode, string name, ref int value, int defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string sintString = m_attributes[name];
                    // An empty string resets the value to the default. Other parse errors throw.
                    if (sintString.Length == 0) { value = defaultValue; return; }
                    if (sintString.Length > 1 && '-' == sintString[0])
                    {
                        int i = Convert.ToInt32(sintString, 10);
                        value = i;
                    }
                    else
                    {
                        value = Convert.ToInt32(sintString, 10);
                    }
                }
            }
            else
            {
                if (value != defaultValue || WriteDefaults)
                {
                    m_attributes.Add(name, value.ToString("D", NumberFormatInfo.InvariantInfo));
                }
            }
        }

        // I/O for strings
        public void Persist(Base curNode, string name, ref string value, string defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    value = m_attributes[name];
                }
            }
            else
            {
                // A null value is never written.
                if (value != null)
                {
                    // A null default means the value is always written.
                    if (defaultValue == null || value != defaultValue || WriteDefaults)
                    {
                        m_attributes.Add(name, value);
                    }
                }
            }
        }

        // I/O for Guids
        public void Persist(Base curNode, string name, ref System.Guid value, System.Guid defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string guidString = m_attributes[name];

                    try
                    {
                        value = new Guid(guidString);
                    }
                    catch (FormatException)
                    {
                        // A malformed Guid is silently ignored unless exceptions are enabled, and
                        // the old value stays.
                        if (m_throwExceptions) { throw; }
                    }
                }
            }
            else
            {
                if (value != defaultValue || WriteDefaults)
                {
                    m_attributes.Add(name, value.ToString());
                }
            }
        }

        /// <summary>
        /// Enumerated attribute stored as its string name. Unknown names or values are reported to
        /// the sink and throw only when exceptions are enabled.
        /// </summary>
        public void Persist(Base curNode, string name, IValidUInt32StringPairs validValues, ref uint value, uint defaultValue)
        {
            m_curNode = curNode;
            if (IsReading)
            {
                if (m_attributes.ContainsKey(name))
                {
                    string attrValue = m_attributes[name];
                    if (validValues.IsValid(attrValue))
                    {
                        // An invalid string leaves value unchanged.
                        value = validValues.UInt32(attrValue);
                    }
                    else
                    {
                        #region message for invalid enumerated value
                        if (m_msgSink != null)
                        {
                            StringBuilder sb = new StringBuilder("Invalid value: " + name + "=\"" + attrValue + "\" Valid values:");
                            // ValidValues returns null for an empty map, which would throw here.
                            foreach (string s in validValues.ValidValues)
                            {
                                sb.Append(" \"" + s + "\"");
                            }
                            m_msgSink.AppendError(m_curNode, sb.ToString());
                        }
                        #endregion
                        if (m_throwExceptions) { throw new InvalidNodeException(); }
                    }
                }
            }
            else
            {
                #region write value if it is valid, complain and maybe throw if it's not
                // The value is checked before the default comparison, so even an invalid value
                // equal to the default is reported.
                if (validValues.IsValid(value))
                {
                    if (value != defaultValue || WriteDefaults)
                    {
                        m_attributes.Add(name, validValues.String(value));
                    }
                }
                else
                {
                    #region message for invalid enumerated value
                    if (m_msgSink != null)
                    {
                        m_msgSink.AppendError(m_curNode, "Invalid value for enumerated attribute: " + name + "=\"" + value + "\"");
                    }
                    #endregion
                    if (m_throwExceptions) { throw new InvalidNodeException(); }
                }
                #endregion
            }
        }
    }
}
