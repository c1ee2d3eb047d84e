using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt {

    /// <summary>
    /// Represents a control that defines a GanttChart.
    /// A GanttChart displays on its left-hand side a tree structure of
    /// items organized in a tree structure and optionally displays constraints
    /// between items and some related scheduling elements.
    /// </summary>
    [TemplatePart(Name = GanttSheetPart, Type = typeof(TaskSheet))]
    [TemplatePart(Name = GanttTablePart, Type = typeof(TreeTable))]
    [TemplatePart(Name = TimeScalePart, Type = typeof(TimeScale))]
    [TemplatePart(Name = SplitterElementPart, Type = typeof(GridSplitter))]
    public class GanttChart : HierarchyChart {

        /// <summary>
        /// Creates an instance of GanttChart.
        /// </summary>
        public GanttChart() {
            // DefaultStyleKey makes the control pick up its default template and style from the
            // theme keyed on GanttChart rather than on HierarchyChart.
            DefaultStyleKey = typeof(GanttChart);
        }

        /// <summary>
        /// These names must match the x:Name values in the control template; GetTemplateChild looks
        /// the parts up by these strings.
        /// </summary>
        private const string GanttSheetPart = "GanttSheetElement";
        private const string GanttTablePart = "TreeTableElement";
        private const string TimeScalePart = "TimeScaleElement";
        private const string SplitterElementPart = "GridSplitterElement";

        /// <summary>
        /// Called when parent control's template is applied.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (_sheet != null) {
                _sheet.CreateConstraint -= _sheet_CreateConstraint;
            }
            // The cast throws if the template holds an element of another type under this name. If
            // the template omits the part, _sheet is null and UpdateGanttSheet fails on its first
            // use of it.
            _sheet = (TaskSheet) GetTemplateChild(GanttSheetPart);
            // Values set before the template was applied were parked in the temporary fields; this
            // pushes them to the sheet now that it exists.
            UpdateGanttSheet();
        }

        private TaskSheet _sheet;

        /// <summary>
        /// These fields hold constraint settings made before the template supplies a TaskSheet.
        /// Once _sheet is set, the properties read and write the sheet directly.
        /// </summary>
        private Binding _tmpConstraintTypeBinding;
        private string _fromConstraintPropertyName;
        private string _toConstraintPropertyName;
        /// <summary>
        /// This starts as the sheet's default cursor, so the getter returns the same value before
        /// and after the template is applied.
        /// </summary>
        private FrameworkElement tmpConstraintCursor = TaskSheet._defaultCreateConstraintCursor;

        /// <summary>
        /// Gets the TaskSheet used to display the Gantt chart body.
        /// </summary>
        public TaskSheet TaskSheet {
            get {
                return _sheet;
            }
        }

        /// <summary>
        /// Each template application attaches the CreateConstraint handler to the sheet it finds;
        /// OnApplyTemplate has taken it off the previous sheet.
        /// </summary>
        private void UpdateGanttSheet() {
            // Null means the property was never set, so the sheet keeps its own value. The name
            // fields are not cleared because their setters keep writing them even after the sheet
            // exists.
            if (_fromConstraintPropertyName != null) {
                _sheet.ConstraintOriginPropertyName = _fromConstraintPropertyName;
            }
            if (_toConstraintPropertyName != null) {
                _sheet.ConstraintDestinationPropertyName = _toConstraintPropertyName;
            }
            if (_tmpConstraintTypeBinding != null) {
                _sheet.ConstraintTypeBinding = _tmpConstraintTypeBinding;
                // The binding is cleared after hand-off, so a later template sheet gets it only if
                // it was set again before that.
                _tmpConstraintTypeBinding = null;
            }
            // This is always assigned, unlike the fields above, because the field starts with the
            // sheet's default and is never null unless set to null.
            _sheet.CreateConstraintCursor = tmpConstraintCursor;
            _sheet.CreateConstraint += _sheet_CreateConstraint;
        }

        /// <summary>
        /// This re-raises the sheet's event with the chart as sender; the same args object is
        /// passed, so changes handlers make to it reach the sheet.
        /// </summary>
        private void _sheet_CreateConstraint(object sender, CreateConstraintEventArgs e) {
            if (CreateConstraint != null) {
                CreateConstraint(this, e);
            }
        }

        /// <summary>
        /// Gets or sets the <c>Style</c> applied to drop indicators that are displayed when creating constraints.
        /// <seealso cref="ConstraintCreationIndicatorStyleProperty"/>
        /// </summary>
        public Style ConstraintCreationIndicatorStyle {
            get {
                return (Style) GetValue(ConstraintCreationIndicatorStyleProperty);
            }
            set {
                SetValue(ConstraintCreationIndicatorStyleProperty, value);
            }
        }

        /// <summary>
        /// <para>
        /// Gets or sets a <c>Binding</c> instance that will be used to create a constraint between two tasks.
        /// </para>
        /// <para>
        /// The constraint type binding part of a new constraint created by the user is not visually updated
        /// if it is not defined using a TwoWay or OneWayToSource <c>Binding</c> instance.
        /// </para>
        /// </summary>
        public Binding ConstraintTypeBinding {
            // The getter and setter route to the sheet once it exists, otherwise to the parked
            // field.
            get {
                if (_sheet != null) {
                    return _sheet.ConstraintTypeBinding;
                }
                return _tmpConstraintTypeBinding;
            }
            set {
                if (_sheet != null) {
                    _sheet.ConstraintTypeBinding = value;
                } else {
                    _tmpConstraintTypeBinding = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the property holding the item which the constraint starts from.
        /// </summary>
        public string ConstraintOriginPropertyName {
            get {
                if (_sheet != null) {
                    return _sheet.ConstraintOriginPropertyName;
                }
                return _fromConstraintPropertyName;
            }
            set {
                // The comparison uses the getter, so after the template is applied it is checked
                // against the sheet's current name and not the parked field.
                if (value != ConstraintOriginPropertyName) {
                    _fromConstraintPropertyName = value;
                    if (_sheet != null) {
                        _sheet.ConstraintOriginPropertyName = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the property holding the item which the constraint points to.
        /// </summary>
        public string ConstraintDestinationPropertyName {
            get {
                if (_sheet != null) {
                    return _sheet.ConstraintDestinationPropertyName;
                }
                return _toConstraintPropertyName;
            }
            set {
                if (value != ConstraintDestinationPropertyName) {
                    _toConstraintPropertyName = value;
                    if (_sheet != null) {
                        _sheet.ConstraintDestinationPropertyName = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <c>IEnumerable</c> instance that declares the constraints source.
        /// </summary>
        public IEnumerable ConstraintsSource {
            get {
                return (IEnumerable) GetValue(ConstraintsSourceProperty);
            }
            set {
                SetValue(ConstraintsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <c>Style</c> instance that will be applied to
        /// the <c>ConstraintLinks</c> in the <c>ConstraintsPresenter</c>.
        /// </summary>
        public Style ConstraintLinkStyle {
            get {
                return (Style) GetValue(ConstraintLinkStyleProperty);
            }
            set {
                SetValue(ConstraintLinkStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets a reference to an object that will be displayed when the user is creating a constraint.
        /// </summary>
        public FrameworkElement CreateConstraintCursor {
            // Before the template is applied this reads the parked cursor; afterwards it reads the
            // sheet, which may differ if the sheet changed its own cursor.
            get {
                if (_sheet == null) {
                    return tmpConstraintCursor;
                }
                return _sheet.CreateConstraintCursor;
            }
            set {
                if (_sheet == null) {
                    tmpConstraintCursor = value;
                } else {
                    _sheet.CreateConstraintCursor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the user is allowed to start the creation of a constraint.
        /// </summary>
        public bool CanCreateConstraint {
            get {
                return (bool) GetValue(CanCreateConstraintProperty);
            }
            set {
                SetValue(CanCreateConstraintProperty, value);
            }
        }


        /// <summary>
        /// Occurs when a constraint creation begins on a task.
        /// </summary>
        public event EventHandler<CreateConstraintEventArgs> CreateConstraint;

        /// <summary>
        /// Identifies the ConstraintCreationIndicatorStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ConstraintCreationIndicatorStyleProperty =
            DependencyProperty.Register("ConstraintCreationIndicatorStyle",
                                        typeof(Style),
                                        typeof(GanttChart),
                                        null);

        /// <summary>
        /// Identifies the ConstraintsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ConstraintsSourceProperty =
            DependencyProperty.Register("ConstraintsSource",
                                        typeof(IEnumerable),
                                        typeof(GanttChart),
                                        null);

        /// <summary>
        /// Identifies the ConstraintLinkStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ConstraintLinkStyleProperty =
            DependencyProperty.Register("ConstraintLinkStyle",
                                        typeof(Style),
                                        typeof(GanttChart),
                                        null);

        /// <summary>
        /// Identifies the CanCreateConstraint dependency property.
        /// </summary>
        public static readonly DependencyProperty CanCreateConstraintProperty =
            DependencyProperty.Register("CanCreateConstraint",
                                        typeof(bool),
                                        typeof(GanttChart),
                                        new PropertyMetadata(true));
    }
}
