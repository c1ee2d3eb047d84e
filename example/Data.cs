/*
 * Plain data for the charts: tasks with a parent, start and finish; links between two tasks; and
 * resources that hold reservations. Notifier.Set is the only path by which Task and Reservation
 * change their fields, so every edit raises PropertyChanged. A Task stores only its start and
 * finish, and Duration is computed from them, which is why each change to either end also
 * announces Duration.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ILOG.Controls.Gantt.Example
{
    /// <summary>
    /// Raises PropertyChanged so that edits made with the mouse show in the table and the sheet.
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores value first, then raises PropertyChanged once per name in the given order. It
        /// raises even when the value is unchanged, and with no names it only stores.
        /// </summary>
        protected void Set<T>(ref T field, T value, params string[] names)
        {
            field = value;
            foreach (string name in names)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class Task : Notifier
    {
        private DateTime _start;
        private DateTime _finish;
        private bool _done;

        public Task(string name, Task parent, DateTime start, double hours)
        {
            Name = name;
            Parent = parent;
            _start = start;
            // Finish is start plus hours, e.g. Monday 8:00 plus 16 hours gives Tuesday 0:00.
            _finish = start.AddHours(hours);
        }

        public string Name { get; set; }

        public Task Parent { get; set; }

        public DateTime Start
        {
            get { return _start; }
            // Finish stays fixed, so a later start shortens the task, e.g. 8:00–16:00 becomes
            // 10:00–16:00.
            set { Set(ref _start, value, "Start", "Duration"); }
        }

        public DateTime Finish
        {
            get { return _finish; }
            set { Set(ref _finish, value, "Finish", "Duration"); }
        }

        public TimeSpan Duration
        {
            get { return _finish - _start; }
            // Goes through Finish, so Finish and Duration are raised while Start stays put; a
            // negative value places Finish before Start.
            set { Finish = _start + value; }
        }

        public bool Done
        {
            get { return _done; }
            set { Set(ref _done, value, "Done"); }
        }
    }

    public class Constraint
    {
        public Task From { get; set; }

        public Task To { get; set; }

        public ConstraintType Type { get; set; }
    }

    public class Reservation : Notifier
    {
        private DateTime _start;
        private DateTime _finish;

        public Reservation(DateTime start, double hours)
        {
            _start = start;
            _finish = start.AddHours(hours);
        }

        public DateTime Start
        {
            get { return _start; }
            set { Set(ref _start, value, "Start"); }
        }

        public DateTime Finish
        {
            get { return _finish; }
            set { Set(ref _finish, value, "Finish"); }
        }
    }

    public class Resource
    {
        public Resource(string name, params Reservation[] reservations)
        {
            Name = name;
            // Copies the given reservations in order; none given yields an empty collection.
            Reservations = new ObservableCollection<Reservation>(reservations);
        }

        public string Name { get; set; }

        public ObservableCollection<Reservation> Reservations { get; private set; }
    }
}
