/*
 * Shows one task sheet item by hosting a TimeItemPresenter taken from the row's template and
 * giving it the row's item. The item may be set before or after the template is applied: it is
 * kept in a field and passed to the presenter by the setter or by OnApplyTemplate, whichever runs
 * once the presenter exists. Timeline, bar-definition and bar-style notifications that reach the
 * row are forwarded to the presenter, and are dropped while no template has been applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// Represents a row in the TaskSheet, that shows an underlying TaskSheetItem and corresponding bars.
    /// </summary>
    public class TaskSheetRow : GanttSheetRow
    {
        /// <summary>
        /// The item is also kept here so that one set before the template exists can be given to
        /// the presenter when OnApplyTemplate runs.
        /// </summary>
        private object _taskItem;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSheetRow"/> class.
        /// </summary>
        public TaskSheetRow()
        {
            this.DefaultStyleKey = typeof(TaskSheetRow);
        }

        /// <summary>
        /// Handles the OnApplyTemplate event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a part named RootElement of type TimeItemPresenter: a
            // missing part returns null and the next line throws, and a part of another type fails
            // the cast.
            this.TimeItemPresenter = (TimeItemPresenter)GetTemplateChild("RootElement");
            this.TimeItemPresenter.OwningGanttSheetRow = this;
            this.TimeItemPresenter.TimeItem = _taskItem;
            // Called only after the owning row and the item have been given to the presenter.
            this.TimeItemPresenter.InitializeBarPresenters();
        }

        internal TimeItemPresenter TimeItemPresenter { get; set; }

        #endregion

        #region Task item handling

        /// <summary>
        /// The TaskSheetItem which is displayed by this TaskSheetRow.
        /// </summary>
        internal object TaskItem
        {
            get { return _taskItem; }
            set
            {
                // This is a reference comparison, so assigning the same instance again does
                // nothing.
                if (_taskItem != value)
                {
                    _taskItem = value;
                    if (this.TimeItemPresenter != null)
                    {
                        this.TimeItemPresenter.TimeItem = _taskItem;
                    }
                }
            }

        }

        /// <summary>
        /// Clear this row and prepare it for recycling.
        /// </summary>
        protected internal override void CleanUpRow()
        {
            base.CleanUpRow();
            // The reset goes through the setter, so a presenter that exists also loses the old
            // item.
            this.TaskItem = null;
        }

        #endregion

        #region Reflecting GanttSheet's TimeLine and BarDefinitions to TimeItemPresenter.

        internal override void OnTimeLineChanged()
        {
            // Unlike the bar-definition handlers below, this handler runs the base handler before
            // forwarding.
            base.OnTimeLineChanged();
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnTimeLineChanged();
        }
        internal override void OnBarDefinitionInserted(Int32 index, BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionInserted(index, barDefinition);
        }

        internal override void OnBarDefinitionRemoved(Int32 index, BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionRemoved(index, barDefinition);
        }

        internal override void OnBarDefinitionCollectionCleared()
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionCollectionCleared();
        }

        internal override void OnBarDefinitionTemplateChanged(BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionTemplateChanged(barDefinition);
        }

        internal override void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionLayoutChanged(barDefinition);
        }
        internal override void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionConditionsChanged(barDefinition);
        }
        internal override void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnBarDefinitionStartFinishBindingChanged(barDefinition);
        }
        internal override void OnGanttBarStylePropertyChanged(Style oldStyle, Style newStyle)
        {
            if (this.TimeItemPresenter != null)
                this.TimeItemPresenter.OnGanttBarStylePropertyChanged(oldStyle, newStyle);
        }

        internal override void SetNewRowHeight(double newHeight)
        {
            // The owning sheet must be a TaskSheet here, or the cast throws InvalidCastException.
            // The sheet is told only after the base has applied the new height.
            base.SetNewRowHeight(newHeight);
            ((TaskSheet)this.OwningGanttSheet).OnRowHeightChanged();
        }
        #endregion

    }
}
