/*
 * Keeps an unordered collection without duplicates by storing each item as both key and value of a
 * dictionary that a subclass supplies; the generic subclass passes a new Dictionary. A running
 * hash code is the sum of the members' hash codes: it is updated on add and remove and reset on
 * clear, so sets with the same items get the same hash whatever the insertion order.
 */
namespace ILOG.Controls.Gantt {
  using System;
  using System.Collections;
  using System.Collections.Generic;

  internal abstract class BaseSet<T> : ICollection<T>
  {
    private IDictionary<T, T> _dictionary;
    private int _hashCode;

    protected BaseSet(IDictionary<T, T> dictionary)
    {
      _dictionary = dictionary;
    }

    internal IDictionary<T, T> Dictionary {
      get { return _dictionary; }
    }
    public int Count {
      get { return _dictionary.Count; }
    }
    /// <summary>
    /// Adding an item already present changes neither the dictionary nor the running hash.
    /// </summary>
    public void Add(T v) {
      if (!_dictionary.ContainsKey(v)) {
	_dictionary.Add(v, v);
	_hashCode += v.GetHashCode();
      }
    }
    public bool Remove(T v) {
      if (_dictionary.ContainsKey(v)) {
	_dictionary.Remove(v);
	_hashCode -= v.GetHashCode();
	return true;
      }
      return false;
    }
    public void Clear() {
      _hashCode = 0;
      _dictionary.Clear();
    }
    public bool IsReadOnly {
      get { return false; }
    }
    public bool Contains(T v) {
      return _dictionary.ContainsKey(v);
    }
    public IEnumerator<T> GetEnumerator() {
      // Enumerating the values yields the stored items themselves, since each value is its key.
      return _dictionary.Values.GetEnumerator();
    }
    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _dictionary.Values.GetEnumerator();
    }

    #endregion
    public override int GetHashCode() {
      return _hashCode;
    }
    #region ICollection Members

    public bool IsSynchronized
    {
      get { return false; }
    }

    public object SyncRoot
    {
      get { return this; }
    }

    public void CopyTo(T[] array, int index)
    {
      _dictionary.Values.CopyTo(array, index);
    }

    #endregion

    /// <summary>
    /// Equal counts plus containment of every item of the other set prove equality because neither
    /// set holds duplicates; for example, {1,2} equals {2,1}.
    /// </summary>
    public override bool Equals(object that) {
      BaseSet<T> s = that as BaseSet<T>;
      if ((s != null) && (Count == s.Count)) {
	foreach (T t in s) {
	  if (!Contains(t)) return false;
	}
	return true;
      }
      return false;
    }

  }

  /// <summary>
  /// A class implementing a set of unordered non-duplicate items.
  /// </summary>
  internal class HashSet<T> : BaseSet<T> {
    /// <summary>
    /// Create a new empty hashtable set.
    /// </summary>
    public HashSet()
      : base(new Dictionary<T, T>()) {
    }
  }
}
