/*
 * Ties rows to one time scale: inserting a row claims it and mirrors it into the presenter's
 * children at the same index, while removing or clearing releases it and takes it out of the
 * presenter.
 */
using System;
using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt {
  internal class TimeScaleRowCollection : ObservableCollection<TimeScaleRow> {
    public TimeScale TimeScale {
      get;
      set;
    }

    public TimeScaleRowCollection(TimeScale timeScale) {
      this.TimeScale = timeScale;
    }

    /// <summary>
    /// A row that already has an owner is rejected before anything changes, so one row never shows
    /// under two scales.
    /// </summary>
    protected override void InsertItem(int index, TimeScaleRow row) {
      if (row.OwningTimeScale != null) {
        throw new ArgumentException("TimeScaleRow can only be used by one TimeScale");
      }
      row.OwningTimeScale = this.TimeScale;
      row.EnsureRowStyle(null, this.TimeScale.RowStyle);
      if (this.TimeScale != null && this.TimeScale._presenter != null) {
        this.TimeScale._presenter.Children.Insert(index, row);
      }
      base.InsertItem(index, row);
    }

    /// <summary>
    /// Rows are released before base.ClearItems, which would leave nothing to loop over.
    /// </summary>
    protected override void ClearItems() {
      foreach (TimeScaleRow r in this) {
        r.OwningTimeScale = null;
        if (this.TimeScale != null && this.TimeScale._presenter != null) {
          this.TimeScale._presenter.Children.Remove(r);
        }
      }
      base.ClearItems();
    }

    /// <summary>
    /// Replacing through the indexer always throws, so rows change only by insert and remove.
    /// </summary>
    protected override void SetItem(int index, TimeScaleRow item) {
      throw new NotImplementedException("Cannot change index of a time scale row");
    }

    protected override void RemoveItem(int index) {
      // Read the row first, since base.RemoveItem shifts later rows into this index.
      var r = this[index];
      r.OwningTimeScale = null;
      if (this.TimeScale != null && this.TimeScale._presenter != null) {
        this.TimeScale._presenter.Children.Remove(r);
      }
      base.RemoveItem(index);
    }
  }
}
