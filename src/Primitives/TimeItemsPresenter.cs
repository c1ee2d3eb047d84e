/*
 * Shows the time items of one schedule sheet row that overlap the sheet's visible time range,
 * reusing presenter controls instead of keeping one per item. Resizing or a timeline change marks
 * the presenters invalid and requests an arrange; the next arrange rebuilds the displayed set from
 * the row's sorted item list, taking presenters first from items that left the visible range, then
 * from the shared ScheduleSheet cache, and creating new ones last. Bar definition and style
 * changes are passed on to each child presenter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt.Primitives {
    /// <summary>
    /// This class represents the container that arranges and presents
    /// the TimeItemPresenter instances representing a ScheduleSheetRow.
    /// </summary>
    public class TimeItemsPresenter : Panel {

        // If this flag is false, the presenters should be recreated.
        private bool _presentersValid = false;

        // This list holds the items that are effectively displayed.
        private List<TimeItemInfo> _displayedTimeItems = new List<TimeItemInfo>();
 
        /// <summary>
        /// Builds a presenter for TimeItem instances displayed on a ScheduleSheetRow.
        /// </summary>
        public TimeItemsPresenter() {
            SizeChanged += new SizeChangedEventHandler(OnTimeItemsPresenterSizeChanged);
        }

        /// <summary>
        /// A size change invalidates the presenters so the next arrange rebuilds the visible set.
        /// </summary>
        private void OnTimeItemsPresenterSizeChanged(object sender, SizeChangedEventArgs e) {
            InvalidatePresenters();
        }

        internal ScheduleSheetRow OwningScheduleSheetRow { get; set; }

        protected override Size MeasureOverride(Size availableSize) {
            foreach (UIElement child in Children) {
                child.Measure(availableSize);
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Rebuilds presenters when invalid, then arranges each child across the whole panel
        /// rectangle.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            UpdateTimeItemPresenters(finalSize);
            foreach (TimeItemPresenter child in Children) {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }

        /// <summary>
        /// Only the first call after a rebuild requests an arrange; later calls while already
        /// invalid do nothing, so a burst of notifications leads to one rebuild.
        /// </summary>
        internal void InvalidatePresenters() {
            if (_presentersValid) {
                _presentersValid = false;
                InvalidateArrange();
            }
        }

        private void UpdateTimeItemPresenters(Size finalSize) {
            // Nothing is rebuilt while presenters are valid. The three early returns below leave
            // the flag false, so the rebuild is tried again on the next arrange once the row and
            // its ScheduleSheet are available.
            if (_presentersValid)
                return;

            if (OwningScheduleSheetRow == null)
                return;
            ScheduleSheet sheet = OwningScheduleSheetRow.OwningGanttSheet as ScheduleSheet;
            if (sheet == null)
                return;

            DateTime visibleStart = sheet.FirstVisibleTime;
            DateTime visibleEnd = sheet.LastVisibleTime;

            List<TimeItemPresenter> available = new List<TimeItemPresenter>();
            // Items shown last time that now lie wholly outside the visible range give up their
            // presenter to a local pool; items still visible keep theirs.
            foreach (TimeItemInfo infos in _displayedTimeItems) {
                if (infos.Min > visibleEnd || infos.Max < visibleStart) {
                    available.Add(infos.DisplayedPresenter);
                    infos.DisplayedPresenter = null;
                }
            }
            _displayedTimeItems.Clear();

            // Starts at -1 so the first visible item gets z-index 0 and each later one stacks
            // higher.
            int zIndex = -1;
            // The break below ends the scan at the first item, in this sorted order, whose Min is
            // past visibleEnd.
            OwningScheduleSheetRow._timeItemInfos.Sort();

            foreach (TimeItemInfo infos in OwningScheduleSheetRow._timeItemInfos) {
                // Overlap test: with a visible range from 10 to 20, an item spanning 5 to 12 is
                // shown and one spanning 21 to 30 is not.
                if (infos.Min <= visibleEnd && infos.Max >= visibleStart) {
                    zIndex++;
                    bool toInitialize = false;
                    TimeItemPresenter timeItemPresenter = infos.DisplayedPresenter;
                    if (timeItemPresenter == null) {
                        // Pooled presenters are still children of this panel, so only their item
                        // is replaced.
                        if (available.Count != 0) { // reuse presenter instance
                            timeItemPresenter = available[0];
                            available.RemoveAt(0);
                            timeItemPresenter.TimeItem = infos.TimeItem;
                        }
                        else if ((timeItemPresenter = ScheduleSheet.TimeItemPresenterCache.Pop())  != null) {  // take a presenter from the cache
                            timeItemPresenter.OwningGanttSheetRow = OwningScheduleSheetRow;
                            timeItemPresenter.TimeItem = infos.TimeItem;
                            Children.Add(timeItemPresenter);
                        }
                        else { // create a new presenter
                            // Only a new presenter builds its bar presenters here, and
                            // toInitialize then skips the timeline notification below.
                            toInitialize = true;
                            timeItemPresenter = new TimeItemPresenter();
                            timeItemPresenter.OwningGanttSheetRow = OwningScheduleSheetRow;
                            timeItemPresenter.TimeItem = infos.TimeItem;
                            timeItemPresenter.InitializeBarPresenters();
                            Children.Add(timeItemPresenter);
                        }
                        infos.DisplayedPresenter = timeItemPresenter;
                    }
                    else
                        timeItemPresenter.TimeItem = infos.TimeItem;

                    Canvas.SetZIndex(timeItemPresenter, zIndex);
                    _displayedTimeItems.Add(infos);

                    if (!toInitialize)
                        timeItemPresenter.OnTimeLineChanged();
                }
                else if (infos.Min > visibleEnd)
                    break;
            }

            // Recycle unused presenters
            for (int i = 0; i < available.Count; i++) {
                TimeItemPresenter timeItemPresenter = available[i];
                Children.Remove(timeItemPresenter);
                timeItemPresenter.TimeItem = null;
                timeItemPresenter.OwningGanttSheetRow = null;
            }
            // Pool presenters that no visible item claimed were detached above from this panel and
            // row; the shared cache lets any row's rebuild pop them.
            ScheduleSheet.TimeItemPresenterCache.Recycle(available);
            _presentersValid = true;
        }

        internal void OnTimeLineChanged() {
            InvalidatePresenters();
        }

        internal void OnBarDefinitionRemoved(int index, BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionRemoved(index, barDefinition);
            }
        }

        internal void OnBarDefinitionInserted(int index, BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionInserted(index, barDefinition);
            }
        }

        internal void OnBarDefinitionCollectionCleared() {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionCollectionCleared();
            }
        }

        internal void OnBarDefinitionLayoutChanged(BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionLayoutChanged(barDefinition);
            }
        }
        
        internal void OnBarDefinitionConditionsChanged(BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionConditionsChanged(barDefinition);
            }
        }

        internal void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionStartFinishBindingChanged(barDefinition);
            }
        }

        internal void OnBarDefinitionTemplateChanged(BarDefinition barDefinition) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnBarDefinitionTemplateChanged(barDefinition);
            }
        }

        internal void OnGanttBarStylePropertyChanged(Style oldStyle, Style newStyle) {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.OnGanttBarStylePropertyChanged(oldStyle, newStyle);
            }
        }

        /// <summary>
        /// Clears each presenter's item and removes all children; unlike a rebuild, nothing is
        /// returned to the shared cache.
        /// </summary>
        internal void CleanUp() {
            foreach (TimeItemPresenter presenter in Children) {
                presenter.TimeItem = null;
            }
            Children.Clear();
        }
    }
}
