/*
 * Tracks which bar definitions of a sheet apply to one source item, keeping one condition
 * evaluator per definition in the same order as the sheet's BarDefinitions. The constructor
 * evaluates each definition silently. Later re-evaluation comes from the source's PropertyChanged
 * events, from a new Source, from Insert, Remove and Clear as the sheet's list changes, or from
 * OnConditionsChanged. Match changes go out through MatchingBarDefinitionChanged, and a Source
 * change groups its re-evaluations into a session that closes with one extra event. Enumeration
 * and the index helpers read the current match flags, so positions count matching definitions
 * only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ILOG.Controls.Gantt {

    internal sealed class ObservedObjectEntry {
        public INotifyPropertyChanged Observed { get; set; }
        public List<string> Properties { get; set; }
    }

    internal sealed class BarDefinitionsCache : IEnumerable<BarDefinition> {

        public event EventHandler<MatchingBarDefinitionChangedEventArgs> MatchingBarDefinitionChanged;

        /// <summary>
        /// Set when a match change is reported during a session, so EndChangeSession knows whether
        /// the closing event is due.
        /// </summary>
        private bool _requireEndSessionEvent;
        private bool _inChangeSession;
        private object _source;
        /// <summary>
        /// One evaluator per bar definition, indexed like the sheet's BarDefinitions; Insert and
        /// Remove replace the whole array rather than editing it in place.
        /// </summary>
        private BarDefinitionConditionsEvaluator[] _evaluators;

        internal sealed class MatchingBarDefinitionChangedEventArgs : EventArgs {
            public bool InChangeSession { get; set; }
            public bool IsSessionEnd { get; set; }
            public BarDefinition BarDefinition { get; set; }
            public bool BarDefinitionAdded { get; set; }
        }

        /// <summary>
        /// Shared zero-length array installed by Clear, so later loops and Insert keep working
        /// without a null check.
        /// </summary>
        private static BarDefinitionConditionsEvaluator[] _emptyEvaluatorList = new BarDefinitionConditionsEvaluator[0];

        /// <summary>
        /// The source is subscribed before evaluation, so its PropertyChanged events re-evaluate
        /// from then on. Each definition is evaluated without notification, so building the cache
        /// raises no events.
        /// </summary>
        public BarDefinitionsCache(GanttSheet sheet, object source) {
            _source = source;
            INotifyPropertyChanged obj = _source as INotifyPropertyChanged;
            if (obj != null)
                obj.PropertyChanged += new PropertyChangedEventHandler(OnSourcePropertyChanged);
            int count = sheet.BarDefinitions.Count;
            _evaluators = new BarDefinitionConditionsEvaluator[count];
            for (int i = 0; i < count; i++) {
                BarDefinitionConditionsEvaluator evaluator = new BarDefinitionConditionsEvaluator(sheet.BarDefinitions[i], this);
                evaluator.EvaluateConditionsWithoutNotification();
                _evaluators[i] = evaluator;
            }
        }


        public object Source {
            get {
                return _source;
            }
            // Only a different source is handled: the handler moves from the old object to the new
            // one, then every definition is re-evaluated inside a change session.
            set {
                if (_source != value) {
                    INotifyPropertyChanged oldObservable = _source as INotifyPropertyChanged;
                    if (oldObservable != null)
                        oldObservable.PropertyChanged -= new PropertyChangedEventHandler(OnSourcePropertyChanged);

                    _source = value;

                    INotifyPropertyChanged newObservable = value as INotifyPropertyChanged;
                    if (newObservable != null)
                        newObservable.PropertyChanged += new PropertyChangedEventHandler(OnSourcePropertyChanged);

                    // The finally block closes the session even when an evaluation throws, so
                    // later changes are not reported as in-session.
                    try {
                        StartChangeSession();
                        for (int i = 0; i < _evaluators.Length; i++) {

                            _evaluators[i].EvaluateConditions();
                        }
                    }
                    finally {
                        EndChangeSession();
                    }
                }
            }
        }

        /// <summary>
        /// Raises the closing event (null definition, endSession true) only when some change was
        /// reported since StartChangeSession. The flag is cleared in finally, so a throwing handler
        /// cannot leave the session open.
        /// </summary>
        private void EndChangeSession() {
            try {
                if (_requireEndSessionEvent) {
                    OnMatchingBarDefinitionChanged(null, false, true);
                }
            }
            finally {
                _inChangeSession = false;
            }
        }

        private void StartChangeSession() {
            _inChangeSession = true;
            _requireEndSessionEvent = false;
        }

        /// <summary>
        /// Each evaluator decides from the event arguments whether the changed property concerns
        /// it.
        /// </summary>
        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e) {
            for (int i = 0; i < _evaluators.Length; i++) {
                _evaluators[i].EvaluateConditionsIfNeeded(e);
            }
        }

        /// <summary>
        /// index may equal the current count, which appends. Example: with 3 evaluators and index
        /// 1, entry 0 is copied, the new one goes to slot 1, and old entries 1 and 2 move to slots
        /// 2 and 3. The new evaluator is evaluated silently once placed.
        /// </summary>
        public void Insert(int index, BarDefinition barDefinition) {
            int count = _evaluators.Length;
            if (index > count) {
                throw new ArgumentOutOfRangeException();
            }
            BarDefinitionConditionsEvaluator evaluator = new BarDefinitionConditionsEvaluator(barDefinition, this);
            BarDefinitionConditionsEvaluator[] newEvaluators = new BarDefinitionConditionsEvaluator[count + 1];
            Array.Copy(_evaluators, 0, newEvaluators, 0, index);
            newEvaluators[index] = evaluator;
            Array.Copy(_evaluators, index, newEvaluators, index + 1, count - index);
            _evaluators = newEvaluators;

            evaluator.EvaluateConditionsWithoutNotification();
        }

        /// <summary>
        /// Cleans up the evaluator at index before dropping it; later entries shift down one slot.
        /// </summary>
        public void Remove(int index, BarDefinition barDefinition) {
            int count = _evaluators.Length;
            if (index >= count) {
                throw new ArgumentOutOfRangeException();
            }
            BarDefinitionConditionsEvaluator evaluator = _evaluators[index];
            evaluator.CleanUp();
            BarDefinitionConditionsEvaluator[] newEvaluators = new BarDefinitionConditionsEvaluator[count - 1];
            Array.Copy(_evaluators, 0, newEvaluators, 0, index);
            Array.Copy(_evaluators, index + 1, newEvaluators, index, count - index - 1);
            _evaluators = newEvaluators;
        }

        public void Clear() {
            if (_evaluators != null) {
                for (int i = 0; i < _evaluators.Length; i++) {
                    _evaluators[i].CleanUp();
                }
                _evaluators = _emptyEvaluatorList;
            }
        }

        public bool IsBarDefinitionMatching(int index) {
            return _evaluators[index].BarDefinitionMatch;
        }

        /// <summary>
        /// Counts matching definitions before position index, giving a bar's position among the
        /// matching ones. Example: match flags true, false, true, true with index 3 give 2.
        /// </summary>
        public int GetMatchingBarIndex(int index) {
            int result = 0;
            for (int i = 0; i < index; i++) {
                if (_evaluators[i].BarDefinitionMatch)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Same count, stopping at the evaluator whose definition is barDefinition; if no evaluator
        /// holds it, the result is the total number of matches.
        /// </summary>
        public int GetMatchingBarIndex(BarDefinition barDefinition) {
            int result = 0;
            for (int i = 0; i < _evaluators.Length && barDefinition != _evaluators[i].BarDefinition; i++) {
                if (_evaluators[i].BarDefinitionMatch)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Raises the event with the current session state, so handlers can tell grouped changes
        /// from single ones. During a session it also records that a closing event is due.
        /// </summary>
        internal void OnMatchingBarDefinitionChanged(BarDefinition barDefinition, bool styleMatch, bool endSession) {
            if (MatchingBarDefinitionChanged != null) {
                MatchingBarDefinitionChanged(this, new MatchingBarDefinitionChangedEventArgs() { BarDefinition = barDefinition, BarDefinitionAdded = styleMatch, InChangeSession = _inChangeSession, IsSessionEnd = endSession });
            }

            if (_inChangeSession) {
                _requireEndSessionEvent = true;
            }
        }


        #region IEnumerable<BarDefinition> Members

        /// <summary>
        /// Yields matching definitions in evaluator order by scanning forward from the last
        /// returned index; each MoveNext reads the holder's current array.
        /// </summary>
        private sealed class MatchingBarDefinitionsEnumerator : IEnumerator<BarDefinition> {
            private BarDefinition _current;
            private BarDefinitionsCache _holder;
            private int _currentIndex = -1;

            public MatchingBarDefinitionsEnumerator(BarDefinitionsCache holder) {
                _holder = holder;
            }

            public BarDefinition Current {
                get { return _current; }
            }

            public void Dispose() {
                _current = null; ;
            }

            object System.Collections.IEnumerator.Current {
                get { return _current; }
            }

            public bool MoveNext() {
                for (int i = _currentIndex + 1; i < _holder._evaluators.Length; i++) {
                    BarDefinitionConditionsEvaluator evaluator = _holder._evaluators[i];
                    if (evaluator.BarDefinitionMatch) {
                        _current = evaluator.BarDefinition;
                        _currentIndex = i;
                        return true;
                    }
                }
                return false;
            }

            public void Reset() {
                _current = null;
                _currentIndex = -1;
            }
        }

        public IEnumerator<BarDefinition> GetEnumerator() {
            return new MatchingBarDefinitionsEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        #endregion

        //called by the control when a Condition has changed
        public void OnConditionsChanged(BarDefinition barDefinition) {
            // Only the first evaluator holding that definition is re-evaluated, with notification
            // and outside any session.
            for (int i = 0; i < _evaluators.Length; i++) {
                BarDefinitionConditionsEvaluator evaluator = _evaluators[i];
                if (evaluator.BarDefinition == barDefinition) {
                    evaluator.EvaluateConditions();
                    break;
                }
            }
        }
    }
}
