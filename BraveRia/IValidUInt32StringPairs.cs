/*
 * Describes a two-way mapping between uint values and strings. It can check either side for
 * validity, convert in both directions and enumerate the pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraveRia
{
  /// <summary>
  /// Interface for validating UInt32/String pairs
  /// </summary>
  public interface IValidUInt32StringPairs
  {
    bool IsValid(uint value);

    bool IsValid(string value);

    uint UInt32(string value);

    string String(uint value);

    ReadOnlyCollection<string> ValidValues { get; }

    IEnumerator<KeyValuePair<uint, string>> GetEnumerator();
  }
}
