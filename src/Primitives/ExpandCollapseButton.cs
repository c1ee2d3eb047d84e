/*
 * A templated control that shows a tree node's expand state and its hover state through two
 * separate visual state groups. Setting Mode fires a change callback that moves the ExpandCollapse
 * group, while mouse enter and leave move the CommonStates group, so the two never overwrite each
 * other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ILOG.Controls.Gantt.Primitives
{
    /// <summary>
    /// Represents a compact toggle button that can be used inside tree-like controls.
    /// </summary>
    [TemplateVisualState(Name = ExpandCollapseButton.StateLeaf, GroupName = ExpandCollapseButton.ExpandCollapseGroup), TemplateVisualState(Name = ExpandCollapseButton.StateCollapsed, GroupName = ExpandCollapseButton.ExpandCollapseGroup), TemplateVisualState(Name = ExpandCollapseButton.StateExpanded, GroupName = ExpandCollapseButton.ExpandCollapseGroup), TemplateVisualState(Name = ExpandCollapseButton.StateMouseOver, GroupName = ExpandCollapseButton.CommonStateGroup), TemplateVisualState(Name = ExpandCollapseButton.StateNormal, GroupName = ExpandCollapseButton.CommonStateGroup)]
    public class ExpandCollapseButton : Control
    {
        /// <summary>
        /// These names must match the state and group names in the control template, or GoToState
        /// finds no state and nothing changes visually.
        /// </summary>
        private const string StateLeaf = "Leaf";
        private const string StateCollapsed = "Collapsed";
        private const string StateExpanded = "Expanded";
        private const string CommonStateGroup = "CommonStates";
        private const string ExpandCollapseGroup = "ExpandCollapse";
        private const string StateMouseOver = "MouseOver";
        private const string StateNormal = "Normal";

        public ExpandCollapseButton()
        {
            // Tells the framework to look up the default template under this control's own type.
            this.DefaultStyleKey = typeof(ExpandCollapseButton);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Runs the base handler first, then switches only the CommonStates group; the expand
            // state set from Mode stays as it is.
            VisualStateManager.GoToState(this, StateMouseOver, true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, StateNormal, true);
        }

        /// <summary>
        /// The identifier of the <see cref="Mode"/> dependency property. 
        /// </summary>
        /// <remarks>
        /// This field is read-only.
        /// </remarks>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode",
            typeof(ExpandCollapseButtonMode),
            typeof(ExpandCollapseButton),
            new PropertyMetadata(ExpandCollapseButtonMode.Leaf, OnModeChanged));

        /// <summary>
        /// Defaults to Leaf; each new value is applied through OnModeChanged.
        /// </summary>
        public ExpandCollapseButtonMode Mode
        {
            get
            {
                return (ExpandCollapseButtonMode)base.GetValue(ExpandCollapseButton.ModeProperty);
            }
            set
            {
                base.SetValue(ExpandCollapseButton.ModeProperty, value);
            }
        }

        /// <summary>
        /// Called by the dependency property system after Mode changes, so it runs for code,
        /// binding and style changes alike.
        /// </summary>
        private static void OnModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var btn = (ExpandCollapseButton)obj;
            btn.UpdateVisualState(true);
        }

        private void UpdateVisualState(bool useTransitions)
        {
            // A Mode value outside the three named cases matches no case, so the current expand
            // state is left unchanged.
            switch (this.Mode)
            {
                case ExpandCollapseButtonMode.Leaf:
                    VisualStateManager.GoToState(this, StateLeaf, useTransitions);
                    break;
                case ExpandCollapseButtonMode.Collapsed:
                    VisualStateManager.GoToState(this, StateCollapsed, useTransitions);
                    break;
                case ExpandCollapseButtonMode.Expanded:
                    VisualStateManager.GoToState(this, StateExpanded, useTransitions);
                    break;
            }
        }
    }
}
