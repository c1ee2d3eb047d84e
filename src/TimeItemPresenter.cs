/*
 * Panel showing one BarPresenter per bar definition that matches its time item. Children is kept
 * in the same order as the cache's matching definitions, so a matching index from
 * BarDefinitionsCache is also a child index. InitializeBarPresenters builds the cache and the
 * first children; TimeItem and OwningGanttSheetRow must be set before it, and the bar definition
 * handlers rely on the cache it creates. Later, changes forwarded from the row either update
 * children directly or update the cache, whose MatchingBarDefinitionChanged event reshapes
 * Children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ILOG.Controls.Gantt.Primitives;
using System.Windows;

namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// Base class for controls showing information about a time item.
	/// </summary>
	public class TimeItemPresenter : Panel
	{
		private object _item;
		private BarDefinitionsCache _barDefinitionsCache;


		/// <summary>
		/// Initializes a new instance of the <see cref="TimeItemPresenter"/> class.
		/// </summary>
		public TimeItemPresenter()
		{
		}

		internal GanttSheetRow OwningGanttSheetRow { get; set; }

		internal GanttSheet OwningGanttSheet
		{
			// Null until an owning row is set, and CreateBarPresenterForBarDefinition reads
			// GanttBarStyle from it.
			get { return (OwningGanttSheetRow == null) ? null : OwningGanttSheetRow.OwningGanttSheet; }
		}

		/// <summary>
        /// Provides the behavior for the Arrange pass of Silverlight layout.
        /// Classes can override this method to define their own Arrange pass behavior.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
		{
			foreach (BarPresenter presenter in Children)
			{
				// Every bar gets the whole panel rectangle, so all bars share the same area.
				presenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
			}

			return finalSize;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			foreach (BarPresenter presenter in Children)
			{
				presenter.Measure(availableSize);
			}

			// Claims all the available size rather than the children's desired sizes.
			return availableSize;
		}

		internal void OnTimeLineChanged()
		{
			// Only invalidates; the bars are measured and arranged again on the next layout pass.
			foreach (BarPresenter presenter in Children)
			{
				presenter.InvalidateMeasure();
				presenter.InvalidateArrange();
			}
		}

		internal object TimeItem
		{
			get { return _item; }
			set
			{
				// This is a reference comparison, so setting the same object again does nothing.
				// The cache is updated only once InitializeBarPresenters has created it.
				if (_item != value)
				{
					_item = value;
					if (_barDefinitionsCache != null)
					{
						_barDefinitionsCache.Source = value;
					}
					foreach (BarPresenter presenter in Children)
					{
						presenter.TimeItem = value;
					}
				}
			}
		}

		internal void InitializeBarPresenters()
		{
			// Built from OwningGanttSheet and the current TimeItem, so both must be set before
			// this call.
			_barDefinitionsCache = new BarDefinitionsCache(OwningGanttSheet, TimeItem);
			_barDefinitionsCache.MatchingBarDefinitionChanged += OnBarDefinitionCacheChanged;

			foreach (BarDefinition barDefinition in _barDefinitionsCache)
			{
				BarPresenter presenter = CreateBarPresenterForBarDefinition(barDefinition);
				Children.Add(presenter);
			}
		}

		private BarPresenter CreateBarPresenterForBarDefinition(BarDefinition barDefinition)
		{
			var presenter = new BarPresenter();
			presenter.OwningGanttSheetRow = OwningGanttSheetRow;
			presenter.EnsureGanttBarStyle(null, OwningGanttSheet.GanttBarStyle);
			presenter.OwningGanttSheetRow = OwningGanttSheetRow;
			PrepareBarPresenter(barDefinition, presenter);
			return presenter;
		}

		private void PrepareBarPresenter(BarDefinition barDefinition, BarPresenter presenter)
		{
			// A reused presenter is put back in the unselected state before it takes a new
			// definition.
			if (presenter.GanttBar != null)
			{
				presenter.GanttBar.GoToUnSelectedState();
			}
			presenter.BarDefinition = barDefinition;
			presenter.TimeItem = TimeItem;
		}

		private void OnBarDefinitionCacheChanged(object sender, BarDefinitionsCache.MatchingBarDefinitionChangedEventArgs e)
		{
			// Inside a change session, events before the end are ignored. At the end, Children is
			// matched by position against the cache: presenters are reused, new ones appended and
			// leftovers removed.
			if (e.InChangeSession)
			{
				if (e.IsSessionEnd)
				{
					int count = Children.Count;
					int index = 0;
					foreach (BarDefinition barDefinition in _barDefinitionsCache)
					{
						BarPresenter presenter;
						if (index < count)
						{
							presenter = Children[index] as BarPresenter;
							PrepareBarPresenter(barDefinition, presenter);
							presenter.InvalidateMeasure();
							presenter.InvalidateArrange();
						}
						else
						{
							presenter = CreateBarPresenterForBarDefinition(barDefinition);
							Children.Add(presenter);
						}
						index++;
					}
					for (int i = index; i < count; i++)
					{
						// The index stays fixed because each RemoveAt shifts the next leftover
						// child into it.
						BarPresenter presenter = Children[index] as BarPresenter;
						presenter.CleanUp();
						Children.RemoveAt(index);
					}
				}
			}
			else
			{
				// Outside a session a single definition came or went. A removal searches Children
				// for its presenter, and an addition inserts at the cache's matching index.
				if (!e.BarDefinitionAdded)
				{
					for (int i = 0; i < Children.Count; i++)
					{
						BarPresenter presenter = Children[i] as BarPresenter;
						if (presenter.BarDefinition == e.BarDefinition)
						{
							presenter.CleanUp();
							Children.RemoveAt(i);
							break;
						}
					}
				}
				else
				{
					BarPresenter presenter = CreateBarPresenterForBarDefinition(e.BarDefinition);
					Children.Insert(_barDefinitionsCache.GetMatchingBarIndex(e.BarDefinition), presenter);
				}
			}
		}

		internal void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
		{
			_barDefinitionsCache.Insert(index, barDefinition);
			if (_barDefinitionsCache.IsBarDefinitionMatching(index))
			{
				BarPresenter presenter = CreateBarPresenterForBarDefinition(barDefinition);
				Children.Insert(_barDefinitionsCache.GetMatchingBarIndex(index), presenter);
			}
		}

		internal void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
		{
			// The matching state and child index are read before the cache drops the definition,
			// since afterwards the index no longer maps to it.
			bool wasMatching = _barDefinitionsCache.IsBarDefinitionMatching(index);
			if (wasMatching)
			{
				int i = _barDefinitionsCache.GetMatchingBarIndex(index);
				BarPresenter presenter = Children[i] as BarPresenter;
				presenter.CleanUp();
				Children.RemoveAt(i);
			}
			_barDefinitionsCache.Remove(index, barDefinition);
		}

		internal void OnBarDefinitionCollectionCleared()
		{
			_barDefinitionsCache.Clear();

			// Presenters are cleaned up before being dropped from Children.
			foreach (BarPresenter presenter in Children)
			{
				presenter.CleanUp();
			}
			Children.Clear();
		}

		internal BarPresenter GetBarPresenter(BarDefinition barDefinition)
		{
			// Returns the first child using the definition, or null when it does not match this
			// item, so template, layout and binding changes for it are then ignored.
			return Children.OfType<BarPresenter>().FirstOrDefault(p => p.BarDefinition == barDefinition);
		}

		internal void OnBarDefinitionTemplateChanged(BarDefinition barDefinition)
		{
			BarPresenter presenter = GetBarPresenter(barDefinition);
			if (presenter != null)
			{
				presenter.OnBarDefinitionTemplatesChanged();
			}
		}

		internal void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
		{
			BarPresenter presenter = GetBarPresenter(barDefinition);
			if (presenter != null)
			{
				presenter.OnBarDefinitionLayoutChanged();
			}
		}

		internal void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
			// Only the cache is updated here. Children changes only if the cache raises
			// MatchingBarDefinitionChanged, which OnBarDefinitionCacheChanged handles.
			_barDefinitionsCache.OnConditionsChanged(barDefinition);
		}

		internal void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
			BarPresenter presenter = GetBarPresenter(barDefinition);
			if (presenter != null)
			{
				presenter.OnBarDefinitionStartFinishBindingChanged();
			}
		}

		internal void OnGanttBarStylePropertyChanged(Style oldStyle, Style newStyle)
		{
			foreach (BarPresenter presenter in Children)
			{
				presenter.EnsureGanttBarStyle(oldStyle, newStyle);
			}
		}
	}
}
