/*
 * Derives a group key for an item from one named property read by reflection, or from the item
 * itself when no name is set, then passes that key through an optional converter. PropertyGroup
 * wraps the chain of key values that leads to a group. Its equality compares all values by
 * position, its hash sums their hashes, and its ordering looks only at the last value.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {

  public class GroupDescription {

    #region Public methods

    /// <summary>
    /// The PropertyInfo is looked up on the first non-null item and reused, so later items are
    /// expected to share that property. A missing property throws MissingMemberException, and a
    /// null item yields a null name that still goes through the converter.
    /// </summary>
    public virtual object GetGroupNameFromItem(object item, CultureInfo culture) {
      object name;
      if (String.IsNullOrEmpty(PropertyName))
        name = item;
      else {
        if (item != null) {
          if (_propertyInfo == null) {
            _propertyInfo = item.GetType().GetProperty(PropertyName);
            if (_propertyInfo == null) {
              throw new MissingMemberException();
            }
          }
          name = _propertyInfo.GetValue(item, null);
        } else
          name = null;
      }
      if (Converter != null) {
        name = Converter.Convert(name, typeof(object), null, culture);
      }
      return name;
    }

    #endregion Public methods


    #region Public Properties

    /// <summary>
    /// Gets or sets the System.Windows.Data.IValueConverter used to convert the GroupDescription's PropertyName (GroupName) when grouping items.
    /// </summary>
    /// <returns>
    /// The converter object used to convert the GroupDescription's PropertyName when grouping.
    ///       Typically, <see cref="ILOG.Controls.Gantt.GroupLevelDescription.GroupNamePropertyName" /> is used when <see cref="ILOG.Controls.Gantt.GroupDescription.Converter" /> is used.
    /// </returns>
    public IValueConverter Converter {
      get { return _converter; }
      set {
        _converter = value;
      }
    }

    /// <summary>
    /// Gets or sets the property that items are grouped against.
    /// </summary>
    /// <returns>
    /// The property by which items are grouped.
    /// </returns>
    public string PropertyName {
      get { return _propertyName; }
      set {
        if (_propertyName != value) {
          _propertyName = value;
          // Dropping the cached PropertyInfo forces a lookup of the new name on the next item.
          _propertyInfo = null;
        }
      }
    }

    #endregion Public Properties


    #region Public Methods

    public virtual PropertyGroup CreateGroup(object[] values) {
      // Names the group after its last value: PropertyName "Status" with values {"A", "Done"}
      // gives "Status : Done".
      string groupName = PropertyName + " : " + values[values.Length - 1].ToString();
      return new PropertyGroup(groupName, values);
    }

    #endregion Public Methods


    #region Private Fields

    IValueConverter _converter;
    string _propertyName;
    PropertyInfo _propertyInfo;

    #endregion Private Fields
  }

  public class PropertyGroup : IComparable {
    public PropertyGroup(string groupName, object[] values) {
      if (values.Length == 0)
        throw new ArgumentException("PropertyGroup : values.Length == 0 !");
      _values = values;
      _groupName = groupName;
      foreach (var o in values) {
        // The hash is a plain sum, so {1, 2} and {2, 1} hash alike; Equals still tells them apart
        // by comparing each position.
        _hashCode = _hashCode + o.GetHashCode();
      }
    }

    public object[] Values { get { return _values; } }
    public object Value { get { return _values.Last(); } }
    public string GroupName { get { return _groupName; } }

    public override bool Equals(object obj) {
      PropertyGroup otherGroup = obj as PropertyGroup;
      // A hash or length mismatch rejects the other group quickly, before the element-by-element
      // comparison.
      if (otherGroup == null || otherGroup._hashCode != _hashCode || _values.Length != otherGroup._values.Length)
        return false;
      for (int loop = _values.Length - 1; loop >= 0; loop--) {
        if (!Object.Equals(_values[loop], otherGroup._values[loop]))
          return false;
      }
      return true;
    }

    public override int GetHashCode() {
      return _hashCode;
    }

    public override string ToString() {
      return GroupName;
    }

    /// <summary>
    /// Orders by the last value only. When that value is not IComparable, its ToString text is
    /// compared ordinally. The argument is cast directly, so it must be a PropertyGroup.
    /// </summary>
    int IComparable.CompareTo(object obj) {
      PropertyGroup other = (PropertyGroup)obj;
      IComparable mine = Value as IComparable;
      if (mine == null)
        return String.Compare(Value.ToString(), other.Value.ToString(), StringComparison.Ordinal);
      else
        return mine.CompareTo(other.Value);
    }

    object[] _values;
    int _hashCode;
    string _groupName;
  }
}
