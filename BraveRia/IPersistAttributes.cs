/*
 * Declares a persistence contract that works in both directions. Each Persist overload takes the
 * node, an attribute name, the value by ref and a default. The same call can therefore supply a
 * value or receive one, and IsReading and IsWriting report which.
 */
using System;
using System.Collections.Generic;

namespace BraveRia
{
  public interface IPersistAttributes
  {
    bool IsReading { get; }
    bool IsWriting { get; }
    bool SkipDefaults { get; }
    bool WriteDefaults { get; }

    IMsgSink MsgSink { get; set; }

    Base CurNode { get; }

    void Persist( Base curNode, ref Dictionary<string,string> attributes );
    void Persist(Base curNode, string name, ref bool   value, bool   defaultValue);
    void Persist(Base curNode, string name, ref uint value, uint defaultValue);
    void PersistDecimal(Base curNode, string name, ref uint value, uint defaultValue);

    void Persist(Base curNode, string name, ref int value, int defaultValue);

    void Persist(Base curNode, string name, ref string value, String defaultValue);
    void Persist(Base curNode, string name, ref Guid value, Guid defaultValue);

    /// <summary>
    /// The pairs object maps each stored uint to a string.
    /// </summary>
    void Persist(Base curNode, string name, IValidUInt32StringPairs validValues,
                 ref uint value, uint defaultValue);
  }
}
