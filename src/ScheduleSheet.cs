/*
 * Schedule sheet where each row shows time items as bars that the mouse can move, resize, reassign
 * to another row, or copy. A left press on a bar records the click, binds _interObject to the
 * item, shows a ghost bar and captures the mouse. OnMouseMove waits until the pointer passes
 * GanttSheet.DragSize, then swaps the start flag for a copy, reassign or move flag and drags the
 * ghost. OnMouseLeftButtonUp calls StopInteraction, which applies the edit or raises ReassignItem,
 * then clears the state. The handlers share the flag bits, _editedItem, _barDefinition,
 * _toResource and the click fields; rows get their items through TimeItemsBinding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace ILOG.Controls.Gantt
{
	//
	// Summary:
	//     Control to display and edit an enumerable of time objects
	public class ScheduleSheet : GanttSheet
	{
		private class ScheduleSheetRowCollection : SheetRowCollection
		{
			public ScheduleSheetRowCollection(ScheduleSheet sheet)
				: base(sheet)
			{
			}
		}

		/// <summary>
		/// Pool of spare TimeItemPresenter instances kept in one static instance for all sheets, so
		/// presenters freed by one row can be reused by any other.
		/// </summary>
		internal class TimeItemPresenterPool
		{
			private List<TimeItemPresenter> _pool = new List<TimeItemPresenter>();

			/// <summary>
			/// Cap on pooled presenters; Recycle only adds while the pool is under this size and
			/// then trims back to it.
			/// </summary>
			private const int MAXPOOLSIZE = 500;

			/// <summary>
			/// Appends a batch of presenters when there is room; when the pool is already at 500
			/// the whole batch is dropped and not pooled.
			/// </summary>
			public void Recycle(List<TimeItemPresenter> presenters)
			{
				if (presenters.Count == 0)
				{
					return;
				}
				if (_pool.Count < MAXPOOLSIZE)
				{
					_pool.AddRange(presenters);
					// Trims from the front, so the oldest entries go first: a pool of 480 given 50
					// presenters grows to 530, then its first 30 are removed, leaving 500.
					if (_pool.Count > MAXPOOLSIZE)
					{
						_pool.RemoveRange(0, _pool.Count - MAXPOOLSIZE);
					}
				}
			}

			public void Clear()
			{
				_pool.Clear();
			}

			/// <summary>
			/// Returns null when empty, so callers must create a presenter themselves; otherwise it
			/// hands out the oldest entry at index 0.
			/// </summary>
			public TimeItemPresenter Pop()
			{
				if (_pool.Count == 0)
				{
					return null;
				}
				TimeItemPresenter result = _pool[0];
				_pool.RemoveAt(0);
				return result;
			}
		}

		/// <summary>
		/// Width in pixels at a bar's right edge where a press counts as a resize: on an 80 px bar,
		/// a click at x = 77 is 3 px from the end, which is under 5.
		/// </summary>
		private const double ResizingBarAreaSize = 5.0;

		internal static readonly FrameworkElement _defaultReaffectItemCursor = ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.MoveReservationCursor.xaml") as FrameworkElement;

		internal static readonly FrameworkElement _defaultCopyItemCursor = ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.CopyReservationCursor.xaml") as FrameworkElement;

		private const ushort FlagMovingBar = 1;

		private const ushort FlagReaffectingItem = 2;

		/// <summary>
		/// The value 6 holds the bits 4 and 2, so it contains the bit of FlagReaffectingItem.
		/// </summary>
		private const ushort FlagCopyingItem = 6;

		/// <summary>
		/// Set on press and cleared once the drag passes GanttSheet.DragSize or the button is
		/// released; while set, the ghost is shown but nothing moves.
		/// </summary>
		private const ushort FlagInteractionStart = 64;

		/// <summary>
		/// Marks that the choice between horizontal-only moving and row reassignment has been made;
		/// while clear (Automatic mode), OnMouseMove still lets the bar change rows and decides
		/// from the drag distance.
		/// </summary>
		private const ushort FlagMovingBarStarted = 128;

		/// <summary>
		/// Read only once FlagMovingBarStarted is set, where it decides whether a moved bar may
		/// change rows.
		/// </summary>
		private const ushort FlagReassigningItemAllowed = 256;

		//
		// Summary:
		//     Identifies the ReassignItemMode dependency property.
		public static readonly DependencyProperty ReassignItemModeProperty = DependencyProperty.Register("ReassignItemMode", typeof(ReassignmentMode), typeof(ScheduleSheet), new PropertyMetadata(ReassignmentMode.WithKeyboardOnly));

		//
		// Summary:
		//     Identifies the CanReassignItem dependency property.
		public static readonly DependencyProperty CanReassignItemProperty = DependencyProperty.Register("CanReassignItem", typeof(bool), typeof(ScheduleSheet), new PropertyMetadata(false));

		//
		// Summary:
		//     Identifies the CanCopyItem dependency property.
		public static readonly DependencyProperty CanCopyItemProperty = DependencyProperty.Register("CanCopyItem", typeof(bool), typeof(ScheduleSheet), new PropertyMetadata(false));

		private Binding _timeItemsBinding;

		/// <summary>
		/// Binds to the edited item through the bar definition; its Start and Finish stay at the
		/// item's values from the press, so every mouse move offsets from the original interval and
		/// not from the ghost.
		/// </summary>
		private GanttSheet.InteractiveObject _interObject = new GanttSheet.InteractiveObject();

		private FrameworkElement _reassignItemCursor = _defaultReaffectItemCursor;

		private FrameworkElement _copyItemCursor = _defaultCopyItemCursor;

		private static TimeItemPresenterPool _timeItemPresenterPool;

		/// <summary>
		/// Set only on the plain edit path of a press, from whether the click hit the resize area.
		/// </summary>
		private BarInteractionMode _interactionMode;

		/// <summary>
		/// Click position relative to the bar: X picks move versus resize, and Y keeps the ghost at
		/// the same vertical offset under the pointer while changing rows.
		/// </summary>
		private Point _clickPoint;

		/// <summary>
		/// Click position relative to the sheet, used for the drag threshold and the 40 px vertical
		/// test.
		/// </summary>
		private Point _clickPointGanttSheet;

		/// <summary>
		/// Stored as a time, not as a pixel value, so the horizontal offset stays correct when
		/// EnsureVisible scrolls the sheet during the drag.
		/// </summary>
		private DateTime _clickTime;

		private object _editedItem;

		private BarDefinition _barDefinition;

		/// <summary>
		/// Data context of the row currently under the ghost; it starts as the bar's own row for
		/// keyboard reassignment and is cleared at the end of every interaction.
		/// </summary>
		private object _toResource;

		private EventHandler<ReassignItemEventArgs> _itemReassigned;

		//
		// Summary:
		//     Gets or sets the System.Windows.Data.Binding object which is used to populate
		//     the rows with their tasks, by using the specified Binding object.
		public Binding TimeItemsBinding
		{
			get
			{
				return _timeItemsBinding;
			}
			// Rows created later pick up the binding in CreateDisplayedRow, so here only the rows
			// already displayed are rebound or cleared.
			set
			{
				if (_timeItemsBinding != value)
				{
					_timeItemsBinding = value;
					foreach (ScheduleSheetRow displayedRow in base._displayedRows)
					{
						if (_timeItemsBinding != null)
						{
							displayedRow.SetBinding(ScheduleSheetRow.TimeItemsProperty, _timeItemsBinding);
						}
						else
						{
							displayedRow.ClearValue(ScheduleSheetRow.TimeItemsProperty);
						}
					}
				}
			}
		}

		/// <summary>
		/// Created on first use and then shared by every ScheduleSheet through the static field.
		/// </summary>
		internal static TimeItemPresenterPool TimeItemPresenterCache
		{
			get
			{
				if (_timeItemPresenterPool == null)
				{
					_timeItemPresenterPool = new TimeItemPresenterPool();
				}
				return _timeItemPresenterPool;
			}
		}

		public ScheduleSheet()
		{
			base.DefaultStyleKey = typeof(ScheduleSheet);
			base._rows = new ScheduleSheetRowCollection(this);
		}

		internal override GanttSheetRow CreateDisplayedRow()
		{
			ScheduleSheetRow scheduleSheetRow = new ScheduleSheetRow();
			if (TimeItemsBinding != null)
			{
				scheduleSheetRow.SetBinding(ScheduleSheetRow.TimeItemsProperty, TimeItemsBinding);
			}
			return scheduleSheetRow;
		}

		/// <summary>
		/// A recycled row may now show another data item, so its presenters are invalidated after
		/// the base preparation.
		/// </summary>
		internal override void PrepareDisplayedRow(int idx, GanttSheetRow row)
		{
			base.PrepareDisplayedRow(idx, row);
			ScheduleSheetRow scheduleSheetRow = row as ScheduleSheetRow;
			scheduleSheetRow.InvalidatePresenters();
		}

		//
		// Summary:
		//     Gets or sets the Microsoft Silverlight cursor that is used when an item is
		//     being reassigned.
		public FrameworkElement ReassignItemCursor
		{
			get
			{
				return _reassignItemCursor;
			}
			set
			{
				_reassignItemCursor = value;
			}
		}

		//
		// Summary:
		//     Gets or sets the Microsoft Silverlight cursor that is used when an item is being
		//     copied.
		public FrameworkElement CopyItemCursor
		{
			get
			{
				return _copyItemCursor;
			}
			set
			{
				_copyItemCursor = value;
			}
		}

		//
		// Summary:
		//     Identifies the mode of reassignment between resources of items.
		public ReassignmentMode ReassignItemMode
		{
			get
			{
				return (ReassignmentMode)GetValue(ReassignItemModeProperty);
			}
			set
			{
				SetValue(ReassignItemModeProperty, value);
			}
		}

		/// <summary>
		/// True from the press until release in any drag state; the hover handlers check it so
		/// cursor and visual state do not flicker while the mouse is captured.
		/// </summary>
		private bool InInteraction()
		{
			return GetFlag(FlagInteractionStart) || GetFlag(FlagCopyingItem) || GetFlag(FlagMovingBar) || GetFlag(FlagReaffectingItem);
		}

		internal override void HandleBarMouseLeave(GanttBar bar, MouseEventArgs e)
		{
			if (!InInteraction())
			{
				SetCustomCursor(null);
				bar.GoToNormalState();
			}
		}

		/// <summary>
		/// Uses the same 5 px right-edge test as a press, so the cursor shown matches the action a
		/// click would start.
		/// </summary>
		private void SetMouseOverCursor(GanttBar bar, MouseEventArgs e)
		{
			if (CanEditBars && IsGanttBarEditable(bar.DataContext))
			{
				Point position = e.GetPosition(bar);
				bool onEnd = bar.ActualWidth - position.X < ResizingBarAreaSize;
				BarInteractionMode interactionMode = bar.BarDefinition.GetInteractionMode(onEnd, bar.DataContext);
				SetCustomCursor(bar.BarDefinition.GetEditingCursor(interactionMode));
			}
			else
			{
				SetCustomCursor(null);
			}
		}

		internal override void HandleBarMouseEnter(GanttBar bar, MouseEventArgs e)
		{
			if (!InInteraction())
			{
				SetMouseOverCursor(bar, e);
				bar.GoToMouseOverState();
			}
		}

		/// <summary>
		/// Ctrl (when CanCopyItem) or Shift (when CanReassignItem) starts a copy or reassign at
		/// once; otherwise an editable bar starts a move or resize chosen by the click position.
		/// Both paths mark the event handled and capture the mouse, so release reaches
		/// OnMouseLeftButtonUp even outside the bar.
		/// </summary>
		internal override void HandleBarMouseLeftButtonDown(GanttBar bar, MouseButtonEventArgs e)
		{
			if (e.Handled)
			{
				return;
			}
			SetMouseOverCursor(bar, e);
			_clickPoint = e.GetPosition(bar);
			_clickPointGanttSheet = e.GetPosition(this);
			_clickTime = GetTime(e.GetPosition(this).X);
			bar.OwningBarPresenter.SelectOwningRow();
			bool ctrlKey;
			bool shiftKey;
			ElementUtil.GetMetaKeyState(out ctrlKey, out shiftKey);
			// Ctrl wins when both keys are held, so the copy cursor is shown.
			if ((ctrlKey && CanCopyItem) || (shiftKey && CanReassignItem))
			{
				if (ctrlKey)
				{
					SetCustomCursor(CopyItemCursor);
				}
				else
				{
					SetCustomCursor(ReassignItemCursor);
				}
				SetFlag(FlagInteractionStart, value: true);
				_editedItem = bar.DataContext;
				_barDefinition = bar.BarDefinition;
				_interObject.EstablishBinding(_barDefinition, _editedItem);
				// The current row is the first destination, so releasing without changing rows
				// reports the bar's own row.
				_toResource = bar.OwningBarPresenter.OwningGanttSheetRow.DataContext;
				InitBarGhost(bar);
				SetBarGhostTimeInterval(_barDefinition, _interObject.Start, _interObject.Finish);
				ShowBarGhost();
				e.Handled = true;
				bar.GoToNormalState();
				CaptureMouse();
				return;
			}
			if (CanEditBars)
			{
				object dataContext = bar.DataContext;
				RowController.CurrentRow = bar.OwningBarPresenter.OwningGanttSheetRow.Index;
				// Uses the click point relative to the bar recorded above.
				bool onEnd = bar.ActualWidth - _clickPoint.X < ResizingBarAreaSize;
				_interactionMode = bar.BarDefinition.GetInteractionMode(onEnd, dataContext);
				if (IsGanttBarEditable(dataContext) && _interactionMode != BarInteractionMode.None)
				{
					_editedItem = dataContext;
					_barDefinition = bar.BarDefinition;
					_interObject.EstablishBinding(_barDefinition, _editedItem);
					InitBarGhost(bar);
					SetBarGhostTimeInterval(_barDefinition, _interObject.Start, _interObject.Finish);
					ShowBarGhost();
					e.Handled = true;
					bar.GoToNormalState();
					CaptureMouse();
					SetFlag(FlagInteractionStart, value: true);
					if (ShowEditingToolTips && _barDefinition.ShowEditingToolTip)
					{
						ShowEditingToolTip(bar, e);
						UpdateEditingToolTip(_editedItem, _barDefinition, bar.Start, bar.Finish);
					}
				}
			}
		}

		internal override void HandleBarMouseMove(GanttBar bar, MouseEventArgs e)
		{
			if (!InInteraction())
			{
				SetMouseOverCursor(bar, e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point position = e.GetPosition(this);
			if (GetFlag(FlagInteractionStart))
			{
				EnsureVisible(GetTime(position.X));
				double distanceX = Math.Abs(position.X - _clickPointGanttSheet.X);
				double distanceY = Math.Abs(position.Y - _clickPointGanttSheet.Y);
				Size dragSize = GanttSheet.DragSize;
				// Tests each axis apart: moving more than DragSize in either X or Y is enough to
				// start the drag.
				if (distanceX > dragSize.Width || distanceY > dragSize.Height)
				{
					if (_editedItem != null)
					{
						bool editable = IsGanttBarEditable(_editedItem) && _interactionMode != BarInteractionMode.None;
						bool ctrlKey;
						bool shiftKey;
						ElementUtil.GetMetaKeyState(out ctrlKey, out shiftKey);
						// The start flag is cleared before the modes are chosen, so this setup
						// runs once per drag.
						SetFlag(FlagInteractionStart, value: false);
						// Keys are read again here, so keys pressed or released between press and
						// drag decide the mode.
						if ((ctrlKey && CanCopyItem) || (shiftKey && CanReassignItem))
						{
							if (ctrlKey)
							{
								SetCustomCursor(CopyItemCursor);
								SetFlag(FlagCopyingItem, value: true);
							}
							else
							{
								SetFlag(FlagReaffectingItem, value: true);
								SetCustomCursor(ReassignItemCursor);
							}
							HideEditingToolTip(_barDefinition);
						}
						else if (editable)
						{
							SetFlag(FlagMovingBar, value: true);
							// WithKeyboardOnly locks the bar to horizontal moves, Automatic lets
							// OnMouseMove decide later from how the pointer travels, and Free lets
							// the bar change rows from the start.
							switch (ReassignItemMode)
							{
							case ReassignmentMode.WithKeyboardOnly:
								SetFlag(FlagMovingBarStarted, value: true);
								SetFlag(FlagReassigningItemAllowed, value: false);
								break;
							case ReassignmentMode.Automatic:
								SetFlag(FlagMovingBarStarted, value: false);
								SetFlag(FlagReassigningItemAllowed, value: false);
								break;
							case ReassignmentMode.Free:
								SetFlag(FlagMovingBarStarted, value: true);
								SetFlag(FlagReassigningItemAllowed, value: true);
								break;
							}
							SetBarGhostTimeInterval(_barDefinition, _interObject.Start, _interObject.Finish);
						}
					}
					else
					{
						SetFlag(FlagInteractionStart, value: false);
					}
				}
			}
			else if (GetFlag(FlagReaffectingItem))
			{
				// Only the ghost's row and vertical position follow the pointer here; its times
				// stay as set when the drag began.
				double y = position.Y;
				int rowIndex = RowFromPosition(y);
				if (rowIndex != -1)
				{
					object resource = RowController.GetValueAt(rowIndex);
					if (resource != null)
					{
						bool copying = GetFlag(FlagCopyingItem);
						// A new row becomes the destination whenever it differs from the current
						// one, unless a copy is under way and CanDropReservation refuses it.
						bool destinationChanged = _toResource != resource && (!copying || CanDropReservation(_editedItem, resource));
						if (destinationChanged)
						{
							_toResource = resource;
						}
						EnsureRowVisible(rowIndex);
						double rowPosition = GetRowPosition(rowIndex);
						// Clamps the ghost into the row: with row top 100, height 30, ghost height
						// 20, pointer at 125 and click offset 2, the top is 123, which overflows
						// to 143, so it becomes 110. When the ghost is taller than the row, the
						// computed top is kept.
						double ghostTop = y - _clickPoint.Y;
						if (ghostTop < rowPosition)
						{
							ghostTop = rowPosition;
						}
						if (ghostTop + GetBarGhostSize.Height > rowPosition + GetRowHeight(rowIndex))
						{
							double lowestTop = rowPosition + GetRowHeight(rowIndex) - GetBarGhostSize.Height;
							if (lowestTop > rowPosition)
							{
								ghostTop = lowestTop;
							}
						}
						SetBarGhostTop(ghostTop);
					}
					else
					{
						EnsureRowVisible(rowIndex);
					}
				}
			}
			else if (GetFlag(FlagMovingBar))
			{
				// Row changes are allowed until the mode is decided, then follow
				// FlagReassigningItemAllowed; CanReassignItem false turns them off in every mode.
				bool canReassign = true;
				if (GetFlag(FlagMovingBarStarted))
				{
					canReassign = GetFlag(FlagReassigningItemAllowed);
				}
				if (!CanReassignItem)
				{
					canReassign = false;
				}
				EnsureVisible(GetTime(position.X));
				// The offset is taken from the click time's current location, so scrolling during
				// the drag does not shift the bar.
				double clickLocation = GetLocation(_clickTime);
				double deltaX = position.X - clickLocation;
				DateTime timeStart;
				DateTime timeEnd;
				GetGhostTimeInterval(out timeStart, out timeEnd);
				switch (_interactionMode)
				{
				case BarInteractionMode.Move:
				{
					bool ctrlKey;
					bool shiftKey;
					ElementUtil.GetMetaKeyState(out ctrlKey, out shiftKey);
					// With Shift held, a move that may reassign keeps the original times, so the
					// bar changes rows without changing its dates.
					if (canReassign && shiftKey && _interactionMode == BarInteractionMode.Move)
					{
						timeStart = _interObject.Start;
						timeEnd = _interObject.Finish;
						EnsureVisible(timeStart);
						EnsureVisible(timeEnd);
					}
					else
					{
						double startLocation = GetLocation(_interObject.Start);
						// Snaps the new start and keeps the duration, so a 2-day bar dragged 3
						// days later stays 2 days long.
						timeStart = SnapTime(GetTime(startLocation + deltaX), _editedItem, _barDefinition, _interactionMode);
						timeEnd = timeStart + (_interObject.Finish - _interObject.Start);
					}
					break;
				}
				case BarInteractionMode.ResizeAtEnd:
				{
					double finishLocation = GetLocation(_interObject.Finish);
					// Only the finish moves, and it is never allowed before the ghost's start, so
					// the bar cannot get a negative length.
					timeEnd = SnapTime(GetTime(finishLocation + deltaX), _editedItem, _barDefinition, _interactionMode);
					if (timeEnd < timeStart)
					{
						timeEnd = timeStart;
					}
					break;
				}
				}
				int newRowIndex = -1;
				if (canReassign && _interactionMode == BarInteractionMode.Move)
				{
					double y = position.Y;
					int rowIndex = RowFromPosition(y);
					if (rowIndex != -1)
					{
						EnsureRowVisible(rowIndex);
						object resource = RowController.GetValueAt(rowIndex);
						if (resource != null)
						{
							// newRowIndex is set only when the row under the pointer differs from
							// the last destination; that case hides the editing tooltip below.
							if (resource != _toResource)
							{
								newRowIndex = rowIndex;
							}
							_toResource = resource;
							double rowPosition = GetRowPosition(rowIndex);
							double ghostTop = y - _clickPoint.Y;
							if (ghostTop < rowPosition)
							{
								ghostTop = rowPosition;
							}
							if (ghostTop + GetBarGhostSize.Height > rowPosition + GetRowHeight(rowIndex))
							{
								double lowestTop = rowPosition + GetRowHeight(rowIndex) - GetBarGhostSize.Height;
								if (lowestTop > rowPosition)
								{
									ghostTop = lowestTop;
								}
							}
							SetBarGhostTop(ghostTop);
						}
					}
				}
				SetBarGhostTimeInterval(_barDefinition, timeStart, timeEnd);
				if (newRowIndex != -1)
				{
					HideEditingToolTip(_barDefinition);
				}
				else
				{
					UpdateEditingToolTip(_editedItem, _barDefinition, timeStart, timeEnd);
				}
				// Automatic mode decides once: a row change or 40 px of vertical travel turns on
				// reassignment, while more than 40 px of horizontal bar travel locks the move to
				// one row.
				if (!GetFlag(FlagMovingBarStarted))
				{
					if (newRowIndex != -1 || Math.Abs(_clickPointGanttSheet.Y - position.Y) >= 40.0)
					{
						SetFlag(FlagMovingBarStarted, value: true);
						SetFlag(FlagReassigningItemAllowed, value: true);
					}
					else
					{
						double originalStartLocation = GetLocation(_interObject.Start);
						double newStartLocation = GetLocation(timeStart);
						if (Math.Abs(originalStartLocation - newStartLocation) > 40.0)
						{
							SetFlag(FlagMovingBarStarted, value: true);
							SetFlag(FlagReassigningItemAllowed, value: false);
						}
					}
				}
			}
			base.OnMouseMove(e);
		}

		private bool CanDropReservation(object reservation, object resource)
		{
			return true;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Base handling runs first; a release already handled there does not end the
			// interaction.
			base.OnMouseLeftButtonUp(e);
			if (!e.Handled && InInteraction())
			{
				try
				{
					StopInteraction(validate: true);
				}
				finally
				{
					// Runs in finally so mouse capture is released even when StopInteraction or an
					// event handler throws.
					ReleaseMouseCapture();
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Ends whichever interaction is active; validate decides whether the result is applied or
		/// reported.
		/// </summary>
		private void StopInteraction(bool validate)
		{
			HideEditingToolTip(_barDefinition);
			// A press that never passed the drag threshold only hides the ghost, and nothing is
			// edited or raised.
			if (GetFlag(FlagInteractionStart))
			{
				SetFlag(FlagInteractionStart, value: false);
				HideBarGhost();
			}
			else if (GetFlag(FlagReaffectingItem))
			{
				bool copying = GetFlag(FlagCopyingItem);
				SetFlag(FlagCopyingItem, value: false);
				SetFlag(FlagReaffectingItem, value: false);
				HideBarGhost();
				if (validate)
				{
					OnReassignItem(_editedItem, _toResource, copying);
				}
				_editedItem = null;
				_toResource = null;
				SetCustomCursor(null);
			}
			else if (GetFlag(FlagMovingBar))
			{
				SetFlag(FlagMovingBar, value: false);
				HideBarGhost();
				if (validate)
				{
					DateTime timeStart;
					DateTime timeEnd;
					GetGhostTimeInterval(out timeStart, out timeEnd);
					// NewValue is the ghost start for a move and the ghost finish for a resize;
					// handlers of BeforeEditBar can cancel, or change Action and NewValue before
					// they are applied.
					BeforeEditBarEventArgs beforeEditBarEventArgs = new BeforeEditBarEventArgs
					{
						BarDefinition = _barDefinition,
						EditedItem = _editedItem,
						Action = _interactionMode,
						Cancel = false,
						NewValue = ((_interactionMode == BarInteractionMode.Move) ? timeStart : timeEnd)
					};
					OnBeforeEditBar(beforeEditBarEventArgs);
					if (!beforeEditBarEventArgs.Cancel)
					{
						switch (beforeEditBarEventArgs.Action)
						{
						case BarInteractionMode.ResizeAtEnd:
							_interObject.ResizeBar(beforeEditBarEventArgs.NewValue, _barDefinition);
							break;
						case BarInteractionMode.Move:
							_interObject.MoveBar(beforeEditBarEventArgs.NewValue, _barDefinition);
							break;
						}
					}
					// ReassignItem is raised after a move that picked a destination row, whether or
					// not the edit was cancelled, and CopyItem is always false here.
					if (_toResource != null)
					{
						OnReassignItem(_editedItem, _toResource, copy: false);
					}
				}
				SetCustomCursor(null);
			}
			// The edited item, definition, destination and binding source are cleared in every
			// branch, so the next press starts fresh.
			_editedItem = null;
			_barDefinition = null;
			_toResource = null;
			_interObject.DataContext = null;
		}

		/// <summary>
		/// Raises ReassignItem only when handlers are attached.
		/// </summary>
		private void OnReassignItem(object itemToReassign, object toResource, bool copy)
		{
			if (_itemReassigned != null)
			{
				ReassignItemEventArgs args = new ReassignItemEventArgs
				{
					Item = itemToReassign,
					ReassignmentDestination = toResource,
					CopyItem = copy
				};
				_itemReassigned(this, args);
			}
		}

		//
		// Summary:
		//     Occurs when a reservation is reassigned to a new resource.
		public event EventHandler<ReassignItemEventArgs> ReassignItem
		{
			// Adding and removing handlers is synchronized on the instance, and the delegate is
			// replaced, not changed in place.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_itemReassigned = (EventHandler<ReassignItemEventArgs>)Delegate.Combine(_itemReassigned, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_itemReassigned = (EventHandler<ReassignItemEventArgs>)Delegate.Remove(_itemReassigned, value);
			}
		}

		//
		// Summary:
		//     Gets or sets whether items are reassignable.
		public bool CanReassignItem
		{
			get
			{
				return (bool)GetValue(CanReassignItemProperty);
			}
			set
			{
				SetValue(CanReassignItemProperty, value);
			}
		}

		//
		// Summary:
		//     Gets or sets whether items can be copied in the sheet.
		public bool CanCopyItem
		{
			get
			{
				return (bool)GetValue(CanCopyItemProperty);
			}
			set
			{
				SetValue(CanCopyItemProperty, value);
			}
		}
	}
}
