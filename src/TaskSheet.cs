/*
 * Shows a Gantt task sheet that draws constraint links between task bars and lets the user drag a
 * bar to move or resize it, or drag from one bar to another to request a new constraint.
 * Constraints come from ConstraintsSource, and their collection and property change notifications
 * feed a ConstraintsCache. UpdateDisplayedLinks asks that cache for the pairs in the visible row
 * range, and CreateDisplayedLink reuses, recycles or creates ConstraintLink elements in the
 * ConstraintsPresenter. Mouse handling runs as a small state machine over flags: a press on a bar
 * arms an interaction, the first drag beyond DragSize turns it into bar moving or link creation,
 * and the release ends it through StopInteraction, which raises BeforeEditBar or CreateConstraint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Shapes;
using System.ComponentModel;

using ILOG.Controls.Gantt.Primitives;


namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// Adds constraint links and drag interaction to GanttSheet, and swaps in its own rows
	/// collection so that row edits invalidate the constraint cache.
	/// </summary>
	public class TaskSheet : GanttSheet
	{
		#region Fields
		// The constant size of the bar area used to resize it instead of just moving it.
		private const Double ResizingBarAreaSize = 5;

		// Flags used to know the state of the sheet when the mouse move.
		private const UInt16 FlagInteractionStart = 8;
		/// <summary>
		/// The values are distinct powers of two, so each flag is a separate bit. InteractionStart,
		/// CreatingConstraint and MovingBar mark the three phases of a drag, while MoveAborted only
		/// qualifies the moving phase.
		/// </summary>
		private const UInt16 FlagCreatingConstraint = 4;
		private const UInt16 FlagMoveAborted = 16;
		private const UInt16 FlagMovingBar = 1;
		

		/// <summary>
		/// Receives constraint adds, removes and endpoint changes, and during UpdateDisplayedLinks
		/// drives CreateDisplayedLink for the visible range.
		/// </summary>
		private ConstraintsCache _constraintsCache;
		/// <summary>
		/// Set from the template in OnApplyTemplate; until then, handlers that check it for null do
		/// nothing.
		/// </summary>
		private ConstraintsPresenter _constraintsPresenter;
		private Binding _constraintTypeBinding;

		private String _constraintOriginPropertyName;
		private String _constraintDestinationPropertyName;
		/// <summary>
		/// Visible row range used by the last link pass; UpdateDisplayedLinks(false) skips its work
		/// when the range is unchanged.
		/// </summary>
		private Int32 _firstDisplayedRowIndexForLinks;
		private Int32 _lastDisplayedRowIndexForLinks;
		/// <summary>
		/// Holds the links left unmatched after the first pass of UpdateDisplayedLinks, which the
		/// second pass hands out to newly visible constraints; it is rebuilt on each pass.
		/// </summary>
		private Stack<ConstraintLink> _reusableLinks;

		/// <summary>
		/// List view of ConstraintsSource: the source itself when it is an IList, otherwise the
		/// snapshot wrapper, and null when no source is set.
		/// </summary>
		IList _constraintSourceAsList;
		/// <summary>
		/// Non-null only when the source is not an IList; it must be fed every collection change to
		/// stay aligned with the source.
		/// </summary>
		EnumerableCollectionView _constraintSourceWrapper;

		// This dictionary contains the currently displayed links.
		private Dictionary<Object, ConstraintLink> _displayedLinks = new Dictionary<Object, ConstraintLink>();
		// Do not manipulate this collection directly, use BuildDisplayedLinks method.
		private Dictionary<Object, ConstraintLink> _alreadyCreatedLinks = new Dictionary<Object, ConstraintLink>();
		/// <summary>
		/// Constraints whose PropertyChanged event this sheet has subscribed to, kept so that every
		/// handler can be detached on reset or on a source change.
		/// </summary>
		private List<INotifyPropertyChanged> _observedConstraints = new List<INotifyPropertyChanged>();
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Side in Task Mode.
		/// </summary>
		public TaskSheet()
		{
			this.DefaultStyleKey = typeof(TaskSheet);
			// This rows collection type makes every row insert, remove, replace or clear
			// invalidate the constraint cache.
			this._rows = new TaskSheetRowCollection(this);
			this._constraintsCache = new ConstraintsCache(this);
		}
		#endregion Constructor

		#region Template
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The presenter hosts the ConstraintLink elements and receives a back reference to
			// this sheet.
			this._constraintsPresenter = (ConstraintsPresenter)GetTemplateChild("ConstraintsPresenterElement");
			this._constraintsPresenter.OwningTaskSheet = this;
		}
		#endregion Template

		#region Row Management
		internal override void OnTimeLineChanged()
		{
			this.InvalidateLinksArrange();
		}

		internal override GanttSheetRow CreateDisplayedRow()
		{
			return new TaskSheetRow();
		}

		internal override void PrepareDisplayedRow(Int32 idx, GanttSheetRow r)
		{
			base.PrepareDisplayedRow(idx, r);
			TaskSheetRow tr = r as TaskSheetRow;
			// The row's TaskItem follows the data item the row is bound to after base preparation,
			// then its layout is redone for that item.
			tr.TaskItem = tr.DataContext;
			tr.InvalidateArrange();
		}
		#endregion Row Management

		#region ConstraintsSource
		public IEnumerable ConstraintsSource
		{
			get { return (IEnumerable)GetValue(ConstraintsSourceProperty); }
			set { SetValue(ConstraintsSourceProperty, value); }
		}

		public static readonly DependencyProperty ConstraintsSourceProperty =
				DependencyProperty.Register("ConstraintsSource", typeof(IEnumerable), typeof(TaskSheet),
						new PropertyMetadata(OnConstraintsSourceChanged));

		/// <summary>
		/// Switches the sheet to a new constraint source: it detaches from the old collection's
		/// notifications, picks an indexed view of the new source, attaches to it, then
		/// resubscribes to each constraint's property changes and rebuilds every link.
		/// </summary>
		private static void OnConstraintsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TaskSheet sheet = d as TaskSheet;

			if (e.OldValue != null && e.OldValue is INotifyCollectionChanged)
			{
				INotifyCollectionChanged oldValue = e.OldValue as INotifyCollectionChanged;
				oldValue.CollectionChanged -= sheet.OnConstraintsCollectionChanged;
			}

			if (e.NewValue == null)
			{
				sheet._constraintSourceAsList = null;
				sheet._constraintSourceWrapper = null;
			}
			else if (e.NewValue is IList)
			{
				sheet._constraintSourceAsList = e.NewValue as IList;
				sheet._constraintSourceWrapper = null;
			}
			else
			{
				// A plain enumerable is copied into a snapshot so that it can be indexed; the
				// snapshot is kept current only through change notifications, so a source that
				// raises none keeps the items copied here.
				sheet._constraintSourceWrapper = new EnumerableCollectionView(e.NewValue as IEnumerable);
				sheet._constraintSourceAsList = sheet._constraintSourceWrapper;
			}

			INotifyCollectionChanged newValue = e.NewValue as INotifyCollectionChanged;
			if (newValue != null)
			{
				newValue.CollectionChanged += sheet.OnConstraintsCollectionChanged;
			}

			sheet.ResetPropertyChangeListenersOnConstraints();
			sheet.RebuildAllLinks();
		}

		/// <summary>
		/// Clears the cached constraint data and forces a full link pass over the current visible
		/// range.
		/// </summary>
		private void RebuildAllLinks()
		{
			this.InvalidateConstraintsCache();
			this.UpdateDisplayedLinks(true);
		}

		#endregion ConstraintsSource

		#region Listening to constraints changed

		/// <summary>
		/// Detaches from every observed constraint first, so no constraint is subscribed twice,
		/// then subscribes to each INotifyPropertyChanged item in the current source; items without
		/// that interface are skipped.
		/// </summary>
		private void ResetPropertyChangeListenersOnConstraints()
		{
			foreach (INotifyPropertyChanged constraint in this._observedConstraints)
			{
				constraint.PropertyChanged -= this.OnConstraintPropertyChanged;
			}
			this._observedConstraints.Clear();

			if (ConstraintsSource != null)
			{
				foreach (object constraint in ConstraintsSource)
				{
					this.AddPropertyChangeListenerIfNeeded(constraint);
				}
			}
		}

		private void AddPropertyChangeListenerIfNeeded(object constraint)
		{
			INotifyPropertyChanged notifyConstraint = constraint as INotifyPropertyChanged;
			if (notifyConstraint != null)
			{
				notifyConstraint.PropertyChanged += this.OnConstraintPropertyChanged;
				this._observedConstraints.Add(notifyConstraint);
			}
		}

		private void RemovePropertyChangeListenerIfNeeded(object constraint)
		{
			INotifyPropertyChanged notifyConstraint = constraint as INotifyPropertyChanged;
			if (notifyConstraint != null)
			{
				notifyConstraint.PropertyChanged -= this.OnConstraintPropertyChanged;
				this._observedConstraints.Remove(notifyConstraint);
			}
		}

		/// <summary>
		/// Called when a property on a constraint changed.
		/// </summary>
		private void OnConstraintPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the properties configured as origin or destination can move a link;
			// any other property change is ignored here.
			if (e.PropertyName == this.ConstraintOriginPropertyName || e.PropertyName == this.ConstraintDestinationPropertyName)
			{
				this._constraintsCache.OnConstraintTasksChanged(sender);
				this.UpdateDisplayedLinks(true);
			}
		}

		/// <summary>
		/// Called when a collection changed.
		/// </summary>
		private void OnConstraintsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only single-item notifications are supported: a change carrying more than one new or
			// old item throws NotSupportedException before any state is touched, while a Reset
			// carrying no item lists passes.
			if (e.NewItems != null && e.NewItems.Count != 1 ||
			e.OldItems != null && e.OldItems.Count != 1)
				throw new NotSupportedException(String.Empty);

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// The snapshot gets the new item before the cache does, so the list view
					// already contains the item when the cache adds it.
					if (this._constraintSourceWrapper != null)
					{
						this._constraintSourceWrapper.HandleCollectionChanged(e);
					}

					foreach (Object constraint in e.NewItems)
					{
						this._constraintsCache.Add(constraint);
						AddPropertyChangeListenerIfNeeded(constraint);
					}

					this.UpdateDisplayedLinks(true);
					break;
				case NotifyCollectionChangedAction.Remove:
					// The cache and listener drop the item before the snapshot does, so the item
					// is still in the list view while the cache removes it.
					foreach (Object constraint in e.OldItems)
					{
						this._constraintsCache.Remove(constraint);
						RemovePropertyChangeListenerIfNeeded(constraint);
					}

					if (this._constraintSourceWrapper != null)
					{
						this._constraintSourceWrapper.HandleCollectionChanged(e);
					}
					
					this.UpdateDisplayedLinks(true);
					break;
				case NotifyCollectionChangedAction.Replace:
					// The old item goes as on Remove and the new one comes as on Add, so an item
					// replaced by itself keeps its link and listener.
					foreach (Object constraint in e.OldItems)
					{
						this._constraintsCache.Remove(constraint);
						RemovePropertyChangeListenerIfNeeded(constraint);
					}

					if (this._constraintSourceWrapper != null)
					{
						this._constraintSourceWrapper.HandleCollectionChanged(e);
					}

					foreach (Object constraint in e.NewItems)
					{
						this._constraintsCache.Add(constraint);
						AddPropertyChangeListenerIfNeeded(constraint);
					}
					
					this.UpdateDisplayedLinks(true);
					break;
				// A reset may change anything, so listeners are rebuilt from the whole source and
				// the cache is invalidated instead of patched.
				case NotifyCollectionChangedAction.Reset:
					if (this._constraintSourceWrapper != null)
					{
						this._constraintSourceWrapper.HandleCollectionChanged(e);
					}
					
					this.ResetPropertyChangeListenersOnConstraints();
					this.RebuildAllLinks();
					break;
			}
		}


		#endregion Listening to constraints changed

		#region ConstraintTypeBinding
		/// <summary>
		/// Optional binding applied to each link's ConstraintType. The setter compares by reference
		/// and, on a change, pushes the binding to existing links, while CreateConstraintLink
		/// applies it to new ones.
		/// </summary>
		public Binding ConstraintTypeBinding
		{
			get { return this._constraintTypeBinding; }
			set
			{
				if (this._constraintTypeBinding != value)
				{
					this._constraintTypeBinding = value;
					this.OnConstraintTypeBindingChanged();
				}
			}
		}

		/// <summary>
		/// Does nothing before the template is applied; a null binding clears the property from
		/// each link instead of binding it.
		/// </summary>
		private void OnConstraintTypeBindingChanged()
		{
			if (this._constraintsPresenter != null)
			{
				Binding binding = this.ConstraintTypeBinding;
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					if (binding == null)
					{
						link.ClearValue(ConstraintLink.ConstraintTypeProperty);
					}
					else
					{
						link.SetBinding(ConstraintLink.ConstraintTypeProperty, binding);
					}
				}
			}
		}
		#endregion ConstraintTypeBinding

		#region From/To source binding members

		/// <summary>
		/// Name of the constraint property that holds the origin task, read by reflection in
		/// GetFromTask; changing it rebuilds all links because any endpoint may now differ.
		/// </summary>
		public String ConstraintOriginPropertyName
		{
			get { return this._constraintOriginPropertyName; }
			set
			{
				if (value != this._constraintOriginPropertyName)
				{
					this._constraintOriginPropertyName = value;
					this.RebuildAllLinks();
				}
			}
		}

		public String ConstraintDestinationPropertyName
		{
			get { return this._constraintDestinationPropertyName; }
			set
			{
				if (value != this._constraintDestinationPropertyName)
				{
					this._constraintDestinationPropertyName = value;
					this.RebuildAllLinks();
				}
			}
		}

		/// <summary>
		/// Reads the origin task of a constraint through reflection on its runtime type. A null
		/// configured name yields null, and any exception that Error.IsCriticalException does not
		/// class as critical is swallowed and also yields null, so an unreadable constraint simply
		/// has no origin.
		/// </summary>
		internal Object GetFromTask(Object constraint)
		{
			try
			{
				if (this._constraintOriginPropertyName != null)
				{
					PropertyInfo pi = constraint.GetType().GetProperty(this._constraintOriginPropertyName);
					return pi.GetValue(constraint, null);
				}

				return null;
			}
			catch (Exception e)
			{
				if (Error.IsCriticalException(e))
					throw;
				return null;
			}
		}

		/// <summary>
		/// Works like GetFromTask, but uses the destination property name.
		/// </summary>
		internal Object GetToTask(Object constraint)
		{
			try
			{
				if (this._constraintDestinationPropertyName != null)
				{
					PropertyInfo pi = constraint.GetType().GetProperty(this._constraintDestinationPropertyName);
					return pi.GetValue(constraint, null);
				}

				return null;
			}
			catch (Exception e)
			{
				if (Error.IsCriticalException(e))
					throw;
				return null;
			}
		}
		#endregion From/To source binding members

		#region CreateConstraint event
		/// <summary>
		/// Enables drag-to-link and defaults to true. It is checked on the press and on every drag
		/// step, so turning it off in the middle of a drag stops any later switch into link
		/// creation.
		/// </summary>
		public Boolean CanCreateConstraint
		{
			get { return (Boolean)GetValue(CanCreateConstraintProperty); }
			set { SetValue(CanCreateConstraintProperty, value); }
		}

		public static readonly DependencyProperty CanCreateConstraintProperty =
				DependencyProperty.Register("CanCreateConstraint", typeof(Boolean), typeof(TaskSheet),
						new PropertyMetadata(true /*default*/));

		public event EventHandler<CreateConstraintEventArgs> CreateConstraint;

		/// <summary>
		/// Raises CreateConstraint through a local copy of the delegate; StopInteraction calls it
		/// only when validating and only when both a source and a destination item exist.
		/// </summary>
		internal virtual void OnCreateConstraint(CreateConstraintEventArgs e)
		{
			EventHandler<CreateConstraintEventArgs> h = this.CreateConstraint;
			if (h != null)
				h(this, e);
		}
		#endregion CreateConstraint event

		#region BarDefinition event handlers
		/// <summary>
		/// Each bar definition change is handled by the base sheet first, then forwarded to every
		/// existing link so that each link can update its connection to that definition.
		/// </summary>
		internal override void OnBarDefinitionRemoved(Int32 index, BarDefinition barDefinition)
		{
			base.OnBarDefinitionRemoved(index, barDefinition);
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionRemoved(index, barDefinition);
				}
			}
		}

		internal override void OnBarDefinitionInserted(Int32 index, BarDefinition barDefinition)
		{
			base.OnBarDefinitionInserted(index, barDefinition);
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionInserted(index, barDefinition);
				}
			}
		}

		internal override void OnBarDefinitionCollectionCleared()
		{
			base.OnBarDefinitionCollectionCleared();
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionCollectionCleared();
				}
			}
		}

		/// <summary>
		/// Links are re-arranged only when the changed definition has AllowConstraintLinkConnection
		/// set; layout changes of other definitions leave the links alone.
		/// </summary>
		internal override void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
		{
			base.OnBarDefinitionLayoutChanged(barDefinition);
			if (barDefinition.AllowConstraintLinkConnection)
			{
				this.InvalidateLinksArrange();
			}
		}

		internal override void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
			base.OnBarDefinitionConditionsChanged(barDefinition);
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionConditionsChanged(barDefinition);
				}
			}
		}

		/// <summary>
		/// The forwarding to links is skipped both before the template is applied and for
		/// definitions that do not allow link connection.
		/// </summary>
		internal override void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
			base.OnBarDefinitionStartFinishBindingChanged(barDefinition);
			if (this._constraintsPresenter != null && barDefinition.AllowConstraintLinkConnection)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionStartFinishBindingChanged(barDefinition);
				}
			}
		}

		internal override void OnBarDefinitionCanConnectConstraintsChanged(BarDefinition barDefinition)
		{
			base.OnBarDefinitionCanConnectConstraintsChanged(barDefinition);
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.OnBarDefinitionCanConnectConstraintsChanged(barDefinition);
				}
			}
		}
		#endregion BarDefinition event handlers

		#region ConstraintCreationIndicator
		public Style ConstraintCreationIndicatorStyle
		{
			get { return (Style)GetValue(ConstraintCreationIndicatorStyleProperty); }
			set { SetValue(ConstraintCreationIndicatorStyleProperty, value); }
		}

		public static readonly DependencyProperty ConstraintCreationIndicatorStyleProperty =
				DependencyProperty.Register("ConstraintCreationIndicatorStyle", typeof(Style), typeof(TaskSheet),
						null /*default*/);

		/// <summary>
		/// Created on first use and added once to the interaction layer, hidden and excluded from
		/// hit testing, so it never hides the bar under the pointer from HitTestBar. Its style is
		/// resynced on each read, so a ConstraintCreationIndicatorStyle change takes effect at the
		/// next drag update.
		/// </summary>
		internal Line CreateConstraintIndicator
		{
			get
			{
				if (this._createConstraintIndicator == null)
				{
					this._createConstraintIndicator = new Line();
					this._createConstraintIndicator.IsHitTestVisible = false;
					this._createConstraintIndicator.Visibility = Visibility.Collapsed;
					this._interactionLayer.Children.Add(this._createConstraintIndicator);
				}

				if (this._createConstraintIndicator.Style != this.ConstraintCreationIndicatorStyle)
				{
					this._createConstraintIndicator.Style = this.ConstraintCreationIndicatorStyle;
				}

				return this._createConstraintIndicator;
			}
		}
		#endregion ConstraintCreationIndicator

		#region ConstraintLinks management (BuildDisplayedLinks)
		/// <summary>
		/// After the base updates the displayed rows, links are refreshed only if the visible range
		/// changed or a refresh was forced.
		/// </summary>
		internal override void UpdateDisplayedRowsAndScroll()
		{
			base.UpdateDisplayedRowsAndScroll();
			this.UpdateDisplayedLinks(false);
		}

		/// <summary>
		/// Rebuilds the displayed links for rows FirstDisplayedRowIndex to LastDisplayedRowIndex in
		/// two cache passes. With updateAllLinks false, the work is skipped when the range equals
		/// the last one and ForceLinksUpdate is clear; for example, rows 10 to 30 followed again by
		/// rows 10 to 30 do nothing.
		/// </summary>
		internal void UpdateDisplayedLinks(Boolean updateAllLinks)
		{
			Int32 firstIndex = this.FirstDisplayedRowIndex;
			Int32 lastIndex = this.LastDisplayedRowIndex;

			if (!updateAllLinks)
			{
				if (!this.ForceLinksUpdate &&
					this._firstDisplayedRowIndexForLinks == firstIndex &&
					this._lastDisplayedRowIndexForLinks == lastIndex)
				{
					// No need to update the links.
					return;
				}
			}
			this.ForceLinksUpdate = false;
			this._firstDisplayedRowIndexForLinks = firstIndex;
			this._lastDisplayedRowIndexForLinks = lastIndex;

			#region Step 1
			// It must start empty, because after the swap it becomes _displayedLinks and must hold
			// only the links confirmed during this update.
			this._alreadyCreatedLinks.Clear();
			// Step 1: Here we exchange the containers so that
			//			 _alreadyCreatedLinks contains the already created links,
			//			 and _displayedLinks is an empty collection.
			Dictionary<Object, ConstraintLink> temp = this._alreadyCreatedLinks;
			this._alreadyCreatedLinks = this._displayedLinks;
			this._displayedLinks = temp;

			// Step 2: We browse all the (from, to) pairs between the displayed bars and
			// we call CreateDisplayedLink with no querying the items from the _displayedLinks.
			this._constraintsCache.BuildDisplayedLinks(firstIndex, lastIndex, true);
			#endregion Step 1

			#region Step 2
			// Put the remaining constraints from the _alreadyCreatedLinks to the reusableLinks stack.
			this._reusableLinks = new Stack<ConstraintLink>();
			// Example: links for A, B and C were shown and B, C and D are now visible. The first
			// pass moves B and C into _displayedLinks and leaves A here; A is pushed, and in the
			// second pass D pops A and rebinds it.
			foreach(ConstraintLink link in this._alreadyCreatedLinks.Values)
			{
				this._reusableLinks.Push(link);
			}

			// Actually the  _displayedLinks contains only the links between the bars which were
			// displayed so far because in step 1 we didn't query the items from the _displayedLinks.
			// In the step 2 we BuildDisplayedLinks for populate the _displayedLinks and create the
			// new links.
			this._constraintsCache.BuildDisplayedLinks(firstIndex, lastIndex, false);
			#endregion Step 2

			#region Removing remaining constraints from reusableLinks.
			// Links neither matched nor reused in either pass belong to constraints no longer in
			// the visible range; they are cleaned up and detached from the presenter.
			foreach(ConstraintLink link in this._reusableLinks)
			{
				link.CleanUp();
				this._constraintsPresenter.Children.Remove(link);
			}
			this._reusableLinks.Clear();
			this._alreadyCreatedLinks.Clear();
			#endregion Removing remaining constraints from reusableLinks.
		}

		/// <summary>
		/// Called by ConstraintList if both fromIndex and toIndex are non negative.
		/// </summary>
		internal void CreateDisplayedLink(Object constraint, Int32 fromIndex, Int32 toIndex, Boolean searchInCache)
		{
			// In the matching pass (searchInCache true), a link already shown for this constraint
			// is only moved back to _displayedLinks, with no layout work. In the building pass it
			// takes that link, else a recycled one, else a new one, then refreshes its tasks,
			// indexes and style. A constraint reported twice in one pass keeps a single link,
			// because the dictionary is keyed by constraint.
			ConstraintLink link = null;
			if (searchInCache)
			{
				if (this._alreadyCreatedLinks.TryGetValue(constraint, out link))
				{
					this._alreadyCreatedLinks.Remove(constraint);
					this._displayedLinks[constraint] = link;
					return;
				}
			}
			else
			{
				Boolean newlyCreated = false;
				if (!this._displayedLinks.TryGetValue(constraint, out link))
				{
					// try to reuse reusableLink
					if (this._reusableLinks.Count != 0)
					{
						link = this._reusableLinks.Pop();
					}
					else
					{
						// create one if there is no one to reuse
						link = this.CreateConstraintLink();
						newlyCreated = true;
					}

					// A recycled link gets the new constraint as its DataContext and must
					// recompute which bar definitions it connects to.
					link.DataContext = constraint;
					link.InvalidateBarDefinitionConnection();
				}

				// InvalidateArrange even on reused links because
				// FromIndex and ToIndex might change and we want
				// to be resize the link.
				link.InvalidateArrange();

				// Both endpoints are resolved to the current row items, so a reused link follows
				// rows that have moved.
				Object fromRowItem = this.RowController.GetValueAt(fromIndex);
				Object toRowItem = this.RowController.GetValueAt(toIndex);

				link.FromTask = fromRowItem;
				link.ToTask = toRowItem;
				link.FromIndex = fromIndex;
				link.ToIndex = toIndex;

				this._displayedLinks[constraint] = link;

				// A link carried over from the previous pass is already in the presenter; only
				// fresh links are added.
				if (link.Parent == null)
				{
					this._constraintsPresenter.Children.Add(link);
				}

				// Passing null as the old style sets ConstraintLinkStyle only on links that have
				// no style, so a style given to a link in another way is kept.
				EnsureLinkStyle(link, null, this.ConstraintLinkStyle);

				// This is not the nicest way to have a link template applied faster...
				if (newlyCreated)
				{
					link.ApplyTemplate();
				}
			}
		}

		/// <summary>
		/// New links point back to this sheet and receive ConstraintTypeBinding if one is set;
		/// their data, indexes and style are set by CreateDisplayedLink.
		/// </summary>
		private ConstraintLink CreateConstraintLink()
		{
			ConstraintLink link = new ConstraintLink();
			link.OwningGanttSheet = this;
			if (this.ConstraintTypeBinding != null)
			{
				link.SetBinding(ConstraintLink.ConstraintTypeProperty, this.ConstraintTypeBinding);
			}
			return link;
		}

		/// <summary>
		/// Replaces a link's style only when the link has none or still carries the previous
		/// sheet-level style, and a null new style leaves every link unchanged. For example, when
		/// ConstraintLinkStyle changes from S1 to S2, links using S1 or no style get S2 while the
		/// others keep theirs.
		/// </summary>
		internal static void EnsureLinkStyle(ConstraintLink link, Style oldStyle, Style newStyle)
		{
			if (link != null && newStyle != null)
			{
				if (link.Style == null || link.Style == oldStyle)
				{
					link.Style = newStyle;
				}
			}
		}

		/// <summary>
		/// Set when constraint data becomes stale, so that the next UpdateDisplayedLinks(false)
		/// runs even if the visible range is unchanged; every pass that runs clears it.
		/// </summary>
		internal Boolean ForceLinksUpdate { get; set; }

		private void InvalidateConstraintsCache()
		{
			this.ForceLinksUpdate = true;
			this._constraintsCache.Invalidate();
		}

		#endregion ConstraintLinks management (BuildDisplayedLinks)

		#region ConstraintLinkStyle
		public Style ConstraintLinkStyle
		{
			get { return (Style)GetValue(ConstraintLinkStyleProperty); }
			set { SetValue(ConstraintLinkStyleProperty, value); }
		}

		public static readonly DependencyProperty ConstraintLinkStyleProperty =
				DependencyProperty.Register("ConstraintLinkStyle", typeof(Style), typeof(TaskSheet),
						new PropertyMetadata(OnLinkStyleChanged));

		/// <summary>
		/// Forwards both the old and the new value, so that only links still using the previous
		/// style are switched.
		/// </summary>
		private static void OnLinkStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			TaskSheet sheet = obj as TaskSheet;
			sheet.OnLinkStyleChanged(e.OldValue as Style, e.NewValue as Style);
		}

		private void OnLinkStyleChanged(Style oldStyle, Style newStyle)
		{
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					EnsureLinkStyle(link, oldStyle, newStyle);
				}
			}
		}
		#endregion ConstraintLinkStyle

		#region CreateConstraintCursor
		/// <summary>
		/// Loaded once from an embedded XAML resource when the type is first used, and shared as
		/// the default link creation cursor of every sheet.
		/// </summary>
		internal static readonly FrameworkElement _defaultCreateConstraintCursor =
				ElementUtil.LoadXamlFromResource("ILOG.Controls.Gantt.CreateLinkCursor.xaml")
				as FrameworkElement;

		/// <summary>
		/// Cursor element shown while creating a link; it starts as the shared default and can be
		/// replaced on each sheet.
		/// </summary>
		public FrameworkElement CreateConstraintCursor
		{
			get { return this._createConstraintCursor; }
			set { this._createConstraintCursor = value; }
		}

		private FrameworkElement _createConstraintCursor = _defaultCreateConstraintCursor;
		#endregion CreateConstraintCursor

		#region Mouse and touch event handling
		/// <summary>
		/// True during any of the three drag phases; the hover handlers leave the cursor and visual
		/// states alone while it holds, so crossing other bars does not disturb a drag.
		/// </summary>
		private Boolean InInteraction()
		{
			return GetFlag(FlagInteractionStart) || GetFlag(FlagCreatingConstraint) || GetFlag(FlagMovingBar);
		}

		internal override void HandleBarMouseEnter(GanttBar bar, MouseEventArgs e)
		{
			if (!this.InInteraction())
			{
				SetMouseOverCursor(bar, e);
				bar.GoToMouseOverState();
			}
		}

		internal override void HandleBarMouseLeave(GanttBar bar, MouseEventArgs e)
		{
			if (!this.InInteraction())
			{
				SetCustomCursor(null);
				bar.GoToNormalState();
			}
		}

		/// <summary>
		/// Arms an interaction when a bar is pressed, unless another handler already marked the
		/// event handled. It records the press in bar and sheet coordinates, along with the
		/// vertical scroll offset, the row and the time under the pointer, which later drag steps
		/// and the link line measure from. Only when editing or link creation applies is the ghost
		/// shown, the mouse captured and FlagInteractionStart set, so the first real drag decides
		/// what happens.
		/// </summary>
		internal override void HandleBarMouseLeftButtonDown(GanttBar bar, MouseButtonEventArgs e)
		{
			if (!e.Handled)
			{
				SetMouseOverCursor(bar, e);
				this._clickPoint = e.GetPosition(bar);

				// The clickPoint in the GanttSheet coordinate.
				this._clickPointGanttSheet = e.GetPosition(this);
				this._clickVerticalOffset = this.VerticalOffset;
				this._clickedRowIndex = bar.OwningBarPresenter.OwningGanttSheetRow.Index;
				this._clickTime = GetTime(this._clickPointGanttSheet.X);

				bar.OwningBarPresenter.SelectOwningRow();

				if (CanEditBars || CanCreateConstraint)
				{
					// Holding Control at press time shows the link cursor at once, but the choice
					// between moving and linking is still made on the first drag step.
					Boolean alternateCursorInUse = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

					if (CanCreateConstraint)
					{
						// If the alternate modifier is used and we can create constraint, we use the
						// alternate cursor from the beginning. If the mouse goes out of the bar
						// this cursor is not displayed, otherwise the default link creation cursor is displayed.
						if (alternateCursorInUse)
						{
							SetCustomCursor(CreateConstraintCursor);
							bar.OwningBarPresenter.SelectOwningRow();
						}
					}

					// Example: for a bar 100 wide, a press at X 97 leaves 3, which is below 5, so
					// the bar definition is asked for its resize-area mode.
					Boolean isInResizeArea = (bar.ActualWidth - this._clickPoint.X < ResizingBarAreaSize);
					this._interactionMode = bar.BarDefinition.GetInteractionMode(isInResizeArea, bar.DataContext);
					// Moving or resizing requires sheet editing to be enabled, the item to be
					// editable and a mode other than None.
					Boolean canMoveOrResize = this.CanEditBars
							&& this.IsGanttBarEditable(bar.DataContext)
							&& this._interactionMode != BarInteractionMode.None;

					// Only if drag and drop edition or constraint creation is enabled
					// else WPF goes to the Selected state when we click on the bar.
					if (canMoveOrResize || this.CanCreateConstraint)
					{
						// Clearing MoveAborted drops any state left by an earlier drag. The edited
						// item and its definition are bound to the interaction object, whose Start
						// and Finish serve as the original times in later drag steps.
						SetFlag(FlagMoveAborted, false);
						this._editedItem = bar.DataContext;
						this._barDefinition = bar.BarDefinition;
						this._interObject.EstablishBinding(this._barDefinition, this._editedItem);

						this.InitBarGhost(bar);
						this.ShowBarGhost();
						e.Handled = true;
						bar.GoToNormalState();
						CaptureMouse();

						this.SetFlag(FlagInteractionStart, true);


						this.SetBarGhostTimeInterval(this._barDefinition, this._interObject.Start, this._interObject.Finish);
						if (this.ShowEditingToolTips && this._barDefinition.ShowEditingToolTip)
						{
							this.ShowEditingToolTip(bar, e);
							this.UpdateEditingToolTip(this._editedItem, this._barDefinition, bar.Start, bar.Finish);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs one drag step according to the current phase, and each phase first scrolls so that
		/// the time under the pointer stays visible. In the start phase nothing changes until the
		/// pointer leaves the DragSize box around the press point; the phase then becomes link
		/// creation or bar moving, or neither when both are disallowed.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point currentMousePosition = e.GetPosition(this);
			if (GetFlag(FlagInteractionStart))
			{
				this.EnsureVisible(GetTime(currentMousePosition.X));
				Double distanceX = Math.Abs(currentMousePosition.X - this._clickPointGanttSheet.X);
				Double distanceY = Math.Abs(currentMousePosition.Y - this._clickPointGanttSheet.Y);

				Size dragSize = GanttSheet.DragSize;
				if (distanceX > dragSize.Width || distanceY > dragSize.Height)
				{
					Boolean canMove = CanEditBars
							&& IsGanttBarEditable(this._editedItem)
							&& this._interactionMode != BarInteractionMode.None;

					Boolean alternateCursorInUse;
					Boolean controlPressed;
					ElementUtil.GetMetaKeyState(out controlPressed, out alternateCursorInUse);

					this.SetFlag(FlagInteractionStart, false);

					// Link creation wins when it is allowed and the drag is more vertical than
					// horizontal, the bar cannot move, or Control is held. Example: a move of 3
					// right and 10 down gives 10 > 3, so a link is started even on a movable bar.
					if (this.CanCreateConstraint && (distanceY > distanceX || !canMove || controlPressed)) // Create
					{

						this.HideEditingToolTip(this._barDefinition);
						this.SetFlag(FlagCreatingConstraint, true);
						this.HideBarGhost();

						this.UpdateConstraintCreationGhost(e);
						this.ShowConstraintCreationGhost();

						this.SetCustomCursor(this.CreateConstraintCursor);
					}
					else if (canMove)
					{
						this.SetFlag(FlagMovingBar, true);
						this.SetBarGhostTimeInterval(this._barDefinition, this._interObject.Start, this._interObject.Finish);
						this.UpdateEditingToolTip(this._editedItem, this._barDefinition, this._interObject.Start, this._interObject.Finish);
						this.ShowBarGhost();
					}
				}
			}
			else if (GetFlag(FlagCreatingConstraint))
			{
				this.EnsureVisible(GetTime(currentMousePosition.X));
				// A position outside the rows gives -1 and skips the row scroll; otherwise the row
				// under the pointer is kept in view.
				Int32 currentRowIndex = this.RowFromPosition(currentMousePosition.Y);

				if (currentRowIndex != -1)
				{
					this.EnsureRowVisible(currentRowIndex);
				}

				GanttBar currentBar = this.HitTestBar(e);

				// Hovering the source item's own bar keeps the previous destination, while empty
				// space clears it.
				if (currentBar == null || currentBar.DataContext != this._editedItem)
				{
					this.CreateConstraintDestination = currentBar;
				}

				this.UpdateConstraintCreationGhost(e);
			}
			else if (GetFlag(FlagMovingBar))
			{
				this.EnsureVisible(GetTime(currentMousePosition.X));
				// While moving, holding Control or reaching another item's bar turns the drag into
				// link creation, and the move is then dropped without any edit.
				if (this.CanCreateConstraint)
				{
					Boolean alternateCursorInUse = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
					GanttBar hitTestBar = this.HitTestBar(e);
					if (alternateCursorInUse || hitTestBar != null && this._editedItem != hitTestBar.DataContext)
					{
						this.SetFlag(FlagMovingBar, false);
						this.HideEditingToolTip(this._barDefinition);
						this.HideBarGhost();
						this.SetFlag(FlagCreatingConstraint, true);
						this.SetCustomCursor(this.CreateConstraintCursor);
						this.CreateConstraintDestination = hitTestBar != null && hitTestBar.DataContext != this._editedItem ? hitTestBar : null;
						this.UpdateConstraintCreationGhost(e);
						this.ShowConstraintCreationGhost();
					}
				}

				if (!GetFlag(FlagCreatingConstraint))
				{
					// A vertical drift beyond this fixed limit from the press point aborts the
					// move: the ghost is hidden and a release will not edit the bar. Coming back
					// within the limit restores the ghost and the pending edit.
					if (System.Math.Abs(currentMousePosition.Y - this._clickPointGanttSheet.Y) > 45)
					{
						if (!GetFlag(FlagMoveAborted))
						{
							this.SetFlag(FlagMoveAborted, true);
							this.HideBarGhost();
							this.UpdateEditingToolTip(this._editedItem, this._barDefinition, this._interObject.Start, this._interObject.Finish);
						}
					}
					else if (GetFlag(FlagMoveAborted))
					{
						this.SetFlag(FlagMoveAborted, false);
						this.ShowBarGhost();
					}

					// The offset is measured from the current screen position of the press time,
					// not from the raw press X, so scrolling during the drag does not skew it.
					Double locationX = GetLocation(this._clickTime);
					Double deltaX = currentMousePosition.X - locationX;

					DateTime tentativeStart;
					DateTime tentativeFinish;
					this.GetGhostTimeInterval(out tentativeStart, out tentativeFinish);

					// Modes other than Move and ResizeAtEnd keep the interval read from the ghost
					// unchanged.
					switch (this._interactionMode)
					{
						// Example: the start is drawn at X 100, the press time now sits at X 150
						// and the pointer is at X 180. deltaX is 30, the new start is the snapped
						// time at X 130, and the finish keeps the original duration.
						case BarInteractionMode.Move:
							Double originalBarX = GetLocation(this._interObject.Start);
							tentativeStart = this.SnapTime(this.GetTime(originalBarX + deltaX), this._editedItem, this._barDefinition, this._interactionMode);
							tentativeFinish = tentativeStart + (this._interObject.Finish - this._interObject.Start);
							break;
						case BarInteractionMode.ResizeAtEnd:
							Double originalBarFinishX = GetLocation(this._interObject.Finish);
							tentativeFinish = this.SnapTime(this.GetTime(originalBarFinishX + deltaX), this._editedItem, this._barDefinition, this._interactionMode);
							// A resize cannot end before the start: an earlier finish is clamped
							// to the start, which gives a zero-length bar.
							if (tentativeFinish < tentativeStart)
								tentativeFinish = tentativeStart;
							break;
					}

					this.SetBarGhostTimeInterval(this._barDefinition, tentativeStart, tentativeFinish);

					if (!this.GetFlag(FlagMoveAborted))
						this.UpdateEditingToolTip(this._editedItem, this._barDefinition, tentativeStart, tentativeFinish);
				}
			}

			base.OnMouseMove(e);
		}


		internal override void HandleBarMouseMove(GanttBar bar, MouseEventArgs e)
		{
			if (!this.InInteraction())
			{
				this.SetMouseOverCursor(bar, e);
			}
		}

		/// <summary>
		/// Ends the current drag with validation. Mouse capture is released and the event marked
		/// handled even when an event handler called during StopInteraction throws.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (!e.Handled)
			{
				try
				{
					this.StopInteraction(true /* validate */);
				}
				finally
				{
					ReleaseMouseCapture();
					e.Handled = true;
				}
			}
		}

		// If the validate parameter is false we don't generate events like BeforeEditBar or CreateContraint.
		private void StopInteraction(Boolean validate)
		{
			// Only one phase is closed, checked in the order start, creating, moving, and a press
			// that never passed DragSize just hides the ghost. Every path ends by clearing the
			// edited item, the definition and the interaction object's data, so no state carries
			// into the next press.
			this.HideEditingToolTip(this._barDefinition);
			if (GetFlag(FlagInteractionStart))
			{
				SetFlag(FlagInteractionStart, false);
				this.HideBarGhost();
			}
			else if (GetFlag(FlagCreatingConstraint))
			{
				this.SetFlag(FlagCreatingConstraint, false);
				this.HideConstraintCreationGhost();

				Object fromItem = this._editedItem;
				Object toItem = this._constraintCreationDestination == null ? null : this._constraintCreationDestination.DataContext;
				// The destination is read before it is cleared, and clearing it also unselects
				// that bar.
				this.CreateConstraintDestination = null;

				if (validate && fromItem != null && toItem != null)
				{
					CreateConstraintEventArgs eventArgs = new CreateConstraintEventArgs();
					eventArgs.FromItem = fromItem;
					eventArgs.ToItem = toItem;
					this.OnCreateConstraint(eventArgs);
				}
				this.SetCustomCursor(null);
			}
			else if (GetFlag(FlagMovingBar))
			{
				SetFlag(FlagMovingBar, false);
				this.HideBarGhost();
				if (validate && !GetFlag(FlagMoveAborted))
				{
					DateTime tentativeStart;
					DateTime tentativeFinish;
					this.GetGhostTimeInterval(out tentativeStart, out tentativeFinish);

					// BeforeEditBar receives the new start for a move or the new finish for a
					// resize. Handlers may cancel the edit or change NewValue, and the value read
					// back after the call is the one applied.
					BeforeEditBarEventArgs e = new BeforeEditBarEventArgs();
					e.BarDefinition = this._barDefinition;
					e.EditedItem = this._editedItem;
					e.Action = this._interactionMode;
					e.Cancel = false;
					e.NewValue = (this._interactionMode == BarInteractionMode.Move) ? tentativeStart : tentativeFinish;
					this.OnBeforeEditBar(e);
					if (!e.Cancel)
					{
						switch (this._interactionMode)
						{
							case BarInteractionMode.Move:
								this._interObject.MoveBar(e.NewValue, this._barDefinition);
								break;
							case BarInteractionMode.ResizeAtEnd:
								this._interObject.ResizeBar(e.NewValue, this._barDefinition);
								break;
						}
					}
				}
				this.SetCustomCursor(null);
			}

			this._editedItem = null;
			this._barDefinition = null;
			this._interObject.DataContext = null;
		}

		/// <summary>
		/// Shows the link line and keeps the source bar selected; HideConstraintCreationGhost
		/// undoes both.
		/// </summary>
		private void ShowConstraintCreationGhost()
		{
			this.SelectClickedBar(true);

			UIElement indicator = this.CreateConstraintIndicator;
			indicator.Visibility = Visibility.Visible;
		}

		private void HideConstraintCreationGhost()
		{
			this.SelectClickedBar(false);

			UIElement indicator = this.CreateConstraintIndicator;
			indicator.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Draws the link line from the press time on the source row to the pointer. The source Y
		/// is corrected for scrolling since the press: a press at Y 200 with offset 0, after
		/// scrolling to offset 50, starts at Y 150. The line is clipped to the interaction layer
		/// and collapsed when ClipLine returns false.
		/// </summary>
		private void UpdateConstraintCreationGhost(MouseEventArgs mouseEvent)
		{
			this.SelectClickedBar(true);
			Point mousePositionInGanttSheet = mouseEvent.GetPosition(this);

			this._constraintCreationTime = GetTime(mousePositionInGanttSheet.X);
			this._constraintCreationY = mousePositionInGanttSheet.Y;

			// Update display
			Line line = this.CreateConstraintIndicator;

			Point p1 = new Point(
					GetLocation(this._clickTime),
					this._clickPointGanttSheet.Y + this._clickVerticalOffset - this.VerticalOffset);
			Point p2 = new Point(
					GetLocation(this._constraintCreationTime),
					this._constraintCreationY);

			Rect boundingRect = new Rect(0, 0, this._interactionLayer.ActualWidth, this._interactionLayer.ActualHeight);

			if (ElementUtil.ClipLine(ref p1, ref p2, boundingRect))
			{
				line.Visibility = Visibility.Visible;
				line.X1 = p1.X;
				line.X2 = p2.X;
				line.Y1 = p1.Y;
				line.Y2 = p2.Y;
			}
			else
			{
				line.Visibility = Visibility.Collapsed;
			}
		}

		private void SelectClickedBar(Boolean select)
		{
			// If the pressed row has been scrolled out of the displayed rows, the lookup gives no
			// row and the selection is left as it is.
			TaskSheetRow row = this.GetDisplayedRow(this._clickedRowIndex) as TaskSheetRow;
			if (row != null)
			{
				BarPresenter bp = row.TimeItemPresenter.GetBarPresenter(this._barDefinition);
				if (bp != null)
				{
					if (select)
					{
						bp.GanttBar.GoToSelectedState();
					}
					else
					{
						bp.GanttBar.GoToUnSelectedState();
					}
				}
			}
		}

		/// <summary>
		/// Returns the first GanttBar found under the pointer, walking up the visual parents of
		/// each hit and stopping the hit test at the first match; it returns null when no bar is
		/// hit.
		/// </summary>
		private GanttBar HitTestBar(MouseEventArgs mouseEvent)
		{
			GanttBar bar = null;
			VisualTreeHelper.HitTest(this, null, delegate(HitTestResult result)
			{
				for (DependencyObject element = result.VisualHit; element != null && bar == null; element = VisualTreeHelper.GetParent(element))
				{
					bar = element as GanttBar;
				}
				return bar == null ? HitTestResultBehavior.Continue : HitTestResultBehavior.Stop;
			}, new PointHitTestParameters(mouseEvent.GetPosition(this)));
			return bar;
		}

		/// <summary>
		/// Choosing a new destination unselects the previous one, unless that bar no longer belongs
		/// to a sheet, and selects the new one; assigning the same bar again does nothing.
		/// </summary>
		private GanttBar CreateConstraintDestination
		{
			get { return this._constraintCreationDestination; }
			set
			{
				if (this._constraintCreationDestination != value)
				{
					if (this._constraintCreationDestination != null
							&& this._constraintCreationDestination.OwningGanttSheet != null)
					{
						this._constraintCreationDestination.GoToUnSelectedState();
					}

					this._constraintCreationDestination = value;

					if (this._constraintCreationDestination != null)
					{
						this._constraintCreationDestination.GoToSelectedState();
					}
				}
			}
		}

		/// <summary>
		/// Shows the definition's editing cursor for the mode at the pointer, which depends on
		/// whether the pointer is in the resize area at the bar's right edge; bars that cannot be
		/// edited get the default cursor.
		/// </summary>
		private void SetMouseOverCursor(GanttBar bar, MouseEventArgs e)
		{
			if (this.CanEditBars && this.IsGanttBarEditable(bar.DataContext))
			{
				Point p = e.GetPosition(bar);
				Boolean isInResizeArea = (bar.ActualWidth - p.X < ResizingBarAreaSize);
				BarInteractionMode mode = bar.BarDefinition.GetInteractionMode(isInResizeArea, bar.DataContext);
				SetCustomCursor(bar.BarDefinition.GetEditingCursor(mode));
			}
			else
			{
				SetCustomCursor(null);
			}
		}
		#endregion Mouse and touch event handling

		#region Private class EnumerableCollectionView
		/// <summary>
		/// Indexed snapshot of a source that is only IEnumerable. It replays single-item change
		/// notifications by index and rereads the whole source on Reset.
		/// </summary>
		private class EnumerableCollectionView : Collection<Object>
		{
			private IEnumerable _sourceCollection;

			public EnumerableCollectionView(IEnumerable col)
			{
				this._sourceCollection = col;
				this.InitializeSnapshot();
			}

			internal void HandleCollectionChanged(NotifyCollectionChangedEventArgs e)
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						// An index inside the current list inserts at that index, while -1 or an
						// index at or past the end appends. Example: with 3 items, index 3 or -1
						// appends and index 1 inserts before the second item.
						if (e.NewStartingIndex >= 0 && base.Count > e.NewStartingIndex)
						{
							base.Insert(e.NewStartingIndex, e.NewItems[0]);
						}
						else
						{
							base.Add(e.NewItems[0]);
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						// Remove and Replace use the notification's index as given, so they rely
						// on the source reporting indexes that match the snapshot.
						base.RemoveAt(e.OldStartingIndex);
						break;
					case NotifyCollectionChangedAction.Replace:
						base[e.NewStartingIndex] = e.NewItems[0];
						break;
					case NotifyCollectionChangedAction.Reset:
						this.InitializeSnapshot();
						break;
				}
			}

			protected void InitializeSnapshot()
			{
				base.Clear();
				foreach (object o in this._sourceCollection)
				{
					base.Add(o);
				}
			}

		}
		#endregion Private class EnumerableCollectionView

		#region TaskSheetRowCollection
		/// <summary>
		/// Each insert, remove, replace and clear invalidates the constraint cache after the base
		/// change, so the next link pass recomputes against the new row positions.
		/// </summary>
		private class TaskSheetRowCollection : SheetRowCollection
		{
			public TaskSheetRowCollection(TaskSheet sheet)
					: base(sheet)
			{ }

			protected override void ClearItems()
			{
				base.ClearItems();
				((TaskSheet)this.Sheet).InvalidateConstraintsCache();
			}

			protected override void InsertItem(Int32 index, SheetRow item)
			{
				base.InsertItem(index, item);
				((TaskSheet)this.Sheet).InvalidateConstraintsCache();
			}

			protected override void RemoveItem(Int32 index)
			{
				base.RemoveItem(index); 
				((TaskSheet)this.Sheet).InvalidateConstraintsCache();
			}

			protected override void SetItem(Int32 index, SheetRow item)
			{
				base.SetItem(index, item);
				((TaskSheet)this.Sheet).InvalidateConstraintsCache();
			}
		}
		#endregion TaskSheetRowCollection

		#region InvalidateLinksArrange
		/// <summary>
		/// Links are re-arranged but not rebuilt, because the set of constraints is unchanged.
		/// </summary>
		internal void OnRowHeightChanged()
		{
			this.InvalidateLinksArrange();
		}

		/// <summary>
		/// Forces each constraint link to call InvalidateArrange method.
		/// </summary>
		private void InvalidateLinksArrange()
		{
			if (this._constraintsPresenter != null)
			{
				foreach (ConstraintLink link in this._constraintsPresenter.Children)
				{
					link.InvalidateArrange();
				}
			}
		}

		#endregion InvalidateLinksArrange

		#region Private members
		/// <summary>
		/// Bound to the edited item through its bar definition during a drag; its Start and Finish
		/// are the item's times, and MoveBar or ResizeBar applies the final edit.
		/// </summary>
		private GanttSheet.InteractiveObject _interObject = new GanttSheet.InteractiveObject();

		private Line _createConstraintIndicator;
		private Point _clickPoint; // In the bar coordinate system
		/// <summary>
		/// Press point in sheet coordinates; drag distances and the link line's vertical origin are
		/// measured from it.
		/// </summary>
		private Point _clickPointGanttSheet;
		/// <summary>
		/// Vertical offset at press time, used to shift the link origin when the sheet scrolls
		/// during the drag.
		/// </summary>
		private Double _clickVerticalOffset;
		/// <summary>
		/// Row of the pressed bar, used to reselect the source bar during link creation.
		/// </summary>
		private Int32 _clickedRowIndex;
		private BarInteractionMode _interactionMode;
		/// <summary>
		/// Time under the press point; its current X replaces the press X in the drag calculations
		/// so that scrolling is accounted for.
		/// </summary>
		private DateTime _clickTime;
		private DateTime _constraintCreationTime;
		private Double _constraintCreationY;
		private GanttBar _constraintCreationDestination;
		private Object _editedItem;
		private BarDefinition _barDefinition;
		#endregion Private members
	} // End of class TaskSheet
} // End of namespace ILOG.Controls.Gantt
