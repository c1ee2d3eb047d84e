using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace ILOG.Controls.Gantt {
    /// <summary>
    /// This class represents the control used to display tooltips while moving or resizing
    /// a bar in a GanttChart. It's based on a popup that has its location automatically
    /// updated based on the size of its displayed content.
    /// </summary>
    public class EditingToolTip : ContentControl {

        private Point _location;
        private Popup _parentPopup;

        /// <summary>
        /// Creates an instance of EditingToolTip.
        /// </summary>
        public EditingToolTip() {
            DefaultStyleKey = typeof(EditingToolTip);
            // The popup sits above the anchor point, so its offset depends on the tooltip's height
            // and must follow size changes.
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            UpdatePopupPosition();
        }

        private void UpdatePopupPosition() {
            if (_parentPopup != null) {
                _parentPopup.HorizontalOffset = _location.X;
                // The bottom edge sits at the point; the tooltip grows upward from the cursor.
                _parentPopup.VerticalOffset = _location.Y - ActualHeight;
            }
        }

        /// <summary>
        /// The location is set after the popup exists, so the first UpdatePopupPosition has a popup
        /// to move.
        /// </summary>
        internal void OpenAt(Point p) {
            EnsureParentPopup();
            Location = p;
            ParentPopup.IsOpen = true;
        }

        /// <summary>
        /// Before the first OpenAt there is no popup, so this does nothing.
        /// </summary>
        internal void Hide() {
            if (ParentPopup != null)
                ParentPopup.IsOpen = false;
        }

        private void EnsureParentPopup() {
            if (_parentPopup == null) {
                // The popup and the tooltip ignore hit testing so that they never catch the mouse
                // from the bar being dragged beneath them. The tooltip is also kept out of tab
                // order.
                _parentPopup = new Popup();
                _parentPopup.IsOpen = false; 
                _parentPopup.IsHitTestVisible = false;
                _parentPopup.Child = this;
                IsHitTestVisible = false;
                IsTabStop = false;
            }
        }

        private Popup ParentPopup {
            get {
                return _parentPopup;
            }
        }

        private Point Location {
            get { 
                return _location;
            }
            set {
                // The check skips repositioning when the drag point is unchanged.
                if (_location != value) {
                    _location = value;
                    UpdatePopupPosition();
                }
            }
        }
        
        /// <summary>
        /// The template is loaded once and shared by every instance; each tooltip still gets its
        /// own content from LoadContent.
        /// </summary>
        private static DataTemplate _defaultDataTemplate;

        internal void SetDefaultTooltip() {
            if (_defaultDataTemplate == null) {
                _defaultDataTemplate = (DataTemplate) ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.DefaultEditingTooltip.xaml");
            }
            Content = _defaultDataTemplate.LoadContent();
        }

        internal void SetEditingData(object item, DateTime start, DateTime end) {
            // One data object is reused across updates, so bindings in the template stay attached
            // and update through PropertyChanged.
            EditingBarData data = DataContext as EditingBarData;
            if (data == null) {
                data = new EditingBarData();
                DataContext = data;
            }
            data.Start = start;
            data.Finish = end;
            data.Item = item;
        }
    }

    /// <summary>
    /// Represents a data container that's used as the DataContext while dragging
    ///  a GanttBar in a GanttChart.
    /// </summary>
    public class EditingBarData : INotifyPropertyChanged {
        private DateTime _start;
        private DateTime _finish;
        private object _item;

        /// <summary>
        /// An internal constructor means only the chart creates these; consumers only read them.
        /// </summary>
        internal EditingBarData() { }

        /// <summary>
        /// Gets the start time according to the cursor location during the drag operation.
        /// </summary>
        public DateTime Start {
            get {
                return _start;
            }
            internal set {
                // Each property raises PropertyChanged only on a real change, to limit binding
                // updates while dragging.
                if (_start != value) {
                    _start = value;
                    OnPropertyChanged("Start");
                }
            }
        }

        /// <summary>
        /// Gets the finish time according to the cursor location during the drag operation.
        /// </summary>
        public DateTime Finish {
            get {
                return _finish;
            }
            internal set {
                if (_finish != value) {
                    _finish = value;
                    OnPropertyChanged("Finish");
                }
            }
        }

        /// <summary>
        /// Gets the scheduled item being edited.
        /// </summary>
        public object Item {
            get {
                return _item;
            }
            internal set {
                // This compares references; an equal but distinct item still raises the change.
                if (_item != value) {
                    _item = value;
                    OnPropertyChanged("Item");
                }
            }
        }

        private void OnPropertyChanged(string propertyName) {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Occurs when a property of the instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
