/*
 * Two-way map between uint codes and their string names, used by PersistAttributes to read and
 * write enumerated attributes. Lookup by number is a dictionary access; lookup by string scans the
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraveRia
{
    public abstract class ValidUInt32StringPairs : IValidUInt32StringPairs
    {
        #region fields
        Dictionary<uint, string> m_map = new Dictionary<uint, string>();
        #endregion
        #region methods
        public void Add(uint key, string value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key; duplicate strings are
            // accepted.
            m_map.Add(key, value);
        }

        public void Clear()
        {
            m_map.Clear();
        }

        public bool IsValid(uint value)
        {
            return m_map.ContainsKey(value);
        }

        public bool IsValid(string value)
        {
            return m_map.ContainsValue(value);
        }

        public uint UInt32(string value)
        {
            if (IsValid(value))
            {
                // Linear scan returns the first key whose string matches in enumeration order; for
                // example, after Add(1,"on") and Add(2,"off"), UInt32("off") returns 2.
                foreach (KeyValuePair<uint, string> pair in m_map)
                {
                    if (pair.Value == value)
                    {
                        return pair.Key;
                    }
                }
            }
            // Reached only for unknown strings; String(uint) below throws the same way for unknown
            // numbers.
            throw new ArgumentException("value not known", "value");
        }

        public string String(uint value)
        {
            if (IsValid(value))
            {
                return m_map[value];
            }
            throw new ArgumentException("value not known", "value");
        }
        #endregion
        #region properties
        // Enumerate all m_map values (the strings)
        public ReadOnlyCollection<string> ValidValues
        {
            get
            {
                if (m_map.Count == 0)
                {
                    // Returns null, not an empty collection, when no pairs have been added.
                    return null;
                }
                List<string> l = new List<string>();
                foreach (KeyValuePair<uint, string> pair in m_map)
                {
                    l.Add(pair.Value);
                }
                return new ReadOnlyCollection<string>(l);
            }
        }
        #endregion
        public IEnumerator<KeyValuePair<uint, string>> GetEnumerator()
        {
            return m_map.GetEnumerator();
        }
    }
}
