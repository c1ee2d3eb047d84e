/*
 * Keeps one TimeItemInfo per element of the bound TimeItems collection, and forwards sheet-level
 * changes to those infos and to the templated TimeItemsPresenter. Setting TimeItems moves the
 * collection-changed subscription to the new collection and rebuilds the info list. Later Add,
 * Remove, Replace and Reset notifications update the list and then invalidate the presenter. Bar
 * definition events go first to every info and then to the presenter. The presenter is null until
 * OnApplyTemplate runs, so each forward checks it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// Represents a row in a GanttSheet that presents information
	/// about time items with a TimeItemsPresenter.
	/// </summary>
	public class ScheduleSheetRow : GanttSheetRow
	{
		/// <summary>
		/// DependencyProperty for the <see cref="TimeItems"/> property.
		/// </summary>
		public static readonly DependencyProperty TimeItemsProperty =
				DependencyProperty.Register("TimeItems",
				typeof(IEnumerable),
				typeof(ScheduleSheetRow),
				new PropertyMetadata(OnTimeItemsPropertyChanged));

		private TimeItemsPresenter _presenter;
		/// <summary>
		/// Kept in the same order as TimeItems when rebuilt by CreateTimeItemInfos, while Add
		/// notifications append to its end.
		/// </summary>
		internal TimeItemInfoList _timeItemInfos = new TimeItemInfoList();


		/// <summary>
		/// Initializes a new instance of the <see cref="ScheduleSheetRow"/> class.
		/// </summary>
		public ScheduleSheetRow()
		{
			DefaultStyleKey = typeof (ScheduleSheetRow);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Found by the template part name TimeItemsPresenter and given this row as its owner.
			_presenter = GetTemplateChild("TimeItemsPresenter") as TimeItemsPresenter;
			_presenter.OwningScheduleSheetRow = this;
		}

		internal override void OnTimeLineChanged()
		{
			base.OnTimeLineChanged();
			// Before OnApplyTemplate there is no presenter; the new one lays out at the current
			// time line.
			if (_presenter != null)
			{
				_presenter.OnTimeLineChanged();
			}
		}

		public IEnumerable TimeItems
		{
			get { return (IEnumerable) GetValue(TimeItemsProperty); }
			set { SetValue(TimeItemsProperty, value); }
		}

		private static void OnTimeItemsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var row = obj as ScheduleSheetRow;
			// Unsubscribing stops the old collection's later changes from reaching this row. A
			// plain IEnumerable without change notification is read only here, when the property
			// is set.
			INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
			if (oldCollection != null)
			{
				oldCollection.CollectionChanged -= row.OnTimeItemsCollectionChanged;
			}

			INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
			if (newCollection != null)
			{
				newCollection.CollectionChanged += row.OnTimeItemsCollectionChanged;
			}

			// The info list is brought in line with the new value before the presenter is
			// invalidated.
			row.CreateTimeItemInfos();
			row.InvalidatePresenters();
		}

		private void OnTimeItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:

					// New items are appended to the end of the info list, whatever position they
					// took in the collection.
					foreach (object item in e.NewItems)
					{
						var timeItemInfo = new TimeItemInfo(item, this);
						_timeItemInfos.Add(timeItemInfo);
					}

					InvalidatePresenters();
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (object item in e.OldItems)
					{
						int index;
						// The lookup is by reference and takes the first match only; an item with
						// no info is skipped.
						TimeItemInfo info = _timeItemInfos.GetInfoForItem(item, out index);
						if (info != null)
						{
							info.CleanUp();
							_timeItemInfos.RemoveAt(index);
						}
					}
					InvalidatePresenters();
					break;
				case NotifyCollectionChangedAction.Replace:
				// Both rebuild the whole list by position, reusing existing infos in place.
				case NotifyCollectionChangedAction.Reset:
					CreateTimeItemInfos();
					InvalidatePresenters();
					break;
			}
		}

		protected internal override void CleanUpRow()
		{
			base.CleanUpRow();
			// Releases each info's time item, bar definition cache source and date observers.
			for (int i = _timeItemInfos.Count, index = 0; index < i; index++)
			{
				_timeItemInfos[index].CleanUp();
			}

			if (_presenter != null)
			{
				_presenter.CleanUp();
			}
		}

		internal override void OnGanttBarStylePropertyChanged(Style oldStyle, Style newStyle)
		{
			if (_presenter != null)
			{
				_presenter.OnGanttBarStylePropertyChanged(oldStyle, newStyle);
			}
		}

		internal override void OnBarDefinitionTemplateChanged(BarDefinition barDefinition)
		{
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionTemplateChanged(barDefinition);
			}
		}

		internal override void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
			// Each info rebinds its own date observer for this definition before the presenter
			// updates its bars.
			foreach (TimeItemInfo info in _timeItemInfos)
			{
				info.OnBarDefinitionStartFinishBindingChanged(barDefinition);
			}
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionStartFinishBindingChanged(barDefinition);
			}
		}

		internal override void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
			foreach (TimeItemInfo info in _timeItemInfos)
			{
				info.OnBarDefinitionConditionsChanged(barDefinition);
			}
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionConditionsChanged(barDefinition);
			}
		}

		internal override void OnBarDefinitionCollectionCleared()
		{
			foreach (TimeItemInfo info in _timeItemInfos)
			{
				info.OnBarDefinitionCollectionCleared();
			}
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionCollectionCleared();
			}
		}

		internal override void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
		{
			foreach (TimeItemInfo info in _timeItemInfos)
			{
				info.OnBarDefinitionInserted(index, barDefinition);
			}
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionInserted(index, barDefinition);
			}
		}

		/// <summary>
		/// Only the presenter handles layout and template changes, because TimeItemInfo has no
		/// handler for them.
		/// </summary>
		internal override void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
		{
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionLayoutChanged(barDefinition);
			}
		}

		internal override void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
		{
			foreach (TimeItemInfo info in _timeItemInfos)
			{
				info.OnBarDefinitionRemoved(index, barDefinition);
			}
			if (_presenter != null)
			{
				_presenter.OnBarDefinitionRemoved(index, barDefinition);
			}
		}

		internal void InvalidatePresenters()
		{
			if (_presenter != null)
			{
				_presenter.InvalidatePresenters();
			}
		}

		/// <summary>
		/// Reuses infos by position. An existing info at the same index just gets the new item,
		/// extra items get new infos, and leftover infos at the end are removed and cleaned up.
		/// With 3 infos and 2 items, infos 0 and 1 are reused and info 2 is removed; with 5 items,
		/// all 3 are reused and 2 are appended.
		/// </summary>
		private void CreateTimeItemInfos()
		{
			int count = _timeItemInfos.Count;
			int index = 0;

			if (TimeItems != null)
			{
				foreach (object item in TimeItems)
				{
					TimeItemInfo info;
					if (index < count)
					{
						info = _timeItemInfos[index];
						info.TimeItem = item;
					}
					else
					{
						info = new TimeItemInfo(item, this);
						_timeItemInfos.Add(info);
					}
					index++;
				}
			}

			for (int i = index; i < count; i++)
			{
				// Reads and removes at index, not i: each removal shifts the next leftover info
				// into that slot, so count minus index removals empty the tail.
				TimeItemInfo info = _timeItemInfos[index];
				_timeItemInfos.RemoveAt(index);
				info.CleanUp();
			}
		}
	}
}
