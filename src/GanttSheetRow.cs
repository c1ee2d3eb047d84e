using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// Base class for rows displayed in a GanttSheet
	/// </summary>
	public abstract class GanttSheetRow : Control
	{
		/// <summary>
		/// DependencyProperty for the <see cref="SelectedBackground"/> property.
		/// </summary>
		public static readonly DependencyProperty SelectedBackgroundProperty =
				DependencyProperty.Register("SelectedBackground",
				typeof(Brush),
				typeof(GanttSheetRow),
				new PropertyMetadata(OnSelectedBackgroundPropertyChanged));

		/// <summary>
		/// Set through OwningGanttSheet so the row background always points at the same sheet as
		/// the row.
		/// </summary>
		private GanttSheet _owningGanttSheet;


		/// <summary>
		/// Initializes a new instance of the <see cref="GanttSheetRow"/> class.
		/// </summary>
		protected GanttSheetRow()
		{
			DefaultStyleKey = typeof (GanttSheetRow);
			// The background part is created here, before any template is applied, so
			// RowBackgroundUI is never null once construction ends.
			RowBackgroundUI = new GanttSheetRowBackground();
			RowBackgroundUI.GanttSheetRow = this;
		}

		/// <summary>
		/// Invoke when an application code or internal process (such as a rebuilding layout pass) calls ApplyTemplate. 
		/// In simplest terms, this means the method is called just before a UI element displays in an application. 
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Runs after the base template is applied, so the background is set up against the
			// current template.
			EnsureBackground();
		}

        /// <summary>
        /// Provides the behavior for the Measure pass of Silverlight layout.
        /// Classes can override this method to define their own Measure pass behavior.
        /// </summary>
        /// <param name="availableSize">The available size that this object can give to child objects. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
        /// <returns>The size that this object determines it needs during layout, based on its calculations of the allocated sizes for child objects; or based on other considerations, such as a fixed container size.</returns>
        protected override Size MeasureOverride(Size availableSize)
		{
			return base.MeasureOverride(availableSize);
		}

		internal GanttSheet OwningGanttSheet
		{
			get { return _owningGanttSheet; }
			set
			{
				_owningGanttSheet = value;
				// Keeps the background's sheet in step with the row's; setting null here also
				// detaches the background.
				RowBackgroundUI.OwningGanttSheet = value;
			}
		}

		internal GanttSheetRowBackground RowBackgroundUI { get; set; }

		internal int Index { get; set; }


		internal void EnsureBackground()
		{
			RowBackgroundUI.EnsureBackground();
		}

		internal void EnsureRowStyle(Style oldValue, Style newValue)
		{
			// A null new style is ignored, so clearing the sheet-level style leaves the current
			// row style in place.
			if (newValue != null)
			{
				// Replaces only a style that is unset or still equal to the old sheet-level style,
				// so a style set on this row by other code is kept.
				if (Style == null || Style == oldValue)
				{
					Style = newValue;
				}
			}
		}

		internal virtual void OnTimeLineChanged()
		{
		}

		/// <summary>
		/// Row and background must share the same height, or the background would no longer line up
		/// with the row's bars.
		/// </summary>
		internal virtual void SetNewRowHeight(double newHeight)
		{
			Height = newHeight;
			InvalidateMeasure();

			if (RowBackgroundUI != null)
			{
				RowBackgroundUI.Height = newHeight;
				RowBackgroundUI.InvalidateMeasure();
			}
		}

		/// <summary>
		/// Gets or sets the brush to apply to the background of this row when it is selected.
		/// </summary>
		public Brush SelectedBackground
		{
			get { return (Brush) GetValue(SelectedBackgroundProperty); }
			set { SetValue(SelectedBackgroundProperty, value); }
		}

		private static void OnSelectedBackgroundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var row = obj as GanttSheetRow;
			// Copies the brush across on every change, so the background's value always matches
			// the row's.
			row.RowBackgroundUI.SelectedBackground = row.SelectedBackground;
		}

		internal virtual void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
		{
		}

		internal virtual void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
		{
		}

		internal virtual void OnBarDefinitionCollectionCleared()
		{
		}

		internal virtual void OnBarDefinitionTemplateChanged(BarDefinition barDefinition)
		{
		}

		internal virtual void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
		{
		}

		internal virtual void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
		}

		internal virtual void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
		}

		internal virtual void OnGanttBarStylePropertyChanged(Style oldStyle, Style newStyle)
		{
		}

		/// <summary>
		/// Detaches the row from its sheet and its data; derived rows call this base first, then
		/// release their own items.
		/// </summary>
		protected internal virtual void CleanUpRow()
		{
			this.OwningGanttSheet = null;
			this.DataContext = null;
		}
	}
}
