using System;

namespace ILOG.Controls.Gantt {
  /// <summary>
  /// Identifies the property used to sort a System.Windows.Data.CollectionView, and the direction of the sort.
  /// </summary>
  public class SortDescription {
    String _propertyName;
    SortDirection _sortDirection;

    /// <summary>
    /// Gets or sets the name of the property to sort by.
    /// </summary>
    /// <returns>
    /// Name of the property to sort by.
    /// </returns>
    public string PropertyName {
      get { return _propertyName; }
      set { _propertyName = value; }
    }

    /// <summary>
    /// Gets or sets the value that indicates whether the sort order is ascending or descending.
    /// </summary>
    /// <returns>
    /// Describes whether the sort is ascending or descending.
    /// </returns>
    public SortDirection Direction {
      get { return _sortDirection; }
      set { _sortDirection = value; }
    }

    /// <summary>
    /// Two descriptions are equal when both the property name and direction match, independent of
    /// instance.
    /// </summary>
    public override bool Equals(object obj) {
      SortDescription sd2 = obj as SortDescription;
      if (sd2 == null)
        return false;
      return sd2.PropertyName == PropertyName && sd2.Direction == Direction;
    }

    /// <summary>
    /// Consistent with Equals: a null name contributes only the direction's hash.
    /// </summary>
    public override int GetHashCode() {
      int h = Direction.GetHashCode();
      if (PropertyName != null) {
        h = PropertyName.GetHashCode() + h;
      }
      return h;
    }
  }
}
