/*
 * Collects the objects to watch for PropertyChanged, each with the property names read on it. Add
 * merges into an existing entry and skips duplicate names, so each object, matched by reference,
 * has one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace ILOG.Controls.Gantt {
  sealed class ObservedObjectsAndProperties : List<ObservedObjectEntry> {

    public void Add(INotifyPropertyChanged obj, string prop) {
      var entry = GetEntryFor(obj);
      if (entry != null) {
        if (entry.Properties == null) {
          entry.Properties = new List<string>(1);
          entry.Properties.Add(prop);
        } else {
          if (! entry.Properties.Contains(prop))
            entry.Properties.Add(prop);
        }
      } else {
        List<string> lst = new List<string>(1);
        lst.Add(prop);
        Add(new ObservedObjectEntry() { Observed = obj, Properties = lst });
      }
    }

    /// <summary>
    /// Uses a linear search by reference identity, so distinct objects that override Equals never
    /// share an entry.
    /// </summary>
    internal ObservedObjectEntry GetEntryFor(INotifyPropertyChanged obj) {
      foreach (var entry in this) {
        if (Object.ReferenceEquals(entry.Observed, obj))
          return entry;
      }
      return null;
    }
  }
}
