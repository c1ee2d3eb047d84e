using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
    /// <summary>
    /// A control hosting a <see cref="ILOG.Controls.Gantt.ScheduleSheet"/> and a <see cref="ILOG.Controls.Gantt.GanttTimeline"/>.
    /// </summary>
    /// <In_Namespace_And_Assembly Namespace="ILOG.Controls.Gantt" />
    public class ScheduleChart : HierarchyChart {
        /// <summary>
        /// Initializes a new instance of the ScheduleChart class.
        /// </summary>
        public ScheduleChart() {
            DefaultStyleKey = typeof(ScheduleChart);
        }

        /// <summary>
        /// Called when the template for this control has been applied.  Override to provide code to work with the newly applied template.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // A binding set before the template was applied is kept aside and handed to the sheet
            // only now, once the ScheduleSheet exists.
            if (_tmpTimeItemsBinding != null)
                this.ScheduleSheet.TimeItemsBinding = _tmpTimeItemsBinding;
            // The sheet's event is forwarded so that subscribers to the chart see the chart as
            // sender rather than the inner sheet.
            this.ScheduleSheet.ReassignItem += new EventHandler<ReassignItemEventArgs>(ScheduleSheet_ReassignItem);

        }
        /// <summary>
        /// Raised when an existing item has been reassigned. <see cref="ILOG.Controls.Gantt.ReassignItemEventArgs"/>
        /// </summary>
        public event EventHandler<ReassignItemEventArgs> ReassignItem;

        private void ScheduleSheet_ReassignItem(object sender, ReassignItemEventArgs e) {
            if (ReassignItem != null)
                ReassignItem(this, e);
        }

        #region CanReassignItem
        /// <summary>
        /// Gets or sets whether the end-user can reassign an item.
        /// </summary>
        public bool CanReassignItem {
            get { return (bool)GetValue(CanReassignItemProperty); }
            set { SetValue(CanReassignItemProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="P:CanReassignItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanReassignItemProperty =
            DependencyProperty.Register("CanReassignItem", typeof(bool), typeof(ScheduleChart),
            new PropertyMetadata(false));
        #endregion

        #region CanCopyItem
        /// <summary>
        /// Gets or sets whether the end-user can copy an item.
        /// </summary>
        public bool CanCopyItem {
            get { return (bool)GetValue(CanCopyItemProperty); }
            set { SetValue(CanCopyItemProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ScheduleChart.CanCopyItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanCopyItemProperty =
            DependencyProperty.Register("CanCopyItem", typeof(bool), typeof(ScheduleChart),
            new PropertyMetadata(false));
        #endregion

        #region ReassignItemMode
        /// <summary>
        /// Gets or sets the way the end-user can reassign an item.
        /// </summary>
        public ReassignmentMode ReassignItemMode {
            get { return (ReassignmentMode)GetValue(ReassignItemModeProperty); }
            set { SetValue(ReassignItemModeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ScheduleChart.ReassignItemMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReassignItemModeProperty =
            DependencyProperty.Register("ReassignItemMode", typeof(ReassignmentMode), typeof(ScheduleChart),
            new PropertyMetadata(ReassignmentMode.WithKeyboardOnly));
        #endregion

        /// <summary>
        /// Gets the child ScheduleSheet.
        /// </summary>
        public ScheduleSheet ScheduleSheet {
            // Null until the template has been applied, or when the GanttSheet is not a
            // ScheduleSheet; callers must check.
            get { return GanttSheet as ScheduleSheet; }
        }

        /// <summary>
        /// Gets or sets the binding used to compute the time items displayed inside the sheet's time zones.
        /// <IMG SRC="images\ScheduleChart_TimeItems.png"/>
        /// </summary>
        public System.Windows.Data.Binding TimeItemsBinding {
            get {
                // Reads from the sheet once it exists, otherwise returns the binding held for
                // later so that a get right after a set is consistent.
                if (ScheduleSheet != null)
                    return ScheduleSheet.TimeItemsBinding;
                return _tmpTimeItemsBinding;
            }
            set {
                if (ScheduleSheet != null) {
                    ScheduleSheet.TimeItemsBinding = value;
                }
                else {
                    // Held until OnApplyTemplate runs; a value stored here after the template is
                    // applied is never pushed to the sheet.
                    _tmpTimeItemsBinding = value;
                }
            }
        }
        private Binding _tmpTimeItemsBinding = null;

    }
}
