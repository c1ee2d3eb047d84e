namespace ILOG.Controls.Gantt {
    using System;

    #region Classes

    /// <summary> Arguments passed to snap time event handlers.
    /// </summary>
    public class SnapTimeEventArgs : EventArgs {
        #region Constructors
        
        /// <summary> Initializes a new instance of the <see cref="SnapTimeEventArgs"/> class.
        /// </summary>
        internal SnapTimeEventArgs() {
        }
        #endregion        
        #region Public methods and attributes
    
        /// <summary> The snap time.
        /// </summary>
        /// <remarks> You may set this property in your event handlers
        /// in order to change the snap value. </remarks>
        public DateTime DateTime {
            // Handlers may overwrite this value to move the snapped position.
            get;
            set;
        }
        /// <summary> The gantt chart item that is being manipulated.
        /// </summary>
        public object Item {
            // Set only by the chart when it raises the event; handlers read it.
            get; internal set;
        }
        /// <summary> The corresponding bar definition.
        /// </summary>
        public BarDefinition BarDefinition {
            get; internal set;
        }
        /// <summary>  The current interaction mode for the bar.
        /// </summary>
        /// <remarks> You may use this property to decide what to do with the
        /// value in <see cref="DateTime"/>. </remarks>
        public BarInteractionMode Mode {
            // Lets a handler treat DateTime differently depending on which kind of bar interaction
            // is in progress.
            get; internal set;
        }
        #endregion    
    }
    /// <summary> Arguments passed to handlers that query whether a gantt bar is editable.
    /// </summary>
    public class QueryGanttBarEditableEventArgs : EventArgs {
        #region Constructors
        
        /// <summary> Initializes a new instance of the <see cref="QueryGanttBarEditableEventArgs"/> class.
        /// </summary>
        internal QueryGanttBarEditableEventArgs() {
        }
        #endregion        
        #region Public methods and attributes
    
        /// <summary> The gantt chart item that is queried for editing.
        /// </summary>
        public object Item {
            get; internal set;
        }
        /// <summary> 
        /// Returns or sets a value indicating whether an item can be edited in the chart.
        /// </summary>
        /// <remarks> If <see cref="CanEditItem"/> is <c>true</c>, the item may be edited. </remarks>
        public bool CanEditItem {
            // Handlers set this to allow or refuse editing of Item.
            get;
            set;
        }
        #endregion        
    }
    /// <summary> Arguments passed to handlers called before a bar is edited.
    /// </summary>
    public class BeforeEditBarEventArgs : EventArgs {
        #region Constructors
        
        /// <summary> Initializes a new instance of the <see cref="BeforeEditBarEventArgs"/> class.
        /// </summary>
        internal BeforeEditBarEventArgs() {
        }
        #endregion        
        #region Public methods and attributes
    
        /// <summary> The current interaction mode for the edited bar.
        /// </summary>
        public BarInteractionMode Action {
            get; internal set;
        }
        /// <summary> The new value for the edited bar.
        /// </summary>
        public DateTime NewValue {
            // Handlers may replace the proposed value before it is applied to the bar.
            get;
            set;
        }
        /// <summary> The gantt chart item that is edited.
        /// </summary>
        /// <remarks> This is the gantt chart item corresponding to the edited bar. </remarks>
        public object EditedItem {
            get; internal set;
        }
        /// <summary> 
        /// Returns or sets a value indicating whether the underlying editing operation should be canceled.
        /// </summary>
        public bool Cancel {
            // Setting this to true asks for the edit to be abandoned.
            get;
            set;
        }
        /// <summary> The bar definition of the bar being edited.
        /// </summary>
        public BarDefinition BarDefinition {
            get; internal set;
        }
        #endregion        
    }
    /// <summary> Arguments passed to constraint creation event handlers.
    /// </summary>
    public class CreateConstraintEventArgs : EventArgs {
        #region Constructors
        
        /// <summary> Initializes a new instance of the <see cref="CreateConstraintEventArgs"/> class.
        /// </summary>
        internal CreateConstraintEventArgs() {
        }
        #endregion        
        #region Public methods and attributes
    

        /// <summary>
        /// The item from which the link is created.
        /// </summary>
        public object FromItem {
            // FromItem and ToItem are the two ends of the link being created; both are set by the
            // chart only.
            get; internal set;
        }
        /// <summary>
        /// The item to which the link is created.
        /// </summary>
        public object ToItem {
            get; internal set;
        }
        #endregion       
    }
    #endregion
}
