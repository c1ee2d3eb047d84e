/*
 * Decides whether every condition of one bar definition holds for the source object held by the
 * parent cache, and tells the parent when that verdict flips. Each condition names a property of
 * the source, or a dotted path whose head is read by reflection and whose rest is looked up on the
 * object found there. Nested objects that raise PropertyChanged are subscribed during each
 * evaluation, and the set found by the latest evaluation replaces the old one, so a change inside
 * them re-runs the evaluation. CleanUp detaches those handlers and drops the definition and parent
 * references.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

namespace ILOG.Controls.Gantt {
  sealed class BarDefinitionConditionsEvaluator {

    BarDefinition _barDefinition;
    BarDefinitionsCache _parent;
    /// <summary>
    /// Last computed verdict. BarDefinitionMatch changes it so that only real flips reach the
    /// parent, while EvaluateConditionsWithoutNotification changes it silently.
    /// </summary>
    bool _match;

    /// <summary>
    /// Nested objects currently subscribed, each with the property names read on it; null until an
    /// evaluation finds one.
    /// </summary>
    ObservedObjectsAndProperties _observedObjects;

    public BarDefinitionConditionsEvaluator(BarDefinition barDefinition, BarDefinitionsCache parent) {
      _parent = parent;
      _barDefinition = barDefinition;
    }

    public BarDefinition BarDefinition {
      get { return _barDefinition; }
    }

    public void CleanUp() {
      _parent = null;
      _barDefinition = null;
      if (_observedObjects != null) {
        foreach (var obs in _observedObjects) {
          obs.Observed.PropertyChanged -= new PropertyChangedEventHandler(OnObservedObjectPropertyChanged);
        }
        _observedObjects.Clear();
      }
    }

    /// <summary>
    /// With a source, returns true only when all conditions match, stopping at the first failure,
    /// and returns true when there are no conditions. Without a parent or source it returns false,
    /// and the null observed set then unsubscribes everything.
    /// </summary>
    private bool Evaluate() {
      bool match = false;
      ObservedObjectsAndProperties newlyObservedObjects = null;
      if (_parent != null && _parent.Source != null) {
        object source = _parent.Source;
        match = true;
        foreach (Condition cond in _barDefinition.Conditions) {
          string property = cond.Property;
          bool ok = false;
          if (!String.IsNullOrEmpty(property)) {
            // Only the first dot splits the path: for "Task.Resource.Name" the head is "Task", and
            // "Resource.Name" is then passed as one property name to the comparison on the Task
            // object.
            int pos = property.IndexOf(".");
            if (pos != -1) {
              string khead = property.Substring(0, pos);
              string kqueue = property.Substring(pos + 1);
              try {
                PropertyInfo info = source.GetType().GetProperty(khead);
                if (info == null) {
                  match = false;
                  break;
                }
                object headobj = info.GetValue(source, null);
                if (headobj == null) {
                  match = false;
                  break;
                }
                // The nested object is recorded before its value is compared, so a failing
                // condition is still watched and can turn into a match when that object changes.
                INotifyPropertyChanged headOwner = headobj as INotifyPropertyChanged;
                if (headOwner != null) {
                  if (newlyObservedObjects == null)
                    newlyObservedObjects = new ObservedObjectsAndProperties();
                  newlyObservedObjects.Add(headOwner, kqueue);
                }
                ok = EvalEqualsValue(headobj, kqueue, cond.Value);
                match = ok;
                if (!ok)
                  break;
                else
                  continue;
              } catch (TargetInvocationException) {
                match = false;
                break;
              }
            }
          }
          // Reached for names without a dot, and also for a null or empty name.
          ok = EvalEqualsValue(source, cond.Property, cond.Value);
          match = ok;
          if (!ok)
            break;
        }
      }
      // Runs after every evaluation, even with no source, so subscriptions that are no longer
      // needed are dropped.
      ListenToNewObservedObjects(newlyObservedObjects);
      return match;
    }

    /// <summary>
    /// Keeps one handler per observed object across evaluations. For an old set {A, B} and a new
    /// set {B, C}, C is subscribed, B is taken out of the old set and keeps its handler, A is then
    /// unsubscribed, and {B, C} becomes the current set.
    /// </summary>
    private void ListenToNewObservedObjects(ObservedObjectsAndProperties /* can be null */ newlyObservedObjects) {
      if (newlyObservedObjects != null) {
        ObservedObjectEntry oldEntry = null;
        foreach (var obs in newlyObservedObjects) {
          oldEntry = null;
          if (_observedObjects == null || ((oldEntry = _observedObjects.GetEntryFor(obs.Observed)) == null)) {
            obs.Observed.PropertyChanged += new PropertyChangedEventHandler(OnObservedObjectPropertyChanged);
          } else {
            if (oldEntry != null)
              _observedObjects.Remove(oldEntry);
          }
        }
      }
      if (_observedObjects != null) {
        foreach (var obs in _observedObjects) {
          obs.Observed.PropertyChanged -= new PropertyChangedEventHandler(OnObservedObjectPropertyChanged);
        }
      }
      _observedObjects = newlyObservedObjects;
    }

    private void OnObservedObjectPropertyChanged(Object sender, PropertyChangedEventArgs e) {
      if (_observedObjects != null) {
        bool found = false;
        // Only a change to a property name recorded for that object, the part after the dot,
        // triggers a fresh evaluation and a possible notification.
        ObservedObjectEntry entry = _observedObjects.GetEntryFor(sender as INotifyPropertyChanged);
        foreach (string prop in entry.Properties) {
          if (prop == e.PropertyName) {
            found = true;
            break;
          }
        }
        if (found) {
          EvaluateConditions();
        }
      }
    }

    /// <summary>
    /// Returns false when the property is missing or its getter throws, true when both sides are
    /// null, and false when only the expected value is null. Otherwise it compares with
    /// Object.Equals after the conversion below.
    /// </summary>
    private bool EvalEqualsValue(object source, string property, object value) {
      try {
        PropertyInfo info = source.GetType().GetProperty(property ?? String.Empty);
        if (info == null)
          return false;
        object value2 = info.GetValue(source, null);
        if (value2 == null && value == null)
          return true;
        if (value == null)
          return false;
        object value1 = value;
        // String values from markup are converted to the property's type using the invariant
        // culture, so "1.5" compares equal to a double 1.5, and an enum's name to that enum value;
        // if conversion fails the string is compared as is.
        if ((value1 is string) && !(value2 is string)) {
          try {
            value1 = value2 is Enum ? Enum.Parse(value2.GetType(), (string)value1) : Convert.ChangeType(value1, value2.GetType(), CultureInfo.InvariantCulture);
          } catch (Exception ex) {
            if (Error.IsCriticalException(ex))
              throw;
            value1 = value;
          }
        }
        return Object.Equals(value2, value1);
      } catch (TargetInvocationException) {
        return false;
      }
    }

    public bool BarDefinitionMatch {
      get { return _match; }
      private set {
        // The parent is notified only on a real change, so repeated evaluations with the same
        // verdict stay silent.
        if (_match != value) {
          _match = value;
          OnEvaluationChanged(value);
        }
      }
    }

    private void OnEvaluationChanged(bool valid) {
      if (_parent != null) {
        _parent.OnMatchingBarDefinitionChanged(_barDefinition, valid, false);
      }
    }

    // it's called by methods that need the match variable to be valid and can't have any other BarDefinitionConditionsEvaluator processed synchronously afterwards (otherwise we would break the proper order precedence for looking up bar definitions)
    internal void EvaluateConditionsWithoutNotification() {
      _match = Evaluate();
    }

    public void EvaluateConditions() {
      BarDefinitionMatch = Evaluate();
    }

    /// <summary>
    /// Re-evaluates only when the changed property is named by a condition or heads a dotted
    /// path, whose nested object may then be another; changes inside the nested object are
    /// handled through the nested-object handler instead.
    /// </summary>
    internal void EvaluateConditionsIfNeeded(PropertyChangedEventArgs e) {
      bool found = false;
      foreach (Condition cond in _barDefinition.Conditions) {
        // Appending the dot keeps prefixes apart: a change to "Task" matches the condition
        // "Task.Name", but a change to "TaskId" does not.
        if (cond.Property == e.PropertyName || (cond.Property != null && cond.Property.StartsWith(e.PropertyName + ".", StringComparison.Ordinal))) {
          found = true;
          break;
        }
      }
      if (found) {
        EvaluateConditions();
      }
    }
  }
}
