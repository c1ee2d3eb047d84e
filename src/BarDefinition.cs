using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt {
    /// <summary>
    /// Describes how to display a bar. 
    /// </summary>
    public class BarDefinition : DependencyObject {
        private Binding _startBinding;
        private Binding _finishBinding;

        private DataTemplate _rightTemplate;
        private DataTemplate _leftTemplate;
        private DataTemplate _barTemplate;

        private HorizontalBarAlignment _hAlignment;
        private VerticalAlignment _vAlignment = VerticalAlignment.Center;

        private Thickness _margin;
        private Thickness _barMargin;

        private object _editingToolTip;
        private EditingToolTip _toolTip;

        private ConditionCollection _barConditions;

        private bool _canConnectConstraints = true;
        private VerticalAlignment _leftPresenterVerticalAlignment;
        private VerticalAlignment _rightPresenterVerticalAlignment;
        private VerticalAlignment _barPresenterVerticalAlignment;

        /// <summary>Initializes a new instance of the BarDefinition class.</summary>
        public BarDefinition() {
            // Defaults let the end-user move, resize and connect bars and show the editing tooltip
            // unless the definition opts out.
            BarMovingMode = BarMovingMode.ChangeStartAndFinish;
            CanMoveBar = CanResizeBar = true;
            ShowEditingToolTip = true;
            AllowConstraintLinkConnection = true;
            _barPresenterVerticalAlignment = _leftPresenterVerticalAlignment = _rightPresenterVerticalAlignment = VerticalAlignment.Center;
        }


        internal GanttSheet OwningGanttSheet { get; set; }

        internal double BarLeftOffset {
            get {
                // Negated so a positive left bar margin pulls the bar start leftwards; for
                // example, a left margin of 4 gives an offset of -4.
                return -_barMargin.Left;
            }
        }

        internal double BarRightOffset {
            get {
                return -_barMargin.Right;
            }
        }

        #region HorizontalAlignment
        /// <summary>
        /// Gets or sets a value indicating how to horizontally align the bar.
        /// </summary>
        /// <Remark>Please have a look at the samples to see how the bar can be aligned.</Remark>
        public HorizontalBarAlignment HorizontalAlignment {
            get { return _hAlignment; }
            set {
                if (_hAlignment != value) {
                    _hAlignment = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion

        #region Margin
        /// <summary>
        /// Gets or sets the offset depending on the <see cref="P:HorizontalAlignment"/> and 
        /// the <see cref="P:VerticalAlignment"/>.
        /// </summary>
        public Thickness Margin {
            get { return _margin; }
            set {
                if (_margin != value) {
                    _margin = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion

        #region BarMargin
        /// <summary>
        /// Gets or sets the bar margins.
        /// </summary>
        public Thickness BarMargin {
            get { return _barMargin; }
            set {
                if (_barMargin != value) {
                    _barMargin = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating how to align vertically the bar.
        /// </summary>
        /// <Remark>Please have a look at the samples to see how the bar can be aligned.</Remark>
        public VerticalAlignment VerticalAlignment {
            get { return _vAlignment; }
            set {
                if (_vAlignment != value) {
                    _vAlignment = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }

        #region BarPresenterVerticalAlignment
        /// <summary>
        /// Gets or sets the bar vertical alignment.
        /// </summary>
        public VerticalAlignment BarPresenterVerticalAlignment {
            get { return _barPresenterVerticalAlignment; }
            set {
                if (_barPresenterVerticalAlignment != value) {
                    _barPresenterVerticalAlignment = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion


        #region LeftPresenterVerticalAlignment
        /// <summary>
        /// Gets or sets the left presenter vertical alignment.
        /// </summary>
        public VerticalAlignment LeftPresenterVerticalAlignment {
            get { return _leftPresenterVerticalAlignment; }
            set {
                if (_leftPresenterVerticalAlignment != value) {
                    _leftPresenterVerticalAlignment = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion

        #region RightPresenterVerticalAlignment
        /// <summary>
        /// Gets or sets the right presenter vertical alignment.
        /// </summary>
        public VerticalAlignment RightPresenterVerticalAlignment {
            get { return _rightPresenterVerticalAlignment; }
            set {
                if (_rightPresenterVerticalAlignment != value) {
                    _rightPresenterVerticalAlignment = value;
                    OnBarDefinitionLayoutChanged();
                }
            }
        }
        #endregion

        #region BarDefinitionName
        /// <summary>
        /// Gets or sets the name of the bar definition.
        /// </summary>
        public string BarDefinitionName {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Only a definition owned by a sheet forwards layout changes, so edits made before
        /// insertion into a collection cause no relayout.
        /// </summary>
        private void OnBarDefinitionLayoutChanged() {
            if (OwningGanttSheet != null) {
                OwningGanttSheet.OnBarDefinitionLayoutChanged(this);
            }
        }

        #region CanMoveBar
        /// <summary>
        /// Gets or sets a value indicating whether the bar can be moved by the end-user.
        /// </summary>
        public bool CanMoveBar {
            get;
            set;
        }
        #endregion

        #region AllowBarConnection
        /// <summary>
        /// Specifies whether a constraint link can be created from or to the bars.
        /// </summary>
        public bool AllowConstraintLinkConnection {
            get { return _canConnectConstraints; }
            set {
                if (_canConnectConstraints != value) {
                    _canConnectConstraints = value;
                    if (OwningGanttSheet != null)
                        OwningGanttSheet.OnBarDefinitionCanConnectConstraintsChanged(this);
                }
            }
        }
        #endregion

        #region CanResizeBar
        /// <summary>
        /// Gets or sets a value indicating whether the bar can be resized by the end-user.
        /// </summary>
        public bool CanResizeBar {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// A hit at the end prefers resizing, then falls back to moving; elsewhere only moving is
        /// offered. Each mode needs both its flag and a writable binding on the item: resizing
        /// needs Finish, moving needs Start.
        /// </summary>
        internal BarInteractionMode GetInteractionMode(bool hitTestAtEnd, object item) {
            if (hitTestAtEnd) {
                if (CanResizeBar && !PropertyUtil.IsBindingReadOnly(FinishBinding, item))
                    return BarInteractionMode.ResizeAtEnd;
                if (CanMoveBar && !PropertyUtil.IsBindingReadOnly(StartBinding, item))
                    return BarInteractionMode.Move;
                return BarInteractionMode.None;
            }
            else {
                if (CanMoveBar && !PropertyUtil.IsBindingReadOnly(StartBinding, item))
                    return BarInteractionMode.Move;
                return BarInteractionMode.None;
            }
        }

        #region ShowEditingToolTip
        /// <summary>
        /// Gets or sets a value that indicates whether the bar shows a tooltip with the value
        /// during drag and drop.
        /// </summary>
        /// <Remark>Please have a look at the samples to see the editing tool tip in action.</Remark>
        public bool ShowEditingToolTip {
            get;
            set;
        }
        #endregion

        #region Templates

        /// <summary>
        /// Gets or sets the template used to display the bar.
        /// </summary>
        public DataTemplate BarTemplate {
            get { return _barTemplate; }
            set {
                if (value != _barTemplate) {
                    _barTemplate = value;
                    if (OwningGanttSheet != null) {
                        OwningGanttSheet.OnBarDefinitionTemplateChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the data template applied on the moving bar in the area hosting bars
        /// on the right.
        /// </summary>
        public DataTemplate RightTemplate {
            get { return _rightTemplate; }
            set {
                if (_rightTemplate != value) {
                    _rightTemplate = value;
                    if (OwningGanttSheet != null)
                        OwningGanttSheet.OnBarDefinitionTemplateChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the data template applied on the moving bar in the area hosting bars
        /// on the left.
        /// </summary>
        public DataTemplate LeftTemplate {
            get { return _leftTemplate; }
            set {
                if (_leftTemplate != value) {
                    _leftTemplate = value;
                    if (OwningGanttSheet != null)
                        OwningGanttSheet.OnBarDefinitionTemplateChanged(this);
                }
            }
        }
        #endregion

        #region Tooltip
        /// <summary>
        /// Gets or sets the tooltip displayed when the bar is being moved.
        /// </summary>
        public object EditingToolTip {
            get { return _editingToolTip; }
            set {
                if (_editingToolTip != value) {
                    _editingToolTip = value;
                    // Drops the cached tooltip so that GetEditingToolTip rebuilds it from the new
                    // value.
                    _toolTip = null;
                }
            }
        }

        internal EditingToolTip GetEditingToolTip() {
            if (_toolTip == null) {
                // An EditingToolTip supplied directly is used as is; any other non-null value
                // becomes the content of a new one, and null yields the default tooltip.
                _toolTip = this.EditingToolTip as EditingToolTip;
                if (_toolTip == null) {
                    _toolTip = new EditingToolTip();
                    if (this.EditingToolTip != null)
                        _toolTip.Content = this.EditingToolTip;
                    else
                        _toolTip.SetDefaultTooltip();
                }
            }

            return _toolTip;
        }
        #endregion

        #region Conditions

        /// <summary>
        /// Gets the collection of conditions used to evaluate whether the bar definition is applicable.
        /// </summary>
        public ObservableCollection<Condition> Conditions {
            // Created lazily and tied to this definition so that every edit to the collection
            // notifies the owning sheet.
            get {
                if (_barConditions == null)
                    _barConditions = new ConditionCollection(this);
                return _barConditions;
            }
        }

        internal void OnBarDefinitionConditionsChanged() {
            if (OwningGanttSheet != null)
                OwningGanttSheet.OnBarDefinitionConditionsChanged(this);
        }

        #endregion

        #region Start-Finish Bindings
        /// <summary>
        /// Gets or sets the start and finish bindings
        /// </summary>
        public Binding StartBinding {
            get { return _startBinding; }
            set {
                if (value != _startBinding) {
                    _startBinding = value;
                    if (_startBinding != null) {
                        // Validation errors are turned off on the binding so that edits which fail
                        // to convert do not raise validation notifications.
                        _startBinding.NotifyOnValidationError = false;
                        _startBinding.ValidatesOnExceptions = false;
                    }
                    if (OwningGanttSheet != null)
                        OwningGanttSheet.OnBarDefinitionStartFinishBindingChanged(this);
                }
            }

        }

        /// <summary>
        /// Gets or sets the finish binding. <see cref="P:StartBinding"/>
        /// </summary>
        public Binding FinishBinding {
            get { return _finishBinding; }
            set {
                if (value != _finishBinding) {
                    _finishBinding = value;
                    if (_finishBinding != null) {
                        _finishBinding.NotifyOnValidationError = false;
                        _finishBinding.ValidatesOnExceptions = false;
                    }
                    if (OwningGanttSheet != null)
                        OwningGanttSheet.OnBarDefinitionStartFinishBindingChanged(this);
                }
            }
        }
        #endregion

        #region Cursors

        /// <summary>
        /// Shared by all definitions and used whenever MoveCursor or ResizeCursor is left null.
        /// </summary>
        static readonly FrameworkElement _moveCursor = ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.MoveCursor.xaml") as FrameworkElement;
        static readonly FrameworkElement _resizeCursor = ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.ResizeCursor.xaml") as FrameworkElement;

        /// <summary>
        /// Gets or sets the cursor displayed to move the bar.
        /// </summary>
        public FrameworkElement MoveCursor {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cursor displayed to resize the bar.
        /// </summary>
        public FrameworkElement ResizeCursor {
            get;
            set;
        }
        #endregion

        #region BarMovingMode

        /// <summary>
        /// Gets or sets a value indicating how to move a bar
        /// </summary>
        public BarMovingMode BarMovingMode {
            get;
            set;
        }
        #endregion

        internal FrameworkElement GetEditingCursor(BarInteractionMode action) {
            switch (action) {
                case BarInteractionMode.Move:
                    return MoveCursor != null ? MoveCursor : _moveCursor;
                case BarInteractionMode.ResizeAtEnd:
                    return ResizeCursor != null ? ResizeCursor : _resizeCursor;
                default:
                    return null;
            }
        }
    }


    /// <summary>
    /// Keeps each definition's OwningGanttSheet in step with its membership and reports every
    /// change to the sheet.
    /// </summary>
    internal sealed class BarDefinitionCollection : ObservableCollection<BarDefinition> {
        private GanttSheet _owningSheet;

        public BarDefinitionCollection(GanttSheet owningSheet) {
            _owningSheet = owningSheet;
        }

        protected override void InsertItem(int index, BarDefinition barDefinition) {
            // A definition can belong to only one sheet at a time; it must be removed before it is
            // inserted elsewhere.
            if (barDefinition.OwningGanttSheet != null) {
                throw new InvalidOperationException("bar definition cannot be re-assigned to another Gantt Chart");
            }

            base.InsertItem(index, barDefinition);
            // The owner is set only after the base insert, so the sheet's insert callback sees the
            // definition already in the collection.
            barDefinition.OwningGanttSheet = _owningSheet;
            _owningSheet.OnBarDefinitionInserted(index, barDefinition);
        }

        protected override void RemoveItem(int index) {
            BarDefinition barDefinition = this[index];
            base.RemoveItem(index);
            // The owner is cleared after the callback, so the sheet can still identify the
            // definition while handling its removal.
            _owningSheet.OnBarDefinitionRemoved(index, barDefinition);
            barDefinition.OwningGanttSheet = null;
        }

        protected override void ClearItems() {
            foreach (BarDefinition barDefinition in this) {
                // Owners are detached before the base clear empties the list; the sheet then gets
                // one clear notification rather than one per item.
                barDefinition.OwningGanttSheet = null;
            }

            base.ClearItems();
            _owningSheet.OnBarDefinitionCollectionCleared();
        }

        protected override void SetItem(int index, BarDefinition item) {
            // Replacing an item is not supported, so ownership never has to be moved between two
            // definitions in a single step.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Describes a property value that an item must have for a bar definition to apply.
    /// </summary>
    public sealed class Condition {
        /// <summary>
        /// Gets or sets the name of the property to test.
        /// </summary>
        public string Property {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the expected value of the property.
        /// </summary>
        public object Value {
            get;
            set;
        }
    }

    internal sealed class ConditionCollection : ObservableCollection<Condition> {
        private BarDefinition _parent;

        internal ConditionCollection(BarDefinition parent) {
            _parent = parent;
        }

        protected override void ClearItems() {
            base.ClearItems();
            _parent.OnBarDefinitionConditionsChanged();
        }

        protected override void RemoveItem(int index) {
            base.RemoveItem(index);
            _parent.OnBarDefinitionConditionsChanged();
        }

        protected override void InsertItem(int index, Condition item) {
            base.InsertItem(index, item);
            _parent.OnBarDefinitionConditionsChanged();
        }

        protected override void SetItem(int index, Condition item) {
            base.SetItem(index, item);
            _parent.OnBarDefinitionConditionsChanged();
        }
    }
}
