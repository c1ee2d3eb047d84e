using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The bar is the visual presentation of a task, more precisely the visual part that is created on the screen
    /// base on the start time and the end time of the task. Although the <see cref="GanttBar"/> is a
    /// <see cref="ContentControl"/> and you can use <see cref="ContentControl.ContentTemplate"/> property or
    /// you can define the <see cref="GanttSheet.ItemStyle"/> style for the first time level, normally, you will not
    /// need to do so. Instead, using templates allow you to customize the presentation of the tasks by customizing the
    /// template behind the presenter (<see cref="BarPresenter"/>) with data templates for instance. 
    /// If you prefer customizing the presentation via style, you will prefer using data templates to using styles.
    /// </summary>
    /// <seealso cref="GanttSheet"/>
    /// <seealso cref="GanttSheetRow"/>
    /// <seealso cref="GanttSheet.BarPresenterPrepared"/>
    /// <seealso cref="GanttSheet.ItemStyle"/>
    /// <seealso cref="BarDefinition"/>
    /// <seealso cref="Content"/>
    /// <seealso cref="ContentControl.ContentTemplate"/>
    public class GanttBar : ContentControl
    {
        /// <summary>
        /// Set whenever the template or content changes; the tooltip workaround then runs once on
        /// the next mouse enter rather than on every enter.
        /// </summary>
        private bool _templateHasChanged;
        
        public GanttBar()
        {
            DefaultStyleKey = typeof(GanttBar);
        }

        internal DataTemplate BarTemplate
        {
            get { return ContentTemplate; }
            set
            {
                ContentTemplate = value;
                _templateHasChanged = true;
            }
        }
        internal BarDefinition BarDefinition
        {
            get
            {
                if (OwningBarPresenter == null)
                {
                    return null;
                }
                return OwningBarPresenter.BarDefinition;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            _templateHasChanged = true;
        }

        internal BarPresenter OwningBarPresenter { get; set; }

        /// <summary>
        /// Unlike BarDefinition, this does not check for a missing owner and throws when
        /// OwningBarPresenter is null.
        /// </summary>
        internal GanttSheet OwningGanttSheet {
            get { return OwningBarPresenter.OwningGanttSheet; }
        }

        /// <summary>
        /// Start and Finish read and write the owning presenter's dependency properties, so setting
        /// them here moves the bar and goes through any two-way binding.
        /// </summary>
        internal System.DateTime Start
        {
            get { return OwningBarPresenter.Start; }
            set { OwningBarPresenter.Start = value; }
        }
        internal System.DateTime Finish
        {
            get { return OwningBarPresenter.Finish; }
            set { OwningBarPresenter.Finish = value; }
        }

        #region --- Overridden ---


        /// <summary>
        /// The sheet is told only when no earlier handler marked the event handled, so a template
        /// can consume the click itself.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && OwningGanttSheet != null)
            {
                OwningGanttSheet.HandleBarMouseLeftButtonDown(this, e);
            }
        }


        /// <summary>
        /// Move and leave are forwarded even when already handled, keeping the sheet's hover
        /// tracking consistent.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (OwningGanttSheet != null)
            {
                OwningGanttSheet.HandleBarMouseMove(this, e);
            }
        }


        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (OwningGanttSheet != null)
            {
                OwningGanttSheet.HandleBarMouseLeave(this, e);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (_templateHasChanged)
            {
                _templateHasChanged = false;
                ElementUtil.FixToolTipsBug(this);
            }
            if (OwningGanttSheet != null)
            {
                OwningGanttSheet.HandleBarMouseEnter(this, e);
            }
        }

        #endregion
        #region State Management

        /// <summary>
        /// State names must match the visual states declared in the bar's control template; an
        /// unknown name leaves the look unchanged.
        /// </summary>
        internal void GoToNormalState()
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }
        internal void GoToMouseOverState()
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }
        internal void GoToUnSelectedState()
        {
            VisualStateManager.GoToState(this, "UnSelected", true);
        }
        internal void GoToSelectedState()
        {
            VisualStateManager.GoToState(this, "Selected", true);
        }

        #endregion


    }
}
