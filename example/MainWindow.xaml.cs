/*
 * Fills both charts with sample data for the current week: a five-day project whose three tasks
 * are chained end to start, and two resources with reservations. Both sheets open at the same
 * time.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ILOG.Controls.Gantt.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Steps back to Monday, since DayOfWeek counts Sunday as 0: Sunday (0+6)%7 = 6 days
            // back, Wednesday (3+6)%7 = 2. Then it moves to 8:00.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).AddHours(8);

            // 5 × 24 = 120 hours: Monday 8:00 to Saturday 8:00.
            Task project = new Task("Project", null, monday, 5 * 24);
            Task design = new Task("Design", project, monday, 16);
            Task build = new Task("Build", project, monday.AddDays(2), 40);
            Task test = new Task("Test", project, monday.AddDays(4), 8);
            Tasks.ItemsSource = new ObservableCollection<Task> { project, design, build, test };
            Tasks.ConstraintsSource = new ObservableCollection<Constraint>
            {
                new Constraint { From = design, To = build, Type = ConstraintType.EndToStart },
                new Constraint { From = build, To = test, Type = ConstraintType.EndToStart }
            };
            // Minus 8 hours is Monday midnight.
            Tasks.FirstVisibleTime = monday.AddHours(-8);

            Schedule.ItemsSource = new ObservableCollection<Resource>
            {
                new Resource("Alice", new Reservation(monday, 8), new Reservation(monday.AddDays(1), 16)),
                new Resource("Bob", new Reservation(monday.AddDays(2), 24))
            };
            Schedule.FirstVisibleTime = monday.AddHours(-8);
        }
    }
}
